/*
 * Plays a window's open and close animation through the Animator bool "open" and finishes the
 * close. Start opens the window by itself and adds an Animator with a default controller when none
 * exists. Close disables the window's canvas group stack, sets finishFlag and stores the callback
 * and the destroy choice. Update then clears "open" and waits until layer 0 is in "WindowClosed",
 * or in "OUT" with normalizedTime at least 1. After that it runs the callback and, if asked,
 * destroys the object. Both static entry points return false and do nothing when the object or its
 * component is missing.
 */
using UnityEngine;

/// <summary>
/// ウインドウアニメーション
/// </summary>
public class WindowAnimation : MonoBehaviour
{
	/// <summary>
	/// コールバック
	/// </summary>
	public delegate void Callback();

	/// <summary>
	/// 閉じる
	/// </summary>
	/// <param name="go">対象オブジェクト</param>
	/// <param name="callback">呼び出しコールバック</param>
	/// <returns>閉じるアニメーションを再生した時にtrue</returns>
	public static bool Close(GameObject go, Callback callback = null, bool destroy = true)
	{
		if (go == null)
		{
			return false;
		}
		WindowAnimation wa = go.GetComponent<WindowAnimation>();
		// Without the component, the object is neither animated nor destroyed.
		if (wa == null)
		{
			return false;
		}
		wa.Close(callback, destroy);
		return true;
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	/// <param name="callback">呼び出しコールバック</param>
	private void Close(Callback callback, bool destroy = true)
	{
		// The closing window's canvas group stack is marked always disabled and then disabled.
		UICanvasGroupStack ui = GetComponent<UICanvasGroupStack>();
		if (ui != null)
		{
			ui.alwaysDisable = true;
			ui.SetEnable(false);
		}
		// Update polls this flag. A second Close before the animation ends only replaces the
		// callback and the destroy choice.
		this.finishFlag = true;
		this.callback = callback;
		this.destroyFlag = destroy;
		// An empty SE name plays no sound.
		if (!string.IsNullOrEmpty(this.closeSE))
		{
			SEManager.Instance.PlayOne(this.closeSE, true);
		}
	}

	/// <summary>
	/// 開く
	/// </summary>
	/// <param name="go">対象オブジェクト</param>
	/// <returns>開くアニメーションを再生した時にtrue</returns>
	public static bool Open(GameObject go)
	{
		if (go == null)
		{
			return false;
		}
		WindowAnimation wa = go.GetComponent<WindowAnimation>();
		if (wa == null)
		{
			return false;
		}
		wa.Open();
		return true;
	}

	/// <summary>
	/// 開く
	/// </summary>
	private void Open()
	{
		// A prefab without an Animator gets one, with the controller loaded from a fixed path.
		Animator animator = GetComponent<Animator>();
		if (animator == null)
		{
			animator = gameObject.AddComponent<Animator>();
			animator.runtimeAnimatorController = ResourceManager.Instance.Load<RuntimeAnimatorController>("UI/Animation/Window/Window.prefab");
		}
		animator.SetBool("open", true);
		if (!string.IsNullOrEmpty(this.openSE))
		{
			SEManager.Instance.PlayOne(this.openSE, true);
		}
	}

	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
		// 開けば良いのです
		Open();
	}

	/// <summary>
	/// 更新
	/// </summary>
	private void Update()
	{
		if (!this.finishFlag)
		{
			return;
		}
		Animator animator = GetComponent<Animator>();
		// Clearing "open" lets the Animator leave the open state.
		if (animator.GetBool("open"))
		{
			animator.SetBool("open", false);
		}
		// Only the state on layer 0 is checked. If "OUT" is at 0.6, Update returns and checks
		// again next frame. Any other state, such as one still in transition, also waits.
		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
		if (info.IsName("WindowClosed"))
		{
			// このケースはおかしいけど念の為。。
		}
		else if (info.IsName("OUT"))
		{
			if (info.normalizedTime < 1.0f)
			{
				return;
			}
		}
		else
		{
			return;
		}
		// アニメーションが終わったので終了処理
		// Done: the callback runs once, also for a window that is kept.
		this.finishFlag = false;
		if (this.callback != null)
		{
			// The callback runs before Destroy, so the object still exists inside it.
			this.callback();
		}
		if (this.destroyFlag)
		{
			// 破棄する
			GameObject.Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// オープンしているか
	/// </summary>
	/// <param name="go">対象オブジェクト</param>
	/// <returns>オープンしていればtrue</returns>
	public static bool IsOpened(GameObject go)
	{
		Animator animator = go.GetComponent<Animator>();
        // Returns true only while layer 0 is in "WindowOpened", and false in any other state, such
        // as OUT.
        return animator.GetCurrentAnimatorStateInfo(0).IsName("WindowOpened");
	}

	/// <summary>終了フラグ</summary>
	bool finishFlag = false;
	/// <summary>コールバック</summary>
	private Callback callback;
	/// <summary>削除フラグ</summary>
	private bool destroyFlag;

    /// <summary>オープン時のSE</summary>
    public string openSE = "45_windowopen";
    /// <summary>クローズ時のSE</summary>
    public string closeSE = "46_windowclose";
}
