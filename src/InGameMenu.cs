/*
 * Runs the in-battle menu. It can open the option window, ask for confirmation before ending the
 * fight, and on close hand the latest option data back to the caller. It keeps the option window
 * and the confirmation dialog it opened so that both are destroyed along with the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameMenu : MonoBehaviour {
	private Option.OnFinishCallback callback;

	private Fight fight;
	private SaveManager.OptionData tutorialData;

	private Option ui;
	private SaveManager.OptionData data;
	private YesNoDialog dialog;

	/// <summary>
	/// Returns null if the prefab fails to load or lacks this component. In the second case the
	/// loaded object is destroyed so it is not left behind.
	/// </summary>
	public static InGameMenu Open( Fight fight, Option.OnFinishCallback callback )
	{
		GameObject	obj;
		InGameMenu	menu;

		obj = UIRoot.Instance.Load( UIRoot.Layer.Important, "Fight/InGameMenu" );
		if( obj == null ) { return null; }
		menu = obj.GetComponent<InGameMenu>();
		if( menu == null )
		{
			GameObject.Destroy( obj );
			return null;
		}

		menu.fight = fight;
		menu.callback = callback;

		return menu;
	}

	/// <summary>
	/// The data is only passed on when OnClickOption opens a window, so it must be set before that
	/// to take effect.
	/// </summary>
	public void SetTutorial( SaveManager.OptionData data )
	{
		this.tutorialData = data;
	}

	public void OnClickOption()
	{
		// The data field changes only when the option window reports back, so Close hands the
		// callback whatever was stored last.
		ui = Option.Open( (SaveManager.OptionData data) =>
		{
			ui = null;
			this.data = data;
		}, false );
		ui.SetTutorial( tutorialData );
	}

	private void OnClick( bool yes )
	{
		dialog = null;
		if( yes == true )
		{
			fight.RequestExit();
		}
	}

	/// <summary>
	/// Only a Yes answer reaches OnClick's RequestExit. A No just clears the dialog reference.
	/// </summary>
	public void OnClickEndFight()
	{
		dialog = YesNoDialog.Open( UIRoot.Layer.Important, MessageManager.Instance.GetMessage( "MSG3011" ), OnClick );
	}

	public void OnClickClose()
	{
		if( ui != null )
		{
			ui.OnClickClose();
			ui = null;
		}
		// The option window is closed first. The caller's callback runs only after the menu's
		// close animation finishes.
		WindowAnimation.Close( gameObject, () => { if( callback != null ) callback( data ); }, true );
	}

	private void OnDestroy()
	{
		if( ui != null )
		{
			Object.Destroy( ui.gameObject );
			ui = null;
		}

		if( dialog != null )
		{
			Object.Destroy( dialog.gameObject );
			dialog = null;
		}
	}
}
