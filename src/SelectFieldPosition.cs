/*
 * Controls the end button shown while the player picks board positions. Open stores the callback
 * and the type, records the button's prefab layout and turns the confirmation dialog on. Start
 * then applies the stored type through SetEndButtonText. A click first asks the callback with
 * PreEndDialog, which can abort. It then confirms either through a Yes/No dialog showing
 * endDialogText or directly, and reports End or CancelEnd. A dialog that is still open is
 * destroyed with this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectFieldPosition : MonoBehaviour {

	// コールバック
	public enum CallbackType {
		End,			// 決定された
		CancelEnd,		// 中止する
		PreEndDialog,	// 前層確認として呼ばれる(No を返せばキャンセルできる
	}

	/// <summary>
	/// The returned bool is only checked for PreEndDialog. For End and CancelEnd it is ignored.
	/// </summary>
	public delegate bool OnCallback( CallbackType type );
	private OnCallback callback;

	public enum SelectType
	{
		Attacker,	//エフェクトあり、ダイアログなし
		Defender,
		MoveMonster,
		Decide,
		Cancel,
		ToEnd,
	}

	/// <summary>
	/// Set in Open and by each SetEndButtonText call. Start applies whichever value it holds at
	/// that point.
	/// </summary>
	private SelectType	type;

	public	static SelectFieldPosition	Open( SelectType type, OnCallback callback )
	{
		GameObject	obj;
		SelectFieldPosition	script;

		obj = UIRoot.Instance.Load( UIRoot.Layer.Normal, "Fight/SelectFieldPosition" );
		if( obj == null ) { return null; }
		script = obj.GetComponent<SelectFieldPosition>();
		script.callback = callback;
		script.type = type;
		// Capture the prefab layout before any SetEndButtonText, which resets to it.
		script.cancelButtonBasePos = script.buttonBaseImage.transform.localPosition;
		script.cancelButtonBaseSize = script.buttonBaseImage.GetComponent<RectTransform>().sizeDelta;
		// A confirmation dialog is shown by default. SetRenderDialog(false) confirms clicks
		// straight away.
		script.isRenderDialog = true;
		return script;
	}

	public	Button		endButton;
	public	Image		textImage;
	public  Image       buttonBaseImage;

    private Vector3 cancelButtonBasePos;
    private Vector3 cancelButtonBaseSize;

    private SelectType cancelButtonType;

	public void SetEndButtonText( SelectFieldPosition.SelectType type )
	{
        // Reset to the layout captured in Open so a switch away from Attacker drops its moved,
        // resized button. Start applies the last type set.
        this.type = type;
        // Only position and size are restored. The base sprite and sound name set for an earlier
        // type stay in place unless the new case sets them again.
        buttonBaseImage.GetComponent<RectTransform>().sizeDelta = cancelButtonBaseSize;
        buttonBaseImage.transform.localPosition = cancelButtonBasePos;

		string path = "";
		switch( type )
		{
		case SelectType.Attacker:
			path = "UI/Textures/button/button_text_tofinal";
            buttonBaseImage.sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_action_phase");
            Vector3 localPos = buttonBaseImage.transform.localPosition;
            // The x value is kept, y becomes 450 and z becomes 0. A button at (120, -300, 5) ends
            // up at (120, 450, 0).
            buttonBaseImage.transform.localPosition = new Vector3(localPos.x,450);
            buttonBaseImage.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 140);
            buttonBaseImage.GetComponent<SEPlayerForButton>().SEName = "40_decide(L)";
			break;
		case SelectType.Defender:
			path = "UI/Textures/button/button_text_undo";
            buttonBaseImage.sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_action_cancel_board");
			break;
		case SelectType.Decide:
			path = "UI/Textures/button/button_text_decide";
			break;
		case SelectType.Cancel:
			path = "UI/Textures/button/button_text_cancel";
            buttonBaseImage.sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_action_cancel_board");
			break;
		case SelectType.ToEnd:
			path = "UI/Textures/button/button_text_turnend";
            buttonBaseImage.sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_action_caution");
			break;
		// MoveMonster has no case of its own and lands here.
		default:
			path = "UI/Textures/button/button_text_moveend";
			break;
		}

		// If the text sprite is missing, the text image keeps its previous sprite and size.
		Sprite sprite = ResourceManager.Instance.Load<Sprite>( path );
		if( sprite != null )
		{
			RectTransform rt = textImage.GetComponent< RectTransform >();
			// The text image takes the sprite's pixel size, so a 200x50 sprite gives a sizeDelta
			// of 200x50.
			rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
			textImage.sprite = sprite;
		}
	}

	public void EnableEndButton( bool flag )
	{
		endButton.gameObject.SetActive( flag );
	}

	public string endDialogText { get; set; }

	// Yes/No 確認ダイアログのコールバック
	private void OnEndCallback( bool flag )
	{
		dialog = null;
		if( callback != null )
		{
			// Yes maps to End. No maps to CancelEnd.
			callback( flag == true ? CallbackType.End : CallbackType.CancelEnd );
		}
	}

	public void OnClickEnd()
	{
		if( callback != null )
		{
			// Dialogを出す前にコールバックを呼んで変わったY文字列になった可能性がある
			if( callback( CallbackType.PreEndDialog ) == false )
			{
				return;
			}
		}

		if( isRenderDialog == true )
		{
			// endDialogText is read only here, after PreEndDialog, so the callback may change it
			// just before it is shown.
			dialog = YesNoDialog.Open( UIRoot.Layer.Normal, endDialogText, OnEndCallback );
		}
		else
		{
			// ダイアログなしで確定した
			OnEndCallback( true );
		}
	}

	// 消去
	public void Close()
	{
		WindowAnimation.Close( gameObject, null, true );
	}

	private bool isRenderDialog;

	// Dialogを出すかどうかのフラグを設定する。
	// Dialogは OnClickEnd から出ている
	public void SetRenderDialog( bool render )
	{
		isRenderDialog = render;
	}

	// Use this for initialization
	void Start () {
		SetEndButtonText( type );
	}

	/// <summary>
	/// Destroys a confirmation dialog that is still open, so it does not outlive this object.
	/// </summary>
	private void OnDestroy()
	{
		if( dialog != null )
		{
			Destroy( dialog.gameObject );
			dialog = null;
		}
	}

	private YesNoDialog	dialog;
}
