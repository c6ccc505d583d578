/*
 * One action button for ConfirmCards, whose prefab holds a main button, a soul guard button and a
 * cancel button. Create loads the prefab under a parent and stores the callback, info, card and
 * active flag. Start then shows the button that fits the type and sets its sprites, size and sound
 * from inspectorDataList. OnClick tells Tutorial about the click, and Tutorial can block it,
 * before passing the info to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ConfirmCardsButton : MonoBehaviour
{

	/// <summary>
	/// Gets the ButtonInfo given to Create.
	/// </summary>
	public delegate void OnCallback(ButtonInfo info);

	// ボタンを押した時のコールバック
	private OnCallback callback;

	public Image textImage;
	public Button button;
	public Button soulGuardButton;
	public Button cancelButton;
	public Image cancelTextImage;

	public List<InspectorData> inspectorDataList;

	private ButtonInfo info;
	private BF.Card card;
	/// <summary>
	/// Applied in Start as the main button's interactable state.
	/// </summary>
	private bool active;

	/// <summary>
	/// パラメータ
	/// </summary>
	public class ButtonInfo
	{
		/// <summary>
		/// The type decides which of the prefab's buttons is shown and which inspectorDataList
		/// entry sets it up.
		/// </summary>
		public ButtonInfo(Type type)
		{
			this.type = type;
		}

		/// <summary>
		/// inspectorDataList is indexed by these values, so entries must stay in this order, from
		/// Cancel at 0 up to OK at 24.
		/// </summary>
		public enum Type
		{
			Cancel,
			Back, // 戻る
			Next,   // 進む
			Card,
			ConfirmDraw,
			ChargeAndDraw,
			Call,
			BuddyCall,
			Cast,
			Equip,
			BuddyEquip,
			Launch,
			Auto,
			Attack,
			SelectDefender,
			Collaborate,
			SelectCounter,
			Select,
			Unselect,
			UnSelectAttacker,
			SelectMove,
			ConfirmField,
			Close,
			ConfirmSoul, //ソウルガードカード確認
			OK,
		}

		public Type type;

		public BF.Fighter.EvokedSkill evoked;
	}


	/// <summary>
	/// ボタンを押した時実行
	/// </summary>
	public void OnClick()
	{
		if (Tutorial.Instance)
		{
			Tutorial.Button button = new Tutorial.Button();
			button.type = Tutorial.Button.Type.ConfirmCardsButton;
			button.confirmBtn = info.type;
			button.cardID = card.GetData().id;
			// A false return from Tutorial blocks the click, and the callback is not called.
			if(!Tutorial.Instance.NoticeButtonClick(button))
			{
				return;
			}
		}
		// コールバック実行
		if (callback != null)
		{
			callback(info);
		}
	}

	/// <summary>
	/// コンストラクト
	/// </summary>
	public static ConfirmCardsButton Create(GameObject parent, BF.Card card, ConfirmCardsButton.ButtonInfo info, bool active, OnCallback callback)
	{
		// Returns null if the prefab fails to load; the stored values are used in Start, not here.
		GameObject prefab = UIRoot.Instance.Load(parent, "Fight/ConfirmCards/ConfirmCardsButton");
		if (prefab == null)
		{
			return null;
		}

		ConfirmCardsButton script = prefab.GetComponent<ConfirmCardsButton>();
		script.callback = callback;
		script.info = info;
		script.card = card;
		script.active = active;
		return script;
	}

	[System.Serializable]
	public class InspectorData
	{
		public string name;
		public ButtonInfo.Type type;
		public Sprite buttonSprite;
		public Sprite textSprite;
		public string seName;
	}

	// Use this for initialization
	void Start()
	{
		switch (info.type)
		{
			case ButtonInfo.Type.Cancel:
				button.gameObject.SetActive(false);
				cancelButton.gameObject.SetActive(true);
				// Centers the pivot and sets the position to the parent's origin, so the button
				// sits at the slot's center.
				this.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
				this.transform.localPosition = new Vector3(0, 0, 0);
				InitButton(ButtonInfo.Type.Cancel, cancelButton, cancelTextImage, true);
				break;
			case ButtonInfo.Type.Back:
				InitButton(ButtonInfo.Type.Back, button, textImage);
				break;

			case ButtonInfo.Type.Next:
				InitButton(ButtonInfo.Type.Next, button, textImage);
				break;

			case ButtonInfo.Type.ChargeAndDraw:
				InitButton(ButtonInfo.Type.ChargeAndDraw, button, textImage);
				break;

			case ButtonInfo.Type.Call:
				InitButton(ButtonInfo.Type.Call, button, textImage);
				break;

			case ButtonInfo.Type.BuddyCall:
				InitButton(ButtonInfo.Type.BuddyCall, button, textImage);
				break;

			case ButtonInfo.Type.Cast:
				InitButton(ButtonInfo.Type.Cast, button, textImage);
				break;

			case ButtonInfo.Type.Equip:
				InitButton(ButtonInfo.Type.Equip, button, textImage);
				break;

			case ButtonInfo.Type.BuddyEquip:
				InitButton(ButtonInfo.Type.BuddyEquip, button, textImage);
				break;

			case ButtonInfo.Type.Launch:
				InitButton(ButtonInfo.Type.Launch, button, textImage);
				break;

			case ButtonInfo.Type.Auto:
				InitButton(ButtonInfo.Type.Auto, button, textImage);
				break;

			case ButtonInfo.Type.Attack:
				InitButton(ButtonInfo.Type.Attack, button, textImage);
				break;

			case ButtonInfo.Type.SelectDefender:
				InitButton(ButtonInfo.Type.SelectDefender, button, textImage);
				break;

			case ButtonInfo.Type.Collaborate:
				InitButton(ButtonInfo.Type.Collaborate, button, textImage);
				break;

			case ButtonInfo.Type.SelectCounter:
				InitButton(ButtonInfo.Type.SelectCounter, button, textImage);
				break;

			case ButtonInfo.Type.Select:
				InitButton(ButtonInfo.Type.Select, button, textImage);
				break;

			case ButtonInfo.Type.Unselect:
				InitButton(ButtonInfo.Type.Unselect, button, textImage);
				break;

			case ButtonInfo.Type.UnSelectAttacker:
				InitButton(ButtonInfo.Type.UnSelectAttacker, button, textImage);
				break;

			case ButtonInfo.Type.SelectMove:
				InitButton(ButtonInfo.Type.SelectMove, button, textImage);
				break;

			case ButtonInfo.Type.ConfirmField:
				InitButton(ButtonInfo.Type.ConfirmField, button, textImage);
				break;
			case ButtonInfo.Type.Close:
				button.gameObject.SetActive(false);
				cancelButton.gameObject.SetActive(true);
				this.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
				this.transform.localPosition = new Vector3(0, 0, 0);
				InitButton(ButtonInfo.Type.Close, cancelButton, cancelTextImage, true);
				break;

			// Uses no inspectorDataList entry; only the sound name is set.
			case ButtonInfo.Type.ConfirmSoul:
				button.gameObject.SetActive(false);
				soulGuardButton.gameObject.SetActive(true);
				this.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
				this.transform.localPosition = new Vector3(0, 0, 0);
				soulGuardButton.GetComponent<SEPlayerForButton>().SEName = "39_decide(S)";
				break;

			// Card and ConfirmDraw, which have no case, use the OK entry.
			default:
				InitButton(ButtonInfo.Type.OK, button, textImage);
				break;
		}

		// Only the main button field is set, even when Start shows the cancel or soul guard button
		// instead.
		button.interactable = active;
	}

	/// <summary>
	/// With reSizeButton the button takes its sprite's pixel size, and the text image always does;
	/// a 200x80 text sprite gives sizeDelta (200, 80).
	/// </summary>
	private void InitButton(ButtonInfo.Type type, Button button, Image textImage, bool reSizeButton = false)
	{

		Sprite buttonSprite = inspectorDataList[(int)type].buttonSprite;

		//ボタンのスプライトを置き換える
		button.GetComponent<Image>().sprite = buttonSprite;
		if(reSizeButton)
		{
			button.GetComponent<RectTransform>().sizeDelta = new Vector2(buttonSprite.rect.width, buttonSprite.rect.height);
		}
		Sprite textSprite = inspectorDataList[(int)type].textSprite;
		//テキストの画像を置き換える
		textImage.sprite = textSprite;

		//テキストのサイズをあわせる
		textImage.GetComponent<RectTransform>().sizeDelta = new Vector2(textSprite.rect.width, textSprite.rect.height);

		button.GetComponent<SEPlayerForButton>().SEName = inspectorDataList[(int)type].seName;
	}

	// Update is called once per frame
	void Update()
	{

	}
}
