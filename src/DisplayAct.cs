/*
 * Shows an action caption whose sprite is picked by TextType and played on one of two animated
 * panels: F1 when isEnemy is false, F2 otherwise. Create fills the fields before Start reads them.
 * Start either plays the Create animation at once or, for WaitAnotherFighter, leaves it to Update
 * to start once waitTime seconds have passed. CheckAnimation waits for Create to finish and holds
 * for waitSec, then, unless endless is set, plays Close, calls the callback and destroys the
 * object. FinishRequest is picked up by the next Update, which runs FinishAnim to close early.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DisplayAct : MonoBehaviour
{
    // callback
    private OnCallback callback;

    /// <summary>
    /// Delay in seconds before a WaitAnotherFighter caption starts its Create animation, measured
    /// with Time.timeSinceLevelLoad from the time Start records.
    /// </summary>
    [SerializeField] private float waitTime = 1.0f;

    // List
    [SerializeField] private System.Collections.Generic.List<Sprite> textImageList = null;
    [SerializeField] private Image F1TextImage = null;
    [SerializeField] private Image F2TextImage = null;
    /// <summary>
    /// Panel roots: the unused one is deactivated and the Animator is taken from the shown one.
    /// </summary>
    [SerializeField] private GameObject F1, F2;

    // Animation判定用
    private bool isStartAnim = true;      // 初期Animationを表示するか？

    // other
    private float waitSec;              // Play終了時間を伸ばす時間
    private bool isEnemy;               // 相手側の行動か？
    private Animator animator;          // Animation用
    private TextType type;              // 文字タイプ
    private bool endless;               // 終わらない（削除メソッドを呼ぶまで）
    /// <summary>
    /// Set by FinishRequest and cleared in the same Update that starts FinishAnim, so one request
    /// starts one close coroutine.
    /// </summary>
    private bool finishReq;
    /// <summary>
    /// Time.timeSinceLevelLoad when Start ran, used only while a WaitAnotherFighter caption is
    /// waiting.
    /// </summary>
    private float startTime;

    /// <summary>
    /// Returns null if the prefab fails to load, or destroys the loaded object and returns null if
    /// it lacks DisplayAct. The settings are assigned here, before Start runs, because Start
    /// branches on type and isEnemy.
    /// </summary>
    public static DisplayAct Create(UIRoot.Layer layer, TextType type, bool isEnemy, float waitSec = 0.0f, bool endless = false)
    {
        GameObject actObject = UIRoot.Instance.Load(layer, "Common/DisplayAct");
        if (actObject == null)
        {
            return null;
        }

        DisplayAct act = actObject.GetComponent<DisplayAct>();
        if (act == null)
        {
            Destroy(actObject);
            return null;
        }

        act.isEnemy = isEnemy;
        act.waitSec = waitSec;
        act.type = type;
        act.endless = endless;

        return act;
    }

    public void SetCallback(OnCallback callback)
    {
        this.callback = callback;
    }

    /// <summary>
    /// Only raises a flag for Update. If the caption is still waiting (WaitAnotherFighter),
    /// FinishAnim skips Close, calls the callback and destroys at once; a pending flag also stops
    /// the waiting branch from starting Create.
    /// </summary>
    public void FinishRequest()
    {
        finishReq = true;
    }

    /// <summary>
    /// Destroys immediately, with no Close animation and no callback.
    /// </summary>
    public void ForceDelete()
    {
        Destroy(gameObject);
    }

    private void Start()
    {
        // WaitAnotherFighter postpones panel setup; Update repeats the same setup once waitTime
        // has elapsed.
        if (type == TextType.WaitAnotherFighter)
        {
            isStartAnim = false;
            startTime = Time.timeSinceLevelLoad;
            return;
        }

        if (!isEnemy)
        {
            F2.SetActive(false);
            this.animator = F1.GetComponent<Animator>();
            // The enum value is used as an index into textImageList, so the list needs a sprite at
            // each index used, in TextType order; for example, Attack reads index 11.
            this.F1TextImage.sprite = this.textImageList[(int)type];
        }
        else
        {
            F1.SetActive(false);
            this.animator = F2.GetComponent<Animator>();
            this.F2TextImage.sprite = this.textImageList[(int)type];
        }

        // Starting at normalized time 0 restarts the Create state even if it is already current.
        this.animator.Play("Create", 0, 0.0f);
        StartCoroutine(this.CheckAnimation());
    }

    private void Update()
    {
        // メッセージを表示と同時に敵の反応
        if (!isStartAnim && !finishReq)
        {
            float nowTime = Time.timeSinceLevelLoad;
            if (nowTime - startTime >= waitTime)
            {
                isStartAnim = true;
                startTime = 0.0f;

                if (!isEnemy)
                {
                    F2.SetActive(false);
                    this.animator = F1.GetComponent<Animator>();
                    this.F1TextImage.sprite = this.textImageList[(int)type];
                }
                else
                {
                    F1.SetActive(false);
                    this.animator = F2.GetComponent<Animator>();
                    this.F2TextImage.sprite = this.textImageList[(int)type];
                }

                animator.Play("Create", 0, 0.0f);
                StartCoroutine(CheckAnimation());
            }
        }
        
        // The flag is cleared right after starting the coroutine so later frames do not start it
        // again.
        if (finishReq)
        {
            StartCoroutine(this.FinishAnim());
            finishReq = false;
        }
    }

    private IEnumerator CheckAnimation()
    {
        while (true)
        {
            if (!this.animator.GetCurrentAnimatorStateInfo(0).IsName("Create"))
            {
                yield return null;
            }

            // normalizedTime counts passes of the clip, so 1.0 marks the end of the first pass; a
            // 0.5 s clip reaches it after 0.5 s at normal speed.
            if (this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                break;
            }

            yield return null;
        }

        // Keeps the finished Create pose on screen for waitSec more seconds before closing.
        if (waitSec > 0.0f)
        {
            yield return new WaitForSeconds(waitSec);
        }

        // 永続？
        if (endless)
        {
            yield break;
        }

        this.animator.Play("Close", 0, 0.0f);

        while (true)
        {
            if (!this.animator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
            {
                yield return null;
            }

            if (this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                break;
            }

            yield return null;
        }

        // The callback runs after Close has finished and just before the object is destroyed.
        if (callback != null)
        {
            callback();
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Closes early on request: plays Close if the caption is showing, waits for it to end, then
    /// calls the callback and destroys the object.
    /// </summary>
    private IEnumerator FinishAnim()
    {
        if (!isStartAnim)
        {
            if (callback != null)
            {
                callback();
            }

            Destroy(this.gameObject);
            yield break;
        }

        this.animator.Play("Close", 0, 0.0f);

        while (true)
        {
            if (!this.animator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
            {
                yield return null;
            }

            if (this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                break;
            }

            yield return null;
        }
        
        if (callback != null)
        {
            callback();
        }

        Destroy(this.gameObject);
    }

    public delegate void OnCallback();

    public enum TextType
    {
        EndTurn,
        EndPhase,
        EndBattle,
        Cast,
        OperationSkill,
        Counter,
        BattleCounter,
        Equip,
        Call,
        Draw,
        Charge,
        Attack,
        WaitAnotherFighter,
        BuddyCall,
        SynchroCast,
    }
}
