/*
 * Loads the web view screen, stores the address and the close callback, and on Start enters its
 * ready state, which shows the address and hands it to the system browser.
 */
using UnityEngine;
using MenuChild;

// Web ページ表示
public class MenuWebView : MenuChildBase<MenuWebView>, IMenuChild
{
	public delegate void OnClose();

	public enum WebViewType
	{
		Movie,
		PrivacyPolicy,
		TOS,
		Law,
	}

	public UIText urlText;

	string url;

	OnClose onClose;

	class StateReady : StateMachine<MenuWebView>.State
	{
		/// <summary>
		/// The page opens in the device's browser; this screen shows its address until closed.
		/// </summary>
		public override void Init()
		{
			self.urlText.text = self.url;
			Application.OpenURL(self.url);
		}
	}

	public static MenuWebView Open(GameObject parent, string url, OnClose onClose, WebViewType type)
	{
		var go = UIRoot.Instance.Load(parent, "Menu/MenuWebView");
		var webView = go.GetComponent<MenuWebView>();

		// These are set before Start runs, since StateReady reads url when the state machine
		// enters it.
		webView.url = url;
		webView.onClose = onClose;
		return webView;
	}

	void Start()
	{
		SetupStateMachine(this);
		RequestState<StateReady>();
	}

	/// <summary>
	/// Does nothing without a callback; the screen itself is not closed here.
	/// </summary>
	public void OnClickClose()
	{
		if (onClose != null)
		{
			onClose();
		}
	}
}
