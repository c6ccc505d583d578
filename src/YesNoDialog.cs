/*
 * Asks a yes or no question and reports the answer through a callback. Either Open loads the
 * dialog prefab under a parent object or on a UI layer. OpenCore then binds the callback and the
 * message. A button press reports its choice before the window starts its close animation, and the
 * window is destroyed once that animation ends.
 */
using UnityEngine;

/// <summary>
/// はい　いいえダイアログ
/// </summary>
public class YesNoDialog : MonoBehaviour
{
	/// <summary>
	/// クリックされた時のコールバック
	/// </summary>
	/// <param name="yes">はいが押された時にtrue</param>
	public delegate void OnClickCallbackFunc(bool yes);

	/// <summary>
	/// はい・いいえボタンが押された時に呼び出される
	/// </summary>
	public void OnClick(bool yes)
	{
		// The choice is reported at once, while the dialog stays visible until the close animation
		// finishes. A null callback is allowed.
		if (this.onClick != null)
		{
			this.onClick(yes);
		}
		// If the prefab has no WindowAnimation, this returns false and the dialog stays open.
		WindowAnimation.Close(gameObject, null, true);
	}

	/// <summary>
	/// 閉じるボタンから呼び出される
	/// </summary>
	public void Close()
	{
		// Closing this way never calls the callback.
		WindowAnimation.Close(gameObject, null, true);
	}

	/// <summary>
	/// 開く
	/// </summary>
	/// <param name="parent">親</param>
	/// <param name="message">メッセージ</param>
	/// <param name="callback">呼び出しコールバック</param>
	/// <returns>YesNoDialog管理クラス</returns>
	public static YesNoDialog Open(GameObject parent, string message, YesNoDialog.OnClickCallbackFunc callback)
	{
		return YesNoDialog.OpenCore(UIRoot.Instance.Load(parent, "Common/YesNoDialog"), message, callback);
	}

	/// <summary>
	/// Same as the parent overload, but the dialog is placed on a UI layer.
	/// </summary>
	public static YesNoDialog Open(UIRoot.Layer layer, string message, YesNoDialog.OnClickCallbackFunc callback)
	{
		return YesNoDialog.OpenCore(UIRoot.Instance.Load(layer, "Common/YesNoDialog"), message, callback);
	}

	private static YesNoDialog OpenCore(GameObject go, string message, YesNoDialog.OnClickCallbackFunc callback)
	{
		if (go == null)
		{
			return null;
		}
		YesNoDialog ynd = go.GetComponent<YesNoDialog>();
		// A loaded object without the component is destroyed, so no window without a handler stays
		// on screen.
		if (ynd == null)
		{
			Destroy(go);
			return null;
		}
		ynd.onClick = callback;
		// messageText has to be assigned in the prefab for this to work.
		ynd.messageText.text = message;
		return ynd;
	}

    /// <summary>メッセージテキスト</summary>
    public UIText messageText;

    /// <summary>終了フラグ</summary>
    bool finishFlag = false;
    /// <summary>クリックコールバック</summary>
    private OnClickCallbackFunc onClick;
}
