/*
 * Shows a caption that slides in, holds and slides out by driving an Animator, and destroys its
 * GameObject at the end. Start fires the entry trigger for the start direction, sets "center",
 * plays the open sound and enters APPEAR. Update moves from APPEAR to WAIT to DISAPPEAR by polling
 * layer 0 for the "TelopCenter" state and by a hold timer. The callback gets false when the exit
 * begins and true just before destruction. A left mouse release at any time skips straight to
 * destruction.
 */
using UnityEngine;

public class TelopAnimation : MonoBehaviour
{
    public enum EDir
    {
        LEFT,
        RIGHT,
        UP,
        DOWN,
    }

    enum State
    {
        NOP,
        APPEAR,
        WAIT,
        DISAPPEAR,
    }

    public EDir start;
    public EDir end;

    State state;
    /// <summary>
    /// Seconds spent in WAIT so far; it grows by Time.deltaTime each frame.
    /// </summary>
    float currentCenterSec = 0.0f;
    /// <summary>
    /// Hold time before closing on its own; zero or less means the caption waits for Close or a
    /// click.
    /// </summary>
    public float centerSec = 1.0f;

    /// <summary>
    /// Set once the exit animation has been started, so the exit bool and callback(false) fire only
    /// once.
    /// </summary>
    bool closed = false;

    public delegate void FinishCallbackFunc(bool destroy);

    /// <summary>
    /// The argument is false when closing starts and true right before the GameObject is destroyed.
    /// </summary>
    public FinishCallbackFunc callback { get; set; }

    /// <summary>
    /// Read only in WAIT, so a request made during APPEAR waits until the caption reaches the
    /// centre.
    /// </summary>
    bool closeReq = false;

    public string openSE;
    public string closeSE;

    // Use this for initialization
    void Start()
    {
        Animator anim = GetComponent<Animator>();
        if (anim == null)
        {
            // An Animator added here has no controller, so one is loaded before any trigger is
            // set.
            anim = gameObject.AddComponent<Animator>();
            anim.runtimeAnimatorController = ResourceManager.Instance.Load<RuntimeAnimatorController>("UI/Animation/Telop/Telop.prefab");
        }

        if (start == EDir.LEFT)
        {
            anim.SetTrigger("initLeft");
        }
        else if (start == EDir.RIGHT)
        {
            anim.SetTrigger("initRight");
        }
        else if (start == EDir.UP)
        {
            anim.SetTrigger("initUp");
        }
        else
        {
            anim.SetTrigger("initDown");
        }

        anim.SetBool("center", true);

        if (!string.IsNullOrEmpty(openSE))
        {
            SEManager.Instance.Play(openSE);
        }

        state = State.APPEAR;
    }

    // Update is called once per frame
    void Update()
    {
        Animator anim = GetComponent<Animator>();

        if (Input.GetMouseButtonUp(0))
        {
            // If the exit had not yet started, the receiver still gets false before true.
            if (!closed && callback != null)
            {
                Dbg.Log("telop center");
                callback(false);
            }
            if (callback != null)
            {
                Dbg.Log("telop destroy");
                callback(true);
            }
            if (!string.IsNullOrEmpty(closeSE))
            {
                SEManager.Instance.Play(closeSE);
            }
            UnityEngine.Object.Destroy(gameObject);
            return;
        }

        switch (state)
        {
            case State.APPEAR:
                {
                    // Stays in APPEAR until the entry animation has reached the centre state.
                    if (!anim.GetCurrentAnimatorStateInfo(0).IsName("TelopCenter"))
                    {
                        break;
                    }
                    state = State.WAIT;
                }
                break;

            case State.WAIT:
                {
                    if (closeReq)
                    {
                        state = State.DISAPPEAR;
                        break;
                    }
                    currentCenterSec += Time.deltaTime;
                    // With centerSec 1.0 at 60 frames per second, this exits after about 60
                    // frames; a centerSec of 0 never exits here.
                    if (currentCenterSec < centerSec || centerSec <= 0.0f)
                    {
                        break;
                    }
                    state = State.DISAPPEAR;
                }
                break;

            case State.DISAPPEAR:
                {
                    if (!closed)
                    {
                        closed = true;
                        if (end == EDir.LEFT)
                        {
                            anim.SetBool("exitLeft", true);
                        }
                        else if (end == EDir.RIGHT)
                        {
                            anim.SetBool("exitRight", true);
                        }
                        else if (end == EDir.UP)
                        {
                            anim.SetBool("exitUp", true);
                        }
                        else
                        {
                            anim.SetBool("exitDown", true);
                        }

                        if (callback != null)
                        {
                            Dbg.Log("telop center");
                            callback(false);
                        }
                    }

                    // Waits while the animator is still in the centre state after the exit bool is
                    // set, and destroys once it has left.
                    if (anim.GetCurrentAnimatorStateInfo(0).IsName("TelopCenter"))
                    {
                        break;
                    }

                    if (callback != null)
                    {
                        Dbg.Log("telop destroy");
                        callback(true);
                    }

                    if (!string.IsNullOrEmpty(closeSE))
                    {
                        SEManager.Instance.Play(closeSE);
                    }
                    UnityEngine.Object.Destroy(gameObject);
                }
                break;

            default:
                break;
        }
    }

    public void Close()
    {
        closeReq = true;
    }

    /// <summary>
    /// Does nothing if the object is null or has no TelopAnimation.
    /// </summary>
    public static void Close(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        TelopAnimation telop = go.GetComponent<TelopAnimation>();
        if (telop == null)
        {
            return;
        }
        telop.Close();
    }
}
