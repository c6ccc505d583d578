/*
 * Shows a phase banner. Open loads the prefab and records the phase, the side and the finish
 * callback. Start picks the phase sprite, and for the enemy side also the F2 background and the F2
 * sprite list. Update waits for the Animator's Cutin state to finish, then calls the callback and
 * destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhaseTelop : MonoBehaviour
{
    public delegate void FinishCallbackFunc();

    public FinishCallbackFunc callback { get; set; }

    // List
    public Image bg = null;
    public Image phase = null;
    public System.Collections.Generic.List<Sprite> phaseSpriteListF1 = null;
    public System.Collections.Generic.List<Sprite> phaseSpriteListF2 = null;
    public Sprite F2BG = null;

    // bool
    private bool isEnemy;

    // other
    private PhaseType type;           // どのフェイズか
    private Animator animator;        // Animation関連

    /// <summary>
    /// Returns null if loading fails, or destroys the loaded object and returns null if it lacks
    /// PhaseTelop.
    /// </summary>
    public static PhaseTelop Open(UIRoot.Layer layer, PhaseType type, bool isEnemy, FinishCallbackFunc finishCallback = null)
    {
        GameObject telopObject = UIRoot.Instance.Load(layer, "Common/PhaseTelop");
        if (telopObject == null)
        {
            return null;
        }

        PhaseTelop telop = telopObject.GetComponent<PhaseTelop>();
        if (telop == null)
        {
            Destroy(telopObject);
            return null;
        }

        telop.isEnemy = isEnemy;
        telop.type = type;
        telop.callback = finishCallback;

        return telop;
    }

    public void SetCallback(FinishCallbackFunc callback)
    {
        this.callback = callback;
    }

    // Use this for initialization
    private void Start()
    {
        if (isEnemy)
        {
            this.bg.sprite = this.F2BG;
            // PhaseType values index the sprite lists, so each list needs one sprite per phase in
            // enum order; Phase_Attack (2) takes the third sprite.
            this.phase.sprite = this.phaseSpriteListF2[(int)this.type];
        }
        else
        {
            this.phase.sprite = this.phaseSpriteListF1[(int)this.type];
        }
        this.animator = this.GetComponent<Animator>();
    }

    // Update is called once per frame
    private void Update()
    {
        // Frames before the Animator enters Cutin are skipped, so the end check below measures
        // only Cutin's own progress.
        if (!this.animator.GetCurrentAnimatorStateInfo(0).IsName("Cutin"))
        {
            return;
        }

        // normalizedTime reaches 1.0 when Cutin has played through once; the callback runs just
        // before the object is destroyed.
        if (this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
        {
            if (this.callback != null)
            {
                this.callback();
            }
            this.Delete();
        }
    }

    private void Delete()
    {
        Destroy(this.gameObject);
    }

    public enum PhaseType
    {
        Phase_Start,    // 攻防比べ
        Phase_Main,     // メイン
        Phase_Attack,   // アタック
        Phase_Finel,    // ファイナル
        Phase_End       // エンド
    }
}
