/*
 * Window showing a reward card's title, description and image, with a stamp effect chosen per
 * card. Open fills the texts and image, using "PRcard01" when the card has no dataName, and hides
 * all effect objects. Update waits for the opening animation, then turns on the effect named by
 * the RewardCardParam table. Close blocks input and stops the particles; Update then fades their
 * colours over stopSec, hides the effects, plays the close animation and finally calls onExit.
 */
using UnityEngine;
using UnityEngine.UI;

// リワードカードのスタンプ獲得演出
public class RewardWindow : MonoBehaviour
{
    public UIText messageText;

    public UIText title;

    public UIText detail;

    // スタンプを押すまで待機時間
    public float stopSec = 0.5f;

    // カードの画像
    public Image cardImage;

    /// <summary>
    /// Seconds since the fade started; it is never reset, so the fade runs once per window.
    /// </summary>
    float currentStopSec;

    enum EffectState
    {
        NOP,
        Playing,
        StoppingEffect,
        Closing
    }
    /// <summary>
    /// The default NOP waits for the open animation. Playing and Closing do nothing in Update, and
    /// only Close moves the state to StoppingEffect.
    /// </summary>
    EffectState state;

    public GameObject[] effectGOs;

    BF.Data.RewardCard data;
    
    bool finishFlag = false;

    public delegate void OnClickCallbackFunc(bool yes);
    OnClickCallbackFunc onClick;

    public delegate void OnExit();
    OnExit onExit;

    public void OnClick(bool yes)
    {
        if (onClick != null)
        {
            onClick(yes);
        }
    }

    public void Close(OnExit onExit)
    {
        // The window's canvas group is disabled first, so no more clicks reach it while the effect
        // fades.
        var uis = GetComponent<UICanvasGroupStack>();
        uis.alwaysDisable = true;
        uis.SetEnable(false);
        UICanvasGroupStack.DisableAll();

        // エフェクトを削除
        var param = RewardCardParam.Instance;
        // Particles are stopped only when the card's dataName has an entry in the table; without
        // one, Update still runs the timer and closes the window.
        if (data.dataName != null && param.effectTable.GetTable().ContainsKey(data.dataName))
        {
            var value = param.effectTable.GetTable()[data.dataName];
            
            foreach (var item in effectGOs)
            {
                // スタンプを押す演出のエフェクトの中から探します
                var list = item.GetComponentsInChildren<ParticleSystem>();
                foreach (var particle in list)
                {
                    // 子ParticleSystemをすべて停止
                    particle.Stop();
                }
            }
        }
        // onExit is stored instead of called, because it should run only after the fade and the
        // close animation in Update.
        state = EffectState.StoppingEffect;
        this.onExit = onExit;
    }

    public static RewardWindow Open(GameObject parent, BF.Data.RewardCard data, OnClickCallbackFunc callback)
    {
        GameObject go = UIRoot.Instance.Load(parent, "Menu/RewardCard/RewardWindow");
        if (go == null)
        {
            return null;
        }

        RewardWindow window = go.GetComponent<RewardWindow>();
        if (window == null)
        {
            Destroy(go);
            return null;
        }

        window.onClick = callback;

        window.title.text = data.displayName;

        window.detail.text = data.description;

        string card = data.dataName;
        if (string.IsNullOrEmpty(data.dataName))
        {
            card = "PRcard01";
        }
        window.cardImage.sprite = ResourceManager.Instance.LoadABAsset<Sprite>("Reward/" + card + ".png");

        window.data = data;

        // Reading Instance here loads and caches the table before Update needs it.
        var param = RewardCardParam.Instance;

        // ふだんは演出物は非表示で初期化
        foreach (var item in window.effectGOs)
        {
            item.SetActive(false);
        }


        return window;
    }

    void Update()
    {
        switch (state)
        {
            case EffectState.NOP:
                {
                    var animator = GetComponent<Animator>();
                    // NOP polls every frame until layer 0 of the Animator is in "WindowOpened", so
                    // the effects start only once the window is open.
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("WindowOpened"))
                    {
                        return;
                    }

                    state = EffectState.Playing;

                    var param = RewardCardParam.Instance;
                    if (data.dataName != null && param.effectTable.GetTable().ContainsKey(data.dataName))
                    {
                        var value = param.effectTable.GetTable()[data.dataName];
                        
                        foreach (var item in effectGOs)
                        {
                            // Effects are matched by GameObject name equal to the table value, so
                            // more than one object can be turned on.
                            if (item.name.Equals(value))
                            {
                                item.SetActive(true);
                            }
                        }
                    }
                }
                break;
            case EffectState.StoppingEffect:
                {
                    currentStopSec += Time.deltaTime;
                    // rate falls linearly from 1 to 0 and is clamped at 0; with stopSec 0.5, rate
                    // is 0.5 after 0.25 s. The colours are multiplied by rate on every frame, so
                    // they fall faster than rate itself, as the product of all rates so far.
                    var rate = 1f - currentStopSec / stopSec;
                    rate = Mathf.Max(rate, 0f);
                    // イメージのアルファだめだったので…
                    var param = RewardCardParam.Instance;
                    if (data.dataName != null && param.effectTable.GetTable().ContainsKey(data.dataName))
                    {
                        var value = param.effectTable.GetTable()[data.dataName];
                        
                        foreach (var item in effectGOs)
                        {
                            var list = item.GetComponentsInChildren<ParticleSystem>();
                            foreach (var particle in list)
                            {
                                var r = particle.GetComponent<Renderer>();
                                if (r == null) continue;
                                // Renderer.material returns this renderer's own material instance,
                                // so the shared material asset is not changed; the instance is
                                // destroyed when the fade ends.
                                var m = r.material;
                                if (m == null) continue;
                                if (m.HasProperty("_Color"))
                                {
                                    var col = m.GetColor("_Color");
                                    col.r *= rate;
                                    col.g *= rate;
                                    col.b *= rate;
                                    col.a *= rate;
                                    m.SetColor("_Color", col);
                                }
                                if (m.HasProperty("_TintColor"))
                                {
                                    var col = m.GetColor("_TintColor");
                                    col.r *= rate;
                                    col.g *= rate;
                                    col.b *= rate;
                                    col.a *= rate;
                                    m.SetColor("_TintColor", col);
                                }
                                // On the final frame, each per-renderer material is destroyed
                                // after its last tint.
                                if (currentStopSec >= stopSec) Destroy(m);
                            }
                        }
                    }

                    if (currentStopSec >= stopSec)
                    {
                        state = EffectState.Closing;
                        
                        // エフェクトを削除
                        if (data.dataName != null && param.effectTable.GetTable().ContainsKey(data.dataName))
                        {
                            var value = param.effectTable.GetTable()[data.dataName];
                            
                            foreach (var item in effectGOs)
                            {
                                item.SetActive(false);
                            }
                        }

                        // onExit is handed to the close animation's callback instead of being
                        // called here.
                        WindowAnimation.Close(gameObject, () =>
                        {
                            if(onExit != null)
                            {
                                onExit();
                            }
                        }, true);
                    }
                }
                break;
        }
    }
}
