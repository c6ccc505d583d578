/*
 * License screen. Open stores the text asset path and the close callback. Start enters StateInit,
 * which moves straight to StateReady, and that state loads the text and shows it. The close button
 * only calls onClose and leaves the closing to the owner.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

// 著作権表示
public class MenuCopyRight : MenuChild.MenuChildBase<MenuCopyRight>, MenuChild.IMenuChild
{
	public delegate void OnClose(); //クローズのデリゲート

	class StateInit : StateMachine<MenuCopyRight>.State
	{
		public override void Init()
		{
			self.RequestState<StateReady>();
		}
	}
	class StateReady : StateMachine<MenuCopyRight>.State
	{
		public override void Init()
		{
			// ライセンスを表示
			self.textUI.SetDirectText(ResourceManager.Instance.Load<TextAsset>(self.path).text,false);
		}
	}

	public UIText textUI;

	private string path;

	private OnClose onClose;

	public static MenuCopyRight Open(GameObject parent, string path, OnClose onClose)
	{
		var go = UIRoot.Instance.Load(parent, "Menu/MenuCopyRight");
		var copyRight = go.GetComponent<MenuCopyRight>();
		
		// Stored before Start runs so that StateReady can read it.
		copyRight.path = path;
		copyRight.onClose = onClose;

		return copyRight;
	}

	void Start () 
	{
		SetupStateMachine(this);
		RequestState<StateInit>();
	}

	public void OnClickClose()
	{
		if (onClose != null)
		{
			onClose();
		}
	}
}
