/*
 * Shows the cards of a gauge for selection, with decide and cancel buttons. Create loads the
 * prefab and stores the card list and the callback. Start builds one SelectGaugeItem per card
 * under content, and each item's selection change is forwarded to the callback as UpdateSelect.
 * While a tutorial is running, Decide and Cancel act only when the tutorial accepts that button.
 * They then invoke the callback with no card and close the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SelectGauge : MonoBehaviour {

	public GameObject	content;
	public UIText info;
	public Button	decideButton;
	public Button	cancelButton;

	public enum CallbackType
	{
		Decide,
		Cancel,
		UpdateSelect,
	}

	/// <summary>
	/// card and selected carry data only for UpdateSelect. Decide and Cancel pass null and false.
	/// </summary>
	public delegate void OnCallback( CallbackType type, BF.Card card, bool selected );

	private	List< BF.Card >	cards;
	private OnCallback		callback;

	public void SetInfoText( string str )
	{
		info.text = str;
	}

	/// <summary>
	/// This only toggles interactability. OnClickDecide itself does not check the flag.
	/// </summary>
	public void EnableDecide( bool flag )
	{
		decideButton.interactable = flag;
	}

	public void OnClickDecide()
	{
		//if チュートリアル用のタップしかと判定し処理をしない
		if( Tutorial.Instance != null )
		{
			Tutorial.Button	button = new Tutorial.Button();
			button.type = Tutorial.Button.Type.SelectGaugeDecide;
			if( Tutorial.Instance.NoticeButtonClick( button ) == false )
			{
				return;//押下したボタンがチュートリアル用のボタンではないので、処理をしない。
			}
		}

		//それ以外は、クロージングして処理をする
		if( callback != null )
		{
			callback( CallbackType.Decide, null, false );
		}

		// The callback fires before the close animation starts.
		WindowAnimation.Close( gameObject, null, true );
	}

	public void OnClickCancel()
	{
		//if チュートリアル用のタップしかと判定し処理をしない
		if( Tutorial.Instance != null )
		{
			Tutorial.Button	button = new Tutorial.Button();
			button.type = Tutorial.Button.Type.SelectGaugeCancel;
			if( Tutorial.Instance.NoticeButtonClick( button ) == false )
			{
				return;//押下したボタンがチュートリアル用のボタンではないので、処理をしない。
			}
		}

		//それ以外は、クロージングして処理をする
		if( callback != null )
		{
			callback( CallbackType.Cancel, null, false );
		}

		WindowAnimation.Close( gameObject, null, true );
	}

	public static SelectGauge Create( List< BF.Card > cards, OnCallback callback )
	{
		GameObject	obj;
		obj = UIRoot.Instance.Load( UIRoot.Layer.Normal, "Fight/SelectGauge/SelectGauge" );
		if( obj == null ) { return null; }
		SelectGauge	script = obj.GetComponent<SelectGauge>();
		// The list reference is stored as is, and items are only created in Start. Changes made to
		// the list before then still show up.
		script.cards = cards;
		script.callback = callback;
		return script;
	}


	// Use this for initialization
	void Start () {
		// An empty list creates no items, leaving only the buttons.
		foreach( BF.Card card in cards )
		{
			SelectGaugeItem.Create( content, card, OnSelect );
		}
	}

	void Update () {
	}

	/// <summary>
	/// Each item reports its own toggle here. The parent just relays it with the UpdateSelect tag.
	/// </summary>
	private void OnSelect( BF.Card card, bool selected )
	{
		callback( CallbackType.UpdateSelect, card, selected );
	}
}
