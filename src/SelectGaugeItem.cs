/*
 * Shows one selectable card in a gauge list. Create loads the item prefab under a parent and
 * attaches the card and callback. OnClick toggles selection, moves the shared selection effect up
 * to the grandparent and reports the new state. On select it also spawns a one-shot glow, which is
 * destroyed on deselect or when Update sees its animation finish. LateUpdate keeps the effect
 * aligned with the item.
 */
using UnityEngine;

/// <summary>
/// 攻撃手段プレハブ
/// </summary>
public class SelectGaugeItem : MonoBehaviour
{
    public delegate void OnCallback(BF.Card card, bool selected);

    private OnCallback callback;

    private Animator oneshotAnim;

    public GameObject selectedEffect;

    public BF.Card card { get; private set; }

    public bool selected { get; private set; }

    // 生成
    public static SelectGaugeItem Create(GameObject content, BF.Card card, OnCallback callback)
    {
        var res = UIRoot.Instance.Load(content, "Fight/SelectGauge/SelectGaugeItem");
        // A failed load makes Create return null, so callers must check the result.
        if (res == null)
        {
            return null;
        }

        SelectGaugeItem item = res.GetComponent<SelectGaugeItem>();
        item.card = card;
        item.callback = callback;

        return item;
    }

    public void OnClick()
    {
        selected = !selected;

        // Reparenting to the grandparent means the effect's position must combine the parent's and
        // the item's offsets, which LateUpdate does each frame.
        selectedEffect.transform.SetParent(this.transform.parent.parent, false);
        selectedEffect.SetActive(selected);
        selectedEffect.transform.localPosition = transform.localPosition;

        if (callback != null)
        {
            // Runs after the toggle, so the callback receives the new selection state.
            callback(card, selected);
        }

        if (selected)
        {
            //オートタゲの訳わからんエフェクト再現
            if (oneshotAnim == null)
            {
                GameObject effect = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/ui_gauge_select.prefab");
                effect = GameObject.Instantiate(effect);
                effect.transform.SetParent(this.transform, false);
                // Becoming the first child draws the glow behind the item's other children.
                effect.transform.SetAsFirstSibling();
                oneshotAnim = effect.GetComponent<Animator>();
            }
        }
        else
        {
            if (oneshotAnim != null)
            {
                Destroy(oneshotAnim.gameObject);
                oneshotAnim = null;
            }
        }
    }

    /// <summary>
    /// ゲーム開始時に呼び出される
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// フレーム毎に呼び出される
    /// </summary>
    private void Update()
    {
        if(oneshotAnim != null)
        {
            if (oneshotAnim.GetCurrentAnimatorStateInfo(0).IsName("card_selectglow"))
            {
                // Destroys the glow once its "card_selectglow" state has played through once,
                // because normalizedTime passes 1 when the first cycle completes.
                if (oneshotAnim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)
                {
                    Destroy(oneshotAnim.gameObject);
                    oneshotAnim = null;
                }
            }
        }
    }

    /// <summary>
    /// 親オブジェクトが動いた時もついていくためのやつ
    /// </summary>
    private void LateUpdate()
    {
        if (selectedEffect.activeSelf)
        {
            selectedEffect.transform.localPosition = this.transform.parent.localPosition + this.transform.localPosition;
        }
    }
}
