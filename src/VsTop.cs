/*
 * Entry window for versus play that opens either the create or the join window and forwards their
 * result to its own caller. isCreate records which one was opened, so GOTO_DECK_SELECT becomes
 * GOTO_DECK_SELECT_F1 after create and GOTO_DECK_SELECT_F2 after join.
 */
using UnityEngine;

public class VsTop : MonoBehaviour
{
	public enum Callback
	{
		EXIT_VS,
		GOTO_DECK_SELECT_F1,
		GOTO_DECK_SELECT_F2,
	}

	public delegate void OnCallback(Callback type, string enemyName, string enemyNameOriginal, string enemyGuid);

	private OnCallback callback;

	private bool isCreate;

	private VsJoin joinUI;
	private VsCreate createUI;

	public static VsTop Open(GameObject parent, OnCallback callback)
	{
		GameObject gameObject = UIRoot.Instance.Load(parent, "Vs/VsTop");
		if (gameObject == null)
		{
			return null;
		}
		VsTop vsTop = gameObject.GetComponent<VsTop>();
		vsTop.callback = callback;
		return vsTop;
	}

	/// <summary>
	/// Closes any open child window before animating this one closed.
	/// </summary>
	public void Close()
	{
		if( joinUI != null )
		{
			joinUI.Close();
			joinUI = null;
		}
		if( createUI != null )
		{
			createUI.Close();
			createUI = null;
		}
		WindowAnimation.Close(base.gameObject, null, true);
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void OnClickJoin()
	{
		UICanvasGroupStack.DisableAll();
		isCreate = false;
		joinUI = VsJoin.Open( this.gameObject, OnCreateOrJoinCallback );
	}

	public void OnClickCreate()
	{
		UICanvasGroupStack.DisableAll();
		isCreate = true;
		createUI = VsCreate.Open( this.gameObject, OnCreateOrJoinCallback );
	}

	public void OnClickCancel()
	{
		if (callback != null) {
			callback (Callback.EXIT_VS, null, null, null);
		}
		Close ();
	}

	public void OnCreateOrJoinCallback(VsCreateOrJoin.Callback type, string enemyName, string enemyNameOriginal, string enemyGuid)
	{
		Dbg.Log( "OnCreateOrJoinCallback:" + type );
		switch( type )
		{
		// Nothing is forwarded on cancel, and this window stays open.
		case VsCreateOrJoin.Callback.CANCEL:
			break;
		case VsCreateOrJoin.Callback.GOTO_DECK_SELECT:
			if (callback != null) {
				if( isCreate )
				{
					callback (Callback.GOTO_DECK_SELECT_F1, enemyName, enemyNameOriginal, enemyGuid);
				}
				else
				{
					callback (Callback.GOTO_DECK_SELECT_F2, enemyName, enemyNameOriginal, enemyGuid);
				}
			}
			// After the caller has been told, this window closes too.
			WindowAnimation.Close(this.gameObject, null, true);
			break;
		}
	}
}
