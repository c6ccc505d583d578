/*
 * Shows the player's hand as a scrollable row of card items for a fight screen and reports taps on
 * cards, the cancel button and the decide button to one caller-supplied callback. Open loads the
 * prefab and sets the card list, callback, cancel label type and cancel text right after loading,
 * before Unity calls Start, which reads those fields to build one SelectHandCardsItem per card.
 * ReInitialize reuses the same panel for a later step: it restyles the cancel button and rebuilds
 * the items through ResetCards. Cancel and decide clicks first send a Pre* event and then a
 * YesNoDialog answer. When a Tutorial instance exists, each click is first offered to it and can
 * be blocked. StartAddCardAnim and StartRemoveAnim animate drawn or removed cards with a temporary
 * dummy image, and the shared isAnimation flag makes added cards animate one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectHandCards : MonoBehaviour {
	/// <summary>
	/// Background sprites for the cancel button; ReInitialize picks one according to
	/// cancelButtonType.
	/// </summary>
	private const string buttonBasePathRed = "UI/Textures/button/button_action";
	private const string buttonBasePathBlue = "UI/Textures/button/button_action_cancel_board";
	private const string buttonBasePathGreen = "UI/Textures/button/button_action_confirmation";
	private const string buttonBasePathYellow = "UI/Textures/button/button_action_caution";
	private const string buttonBasePathCansel = "UI/Textures/button/button_action_cancel_150";
	private const string buttonBasePathPhase = "UI/Textures/button/button_action_phase"; 

	/// <summary>
	/// Length in seconds of each dummy-card tween, shared by the add and remove animations.
	/// </summary>
	public float addAnimTime = 0.3f;
	/// <summary>
	/// Pause after the last card of a first draw before the finish callback; other draws pause 0.2
	/// seconds instead.
	/// </summary>
	public float endWaitTime = 1f;
	/// <summary>
	/// When true, OnClickCancel sends PreCancelDialog and may open a confirmation dialog; when
	/// false it sends Cancel at once. ReInitialize sets it back to true.
	/// </summary>
	public bool isRenderYesNoDialog = true;

	public GameObject content;
	public ScrollRect myScrollRect;
	public UIText cancelButtonText;
	public Image cancelButtonImage;
	public RectTransform cancelimageRect;

	/// <summary>
	/// Decides the label sprite on the cancel button and, in ReInitialize, its background, size,
	/// position and click sound.
	/// </summary>
	ButtonType cancelButtonType;

	public GameObject cancelButton;
	public GameObject decideButton;
	public GameObject dummyCard;

	public GameObject selectNumArea;
	public UIText selectNum;

	public GameObject debugDraw;
	public GameObject debugButton;

	public List<Sprite> spriteList;

	/// <summary>
	/// Label shown on the cancel button; SelectSprite maps each of these twelve values to its own
	/// label texture.
	/// </summary>
	public enum ButtonType {
		Cancel,
		Decide,
		End,
		Pass,
		Charge,
		ToAttack,
		ToFinal,
		Turnend,
		Skip,
		ToSelectAttack,
		DontCall,
		DontSoulGuarde
	};

	/// <summary>
	/// Events sent to the callback: Pre* values come before a dialog or on a card tap,
	/// Cancel/CancelCancel and Decide/CancelDecide carry the dialog answer, and Debug* values come
	/// from the debug handlers.
	/// </summary>
	public enum CallbackType {
		Cancel,
		CancelCancel,
		Decide,
		CancelDecide,
		PreCancelDialog,
		PreDecideDialog,
		PreConfirmCardDialog,
		DebugDraw,
		DebugCharge,
		DebugChangeLife_F1Inc,
		DebugChangeLife_F1Dec,
		DebugChangeLife_F2Inc,
		DebugChangeLife_F2Dec,
	};

	/// <summary>
	/// The card argument is set only for PreConfirmCardDialog; every other event passes null.
	/// </summary>
	public delegate void OnCallback(CallbackType type, BF.Card card);
	OnCallback callback;

	public delegate void OnFinishAnim();
	OnFinishAnim finishAnim;

	public ButtonType CurrentButtonType() {
		return cancelButtonType;
	}

	private List<BF.Card> cards;
	private List<SelectHandCardsItem> cardObjList;
	private YesNoDialog dialog;

	/// <summary>
	/// Each AddCardAnim waits while this is set, so cards started in the same frame animate one
	/// after another.
	/// </summary>
	private bool isAnimation = false;	// アニメーション中フラグ
	/// <summary>
	/// SlideHandCard compares against this so the slide trigger fires only when the state really
	/// changes.
	/// </summary>
	private bool isIn = false;			// アイコン表示中フラグ

	/// <summary>
	/// Layout of the prefab's cancel button, saved in Start so ReInitialize can undo the larger
	/// phase layout.
	/// </summary>
	private Vector3 cancelButtonBasePos;
	private Vector3 cancelButtonBaseSize;
	/// <summary>
	/// One-shot flag read by ResetCards: it turns on position icons and scrolls to the start for
	/// one rebuild, then is set back to false.
	/// </summary>
	private bool isRenderPos = false;

	/// <summary>
	/// Text of the cancel confirmation; when null or empty, no dialog opens and only
	/// PreCancelDialog is sent.
	/// </summary>
	public string cancelText {get; set;}
	public string decideText {get; set;}

	public bool HandCardIsIn {
		get {
			return isIn;
		}
	}

	/// <summary>
	/// Returns null when the prefab cannot be loaded. The caller's list is kept as the same
	/// reference, not copied.
	/// </summary>
	public static SelectHandCards Open(
		List<BF.Card> cards,
		OnCallback callback,
		ButtonType cancelButtonType,
		string cancelText)
	{
		var go = UIRoot.Instance.Load(UIRoot.Layer.Normal, "Fight/SelectHandCards/SelectHandCards");
		if (go == null) {
			return null;
		}
		var hand = go.GetComponent<SelectHandCards>();
		hand.callback = callback;
		hand.cards = cards;
		hand.cancelText = cancelText;
		hand.cancelButtonType = cancelButtonType;
		return hand;
	}

	/// <summary>
	/// cardObjList is created here, so ResetCards, the effect methods and the animations need Start
	/// to have run first.
	/// </summary>
	private void Start() {
		cardObjList = new List<SelectHandCardsItem>();

		// SelectSprite also resizes the label rect to the sprite's own size.
		cancelButtonImage.sprite = SelectSprite(cancelButtonType);

		// Only the Cancel type changes the background here; the other types keep the prefab's
		// background until ReInitialize.
		if(cancelButtonType == ButtonType.Cancel) {
			cancelButton.GetComponent<Image>().sprite = ResourceManager.Instance.Load<Sprite>(buttonBasePathBlue);
		}
		if (cards != null) {
			foreach (var card in cards) {
				var go = UIRoot.Instance.Load(content, "Fight/SelectHandCards/SelectHandCardsItem");
				var script = go.GetComponent<SelectHandCardsItem>();
				script.Setup(card, Select, true);
				cardObjList.Add(script);
			}
		}
		else {
			// With no cards, the Window4/Scroll View object is hidden so an empty strip is not
			// drawn.
			var scrollView = this.gameObject.transform.Find("Window4").gameObject;
			scrollView = scrollView.transform.Find("Scroll View").gameObject;
			scrollView.SetActive(false);
		}
		debugButton.gameObject.SetActive(false);

		isAnimation = false;
		isIn = true;

		// 決定確認用のダイアログの文言
		decideText = MessageManager.Instance.GetMessage("MSG3113");

		// Read at the end of Start, before any ReInitialize can move or resize the button.
		cancelButtonBasePos = cancelButton.transform.localPosition;
		cancelButtonBaseSize = cancelButton.GetComponent<RectTransform>().sizeDelta;
	}

	public void SelectNumAreaActive(bool active) {
		selectNumArea.SetActive(active);
	}

	/// <summary>
	/// Changes are dropped while the label is missing or inactive, for example after
	/// SelectNumAreaActive(false). With isMax, a second message is added on a new line through the
	/// "&lt;br&gt;" tag.
	/// </summary>
	public void ChangeSelectNum(int num, bool isMax) {
		if(selectNum != null && selectNum.IsActive()) {
			string text = string.Empty;
			if (isMax) {
				text = MessageManager.Instance.GetMessage("MSG3132", new string[]{num.ToString()});
				text +=	"<br>" + MessageManager.Instance.GetMessage("MSG3137");
			}
			else {
				text = MessageManager.Instance.GetMessage("MSG3132", new string[]{num.ToString()});
			}
			selectNum.text = text;
		}
	}

	/// <summary>
	/// Maps the type to a label texture and sets cancelimageRect to the sprite's pixel size, so a
	/// 200x60 sprite gives a 200x60 rect.
	/// </summary>
	private Sprite SelectSprite(ButtonType type) {
		Sprite sprite = null;
		switch(type) {
			case ButtonType.Cancel:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_cancel");
				break;

			case ButtonType.Charge:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_charge");
				break;

			case ButtonType.Decide:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_decide");
				break;

			case ButtonType.End:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_dontopposittion");
				break;

			case ButtonType.Pass:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_pass");
				break;

			case ButtonType.ToAttack:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_toattack");
				break;

			case ButtonType.ToFinal:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_tofinal");
				break;

			case ButtonType.Skip:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_nocharge");
				break;

			case ButtonType.ToSelectAttack:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_toselect");
				break;

			case ButtonType.Turnend:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_turnend");
				break;

			case ButtonType.DontCall:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_nocall");
				break;

			case ButtonType.DontSoulGuarde:
				sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_soulguard_cancel");
				break;


			default:
				break;

		}

		cancelimageRect.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);

		return sprite;
	}

	private bool enableDebug = false;
	/// <summary>
	/// Does nothing outside debug builds or when the flag is unchanged, so the engine reaches
	/// InGameDebug only when the state flips.
	/// </summary>
	public void EnableDebug(BF.Engine engine, bool flag) {
		if (!Dbg.isDebugBuild) {
			return;
		}
		if (enableDebug == flag) {
			return;
		}
		enableDebug = flag;
		debugDraw.SetActive(enableDebug);
		debugButton.SetActive(enableDebug);
		var inDebug = debugButton.GetComponent<InGameDebug>();
		inDebug.SetData(engine);
	}

	public List<BF.Card> GetCardList {
		get {
			return cards;
		}
	}


	/// <summary>
	/// Reuses the open panel for a new selection. It ends effects on the old items, brings the
	/// panel to the front and shows it, resets the flags, restyles the cancel button and rebuilds
	/// the items. The decide button stays hidden until InvisibleSelectButton(true), and a null
	/// cancelText means cancel opens no dialog.
	/// </summary>
	public void ReInitialize(
		List<BF.Card> cards,
		OnCallback callback,
		ButtonType cancelButtonType,
		string cancelText = null)
	{
		// Must run before ResetCards destroys the old items, because it walks cardObjList.
		FinishAllSelectEffect();

		// Moving to the last sibling draws this panel above the other panels under the same
		// parent.
		transform.SetAsLastSibling();
		InvisibleAll(true);

		isUpdateScrollRect = true;
		isRenderYesNoDialog = true;

		cancelButton.gameObject.SetActive(true);
		decideButton.gameObject.SetActive(false);

		isAnimation = false;
		isIn = true;

		cancelButtonImage.sprite = SelectSprite(cancelButtonType);

		this.cancelText = cancelText;
		this.callback = callback;
		this.cancelButtonType = cancelButtonType;

		// 決定確認用のダイアログの文言
		decideText = MessageManager.Instance.GetMessage("MSG3113");

		// Three layouts: Cancel gets the blue background at the saved size and position. The four
		// phase-advance types get a 600x140 phase background at y 450, keeping x and setting z to
		// 0. All other types get the red background at the saved layout. Each layout has its own
		// click sound.
		if(cancelButtonType == ButtonType.Cancel) {
			cancelButton.GetComponent<Image>().sprite = ResourceManager.Instance.Load<Sprite>(buttonBasePathBlue);
			cancelButton.GetComponent<RectTransform>().sizeDelta = cancelButtonBaseSize;
			cancelButton.transform.localPosition = cancelButtonBasePos;
			cancelButton.GetComponent<SEPlayerForButton>().SEName = "41_cancel";
		} else if(
			cancelButtonType == ButtonType.ToAttack ||
			cancelButtonType == ButtonType.ToFinal  ||
			cancelButtonType == ButtonType.Skip ||
			cancelButtonType == ButtonType.Turnend
		) {
			var toFinalSprite = ResourceManager.Instance.Load<Sprite>(buttonBasePathPhase);
			cancelButton.GetComponent<Image>().sprite = toFinalSprite;
			cancelButton.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 140f);
			var newPos = cancelButton.transform.localPosition;
			cancelButton.transform.localPosition = new Vector3(newPos.x, 450f);
			cancelButton.GetComponent<SEPlayerForButton>().SEName = "40_decide(L)";
		} else {
			cancelButton.GetComponent<Image>().sprite = ResourceManager.Instance.Load<Sprite>(buttonBasePathRed);
			cancelButton.GetComponent<RectTransform>().sizeDelta = cancelButtonBaseSize;
			cancelButton.transform.localPosition = cancelButtonBasePos;
			cancelButton.GetComponent<SEPlayerForButton>().SEName = "39_decide(S)";
		}

		this.cards = cards;
		ResetCards(cards);

		SelectNumAreaActive(false);
	}
	/// <summary>
	/// Destroys every old item object in reverse order, then creates one item per card and sets its
	/// position icon from isRenderPos. A null list hides the scroll view and leaves cardObjList
	/// empty.
	/// </summary>
	public void ResetCards(List<BF.Card> cards) {

		// Saved before the items are replaced so the view can go back to the same scroll position
		// afterward.
		float preScrollRectPos = myScrollRect.horizontalNormalizedPosition;

		// 古いカードオブジェクトを破棄
		if(cardObjList != null && cardObjList.Count > 0) {
			for(var i = cardObjList.Count-1; i >= 0; i--) {
				GameObject.Destroy(cardObjList[i].gameObject);
			}
		}
		cardObjList.Clear();

		var scrollView = this.gameObject.transform.Find("Window4").gameObject;
		scrollView = scrollView.transform.Find("Scroll View").gameObject;
		scrollView.SetActive(true);

		if (cards != null) {
			foreach (var card in cards) {
				var go = UIRoot.Instance.Load(content, "Fight/SelectHandCards/SelectHandCardsItem");
				var script = go.GetComponent<SelectHandCardsItem>();
				script.Setup(card, Select, true);
				cardObjList.Add(script);
				
			}
			for(int i = 0; i < cardObjList.Count; i++) {
				cardObjList[i].RenderPosIcon(isRenderPos);
			}

			// Normally the previous scroll position is restored; when isRenderPos is set, the view
			// jumps to the start (0).
			if(isRenderPos == false) {
				myScrollRect.horizontalNormalizedPosition = preScrollRectPos;
			} else {
				myScrollRect.horizontalNormalizedPosition = 0f;
			}
		}
		else {
			scrollView.SetActive(false);
		}

		isRenderPos = false;
	}

	/// <summary>
	/// Matches by uniqueID and stops at the first match; a card that is not shown does nothing.
	/// </summary>
	public void StartSelectEffect(BF.Card card) {
		foreach (var item in cardObjList) {
			if(item.GetCard().uniqueID == card.uniqueID) {
				item.StartEffect(false);
				break;
			}
		}
	}

	/// <summary>
	/// Same uniqueID lookup as StartSelectEffect, ending the effect on the first matching item
	/// only.
	/// </summary>
	public void FinishSelectEffect(BF.Card card) {
		foreach(var item in cardObjList) {
			if(item.GetCard().uniqueID == card.uniqueID) {
				item.EndEffect();
				break;
			}
		}
	}

	void FinishAllSelectEffect() {
		foreach(var item in cardObjList) {
			item.EndEffect();
		}
	}

	public void ResetCallback(OnCallback callback) {
		this.callback = callback;
	}

	/// <summary>
	/// Does nothing if the scroll rect has no Animator or the state already matches; in that first
	/// case isIn is also left unchanged.
	/// </summary>
	public void SlideHandCard(bool isIn) {
		var anim = myScrollRect.GetComponent<Animator>();
		if(anim == null) {
			return;
		}
		if(this.isIn == isIn) {
			return;
		}
		this.isIn = isIn;

		if(isIn) {
			// Inの状態に
			anim.SetTrigger("IsIn");
		} else {
			// Outの状態に
			anim.SetTrigger("IsOut");
		}
	}

	/// <summary>
	/// Set before ReInitialize or ResetCards to show position icons and reset the scroll for that
	/// one rebuild.
	/// </summary>
	public bool IsRenderPos {
		get {
			return isRenderPos;
		}
		set {
			isRenderPos = value;
		}
	}


	/// <summary>
	/// Last enabled state of the UICanvasGroupStack that the tutorial was told about.
	/// </summary>
	private bool isSelectable = false;

	/// <summary>
	/// While a tutorial exists and the Important layer is not the current interactive one, changes
	/// in the canvas stack's enabled state are reported as StartSelectHand or EndSelectHand.
	/// Changes made while that layer is current are reported once it is no longer current.
	/// </summary>
	private void Update() {
		if (Tutorial.Instance != null && UICanvasGroupStack.GetCurrentInteractiveLayer() != UIRoot.Layer.Important) {
			var tapStack = GetComponent<UICanvasGroupStack>();
			var isEnabled = tapStack.isEnabled;
			if (isEnabled != isSelectable) {
				if (isEnabled) {
					var req = new Tutorial.Button();
					req.type = Tutorial.Button.Type.StartSelectHand;
					Tutorial.Instance.NoticeButtonClick(req);
				}
				else {
					var req = new Tutorial.Button();
					req.type = Tutorial.Button.Type.EndSelectHand;
					Tutorial.Instance.NoticeButtonClick(req);
				}
			}
			isSelectable = isEnabled;
		}
		// Clears isUpdateScrollRect on the third Update after it is set: count goes 1, 2, 3 and
		// then back to 0.
		if(isUpdateScrollRect) {
			count++;
			if(count == 3) {
				count = 0;
				isUpdateScrollRect = false;
			}
		}
	}

	/// <summary>
	/// Closes any open dialog so it does not outlive the panel, and sends EndSelectHand to match an
	/// earlier StartSelectHand.
	/// </summary>
	void OnDestroy() {
		if (dialog != null) {
			Destroy(dialog.gameObject);
			dialog = null;
		}
		if (Tutorial.Instance != null && isSelectable) {
			var req = new Tutorial.Button();
			req.type = Tutorial.Button.Type.EndSelectHand;
			Tutorial.Instance.NoticeButtonClick(req);
		}
	}

	/// <summary>
	/// A yes answer becomes Cancel and a no answer becomes CancelCancel; dialog is cleared first
	/// because the dialog has already closed.
	/// </summary>
	private void OnCancelCallback(bool flag) {
		dialog = null;
		if (callback != null) {
			callback(flag ? CallbackType.Cancel : CallbackType.CancelCancel, null);
		}
	}

	/// <summary>
	/// The tutorial may block the click. Otherwise PreCancelDialog reaches the caller before the
	/// dialog opens, and the answer arrives later through OnCancelCallback.
	/// </summary>
	public void OnClickCancel() {
		if (Tutorial.Instance != null) {
			var req = new Tutorial.Button();
			req.type = Tutorial.Button.Type.SelectHandCancel;
			if (!Tutorial.Instance.NoticeButtonClick(req)) {
				return;
			}
		}
		var type = isRenderYesNoDialog ? CallbackType.PreCancelDialog : CallbackType.Cancel;
		if (callback != null) {
			callback(type, null);
		}
		if (type == CallbackType.PreCancelDialog) {
			if (!string.IsNullOrEmpty(cancelText)) {
				dialog = YesNoDialog.Open(UIRoot.Layer.Normal, cancelText, OnCancelCallback);
			}
		}
	}

	private void OnDecideCallback(bool flag) {
		dialog = null;
		if (callback != null) {
			callback(flag ? CallbackType.Decide : CallbackType.CancelDecide, null);
		}
	}

	/// <summary>
	/// Unlike cancel, this always opens a dialog, using decideText. The reference is kept so
	/// OnDestroy can close it.
	/// </summary>
	public void OnClickDecide() {
		if (Tutorial.Instance != null) {
			var req = new Tutorial.Button();
			req.type = Tutorial.Button.Type.SelectHandDecide;
			if (!Tutorial.Instance.NoticeButtonClick(req)) {
				return;
			}
		}
		if (callback != null) {
			callback(CallbackType.PreDecideDialog, null);
		}
		dialog = YesNoDialog.Open(UIRoot.Layer.Normal, decideText, OnDecideCallback);
	}

	/// <summary>
	/// Passed to every item in Setup. The tutorial receives the card's data id and may block the
	/// tap; no dialog is opened here.
	/// </summary>
	public void Select(BF.Card card) {
		if (Tutorial.Instance != null) {
			var req = new Tutorial.Button();
			req.type = Tutorial.Button.Type.SelectHand;
			req.cardID = card.GetData().id;
			if (!Tutorial.Instance.NoticeButtonClick(req)) {
				return;
			}
		}
		if (callback != null) {
			callback(CallbackType.PreConfirmCardDialog, card);
		}
	}

	/// <summary>
	/// Turns uniqueIDs into indices in cardObjList and skips ids that match no item. A null or
	/// empty list, or no matches, calls the callback at once. Every index gets its own
	/// RemoveCardAnim started in the same frame, and only the last one runs the cleanup. Example:
	/// items with ids 10, 20, 30 and idList [30, 10] give indexList [2, 0]; the cleanup destroys
	/// indices 0 and 2 and leaves [20].
	/// </summary>
	public void StartRemoveAnim(List<int> idList, OnFinishAnim callback) {
		if (idList == null || idList.Count <= 0) {
			if (callback != null) {
				callback();
			}
			return;
		}
		List<int> indexList = new List<int>();
		foreach(var id in idList) {
			for(var i = 0; i < cardObjList.Count; i++) {
				if (cardObjList[i].GetCard().uniqueID == id) {
					indexList.Add(i);

				}
			}
		}

		if (indexList == null || indexList.Count <= 0) {
			if (callback != null) {
				callback();
			}
			return;
		}
		for(var i = 0; i < indexList.Count; i++) {
			var isLast = i == indexList.Count - 1;
			var index = indexList[i];
			StartCoroutine(RemoveCardAnim(index, isLast, () => {
				for (var j = indexList.Count - 1; j >= 0; j--) {
					var deleteIndex = indexList[j];
					Destroy(cardObjList[deleteIndex].gameObject);
					// Slots are set to null instead of removed so the remaining indices stay valid
					// until RemoveAll compacts the list.
					cardObjList[deleteIndex] = null;
				}
				cardObjList.RemoveAll(item => item == null);
				if(callback != null) {
					callback();
				}
			}));
		}
	}

	/// <summary>
	/// Expects the drawn cards to already be the last drawNum entries of cardObjList. It calls
	/// Invisible(false) on them, then starts one AddCardAnim for each. Scroll start: a whole-hand
	/// draw goes to 0, a single draw goes to 1, and otherwise 1 minus (drawNum-1) card widths,
	/// clamped at 0. Example: 10 cards and drawNum 3 give a width of 0.1 and a start at 0.8.
	/// </summary>
	public void StartAddCardAnim(int drawNum, OnFinishAnim callback, bool isFirstDraw) {
		if(cardObjList == null) {
			return;
		}

		if(drawNum <= 0 && callback != null) {
			callback();
			return;
		}

		float normalizeW = 1f / cardObjList.Count;
		if(drawNum == cardObjList.Count) {
			// 山札に近いほう
			myScrollRect.horizontalNormalizedPosition = 0f;

		} else if (drawNum > 1) {
			// マリガン描画
			myScrollRect.horizontalNormalizedPosition = 1f;
			myScrollRect.horizontalNormalizedPosition -= normalizeW * (drawNum - 1);
			if(myScrollRect.horizontalNormalizedPosition <= 0f) {
				myScrollRect.horizontalNormalizedPosition = 0f;
			}

		} else {
			// 1枚ドロー
			myScrollRect.horizontalNormalizedPosition = 1f;
		}

		for (var i = 0; i < drawNum; i++)
		{
			var script = cardObjList[cardObjList.Count - (i + 1)].GetComponent<SelectHandCardsItem>();
			script.Invisible(false);
		}

		var isFirst = true;
		for (var i = 0; i < drawNum; i++)
		{
			var index = cardObjList.Count - (drawNum - i);
			var isLast = drawNum - 1 == i;
			StartCoroutine(AddCardAnim(index, callback, isLast, isFirst, normalizeW, isFirstDraw));
			isFirst = false;
		}

	}

	/// <summary>
	/// The first card keeps the scroll position chosen by StartAddCardAnim. Each later card steps
	/// one card width to the right, clamped at 1, and the last card snaps to 1. A normalizeW of -1
	/// turns off the stepping.
	/// </summary>
	IEnumerator AddCardAnim(int index, OnFinishAnim callback, bool isLast, bool isFirst, float normalizeW = -1f, bool isFirstDraw = false) {
		// 現在、他カードのアニメーション中であれば終了を待つ
		while (isAnimation) {
			yield return null;
		}

		if (!isFirst) {
			if (isLast) {
				myScrollRect.horizontalNormalizedPosition = 1f;
			}
			else {
				if (normalizeW != -1f) {
					var pos = myScrollRect.horizontalNormalizedPosition + normalizeW;
					if (pos >= 1f) {
						pos = 1f;
					}
					myScrollRect.horizontalNormalizedPosition = pos;
				}
			}
		}

		isAnimation = true;

		var card = cardObjList[index];

		//仮ボ作方式
		var dummyObj = Instantiate(dummyCard);
		dummyObj.transform.SetParent(myScrollRect.transform, false);	//Scroll Viewの子にいれないと描画が変な感じに
		
		var baseSize = card.GetComponent<RectTransform>().sizeDelta;

		dummyObj.GetComponent<RectTransform>().sizeDelta = baseSize;
		var cardsprite = card.transform.Find("Button").gameObject.GetComponent<Image>().sprite;
		var button =card.transform.Find("Button").gameObject;
		dummyObj.GetComponent<Image>().sprite = button.GetComponent<Image>().sprite;
		dummyObj.SetActive(true);

//		//position確認用
		var currentPos = card.transform.position;
		
		dummyObj.transform.position = currentPos;
		var dummyPos =	dummyObj.transform.localPosition;
		dummyObj.transform.localPosition = new Vector3(dummyPos.x, dummyPos.y+ baseSize.y * 0.3f);
		{
			OneshotPtcl.Create("Effect/Prefabs/Eff_card_blur.prefab", dummyObj);
		}

		var startPos = dummyObj.transform.position;
		var endPos  = currentPos;

		var image = dummyObj.GetComponent<Image>();
		image.color = new Color(1f, 1f, 1f, 0.3f);
		float startAlpha = 0.3f;
		float endAlpha = 1f;

		// rate is elapsed time divided by addAnimTime, so 0.15 s of 0.3 s gives rate 0.5 and alpha
		// 0.65. Once the time passes, the dummy snaps to its end state.
		float startTime = Time.timeSinceLevelLoad;
		float time = addAnimTime;
		while (true)
		{
			float diff = Time.timeSinceLevelLoad - startTime;
			if (diff > time)
			{
				dummyObj.transform.position = endPos;
				image.color = new Color(1f, 1f, 1f, endAlpha);
				break;
			}
			var rate = diff / time;
			dummyObj.transform.position = Vector3.Lerp(startPos, endPos, rate);
			var newAlpha = Mathf.Lerp(startAlpha, endAlpha, rate);
			image.color = new Color(1f, 1f, 1f, newAlpha);

			yield return null;
		}

		Destroy(dummyObj.gameObject);

		// The real item is shown only after the dummy is gone, so the two never appear at the same
		// time.
		card.GetComponent<SelectHandCardsItem>().Invisible(true);

		// The callback runs after the pause but before isAnimation is cleared. Any card still
		// waiting starts only after this pause.
		if (isLast) {
			if (isFirstDraw) {
				yield return new WaitForSeconds(endWaitTime);
			} else {
				yield return new WaitForSeconds(0.2f);
			}
			if (callback != null) {
				callback();
			}
		} else {
			yield return new WaitForSeconds(0.2f);
		}

		isAnimation = false;
	}

	/// <summary>
	/// The reverse of AddCardAnim: the dummy starts on the card at full opacity, rises 30% of the
	/// card height and fades to 0. It does not wait on isAnimation, so removals run together. The
	/// item object is destroyed by StartRemoveAnim's cleanup, not here.
	/// </summary>
	IEnumerator RemoveCardAnim(int index, bool isLast, OnFinishAnim callback) {

		var card = cardObjList[index];

		//仮ボ
		var dummyObj = Instantiate(dummyCard);
		dummyObj.transform.SetParent(myScrollRect.transform, false);
		var baseSize = card.GetComponent<RectTransform>().sizeDelta;

		dummyObj.GetComponent<RectTransform>().sizeDelta = baseSize;
		var cardsprite = card.transform.Find("Button").gameObject.GetComponent<Image>().sprite;
		var button =card.transform.Find("Button").gameObject;
		dummyObj.GetComponent<Image>().sprite = button.GetComponent<Image>().sprite;
		dummyObj.SetActive(true);


		//position確認用
		var currentPos = card.transform.position;

		dummyObj.transform.position = currentPos;
		var dummyPos =	dummyObj.transform.localPosition;
		dummyObj.transform.localPosition = new Vector3(dummyPos.x, dummyPos.y+ baseSize.y * 0.3f);

		var script = card.GetComponent<SelectHandCardsItem>();
		script.Invisible(false);

		var startPos = currentPos;
		// The end point is read after the upward offset; the dummy is then moved back onto the
		// card to start the tween.
		var endPos = dummyObj.transform.position;

		dummyObj.transform.position = currentPos;

		var image = dummyObj.GetComponent<Image>();
		image.color = new Color(1f, 1f, 1f, 1f);
		float startAlpha = 1f;
		float endAlpha = 0f;

		float startTime = Time.timeSinceLevelLoad;
		float time = addAnimTime;
		while (true)
		{
			float diff = Time.timeSinceLevelLoad - startTime;
			if (diff > time)
			{
				dummyObj.transform.position = endPos;
				image.color = new Color(1f, 1f, 1f, endAlpha);
				break;
			}
			var rate = diff / time;
			dummyObj.transform.position = Vector3.Lerp(startPos, endPos, rate);
			var newAlpha = Mathf.Lerp(startAlpha, endAlpha, rate);
			image.color = new Color(1f, 1f, 1f, newAlpha);

			yield return null;
		}

		Destroy(dummyObj.gameObject);

		yield return new WaitForSeconds(0.2f);

		if (isLast) {
			if (callback != null) {
				callback();
			}
		}
	}

	/// <summary>
	/// Passing true activates content; the same flag goes to every item's InvisibleDummy.
	/// </summary>
	public void Invisible(bool active) {
		content.gameObject.SetActive(active);
		if (cardObjList != null && cardObjList.Count > 0) {
			foreach (var item in cardObjList) {
				item.InvisibleDummy(active);
			}
		}
	}

	/// <summary>
	/// Deactivating the whole panel also stops its Update and any running coroutines.
	/// </summary>
	public void InvisibleAll(bool active) {
		this.gameObject.SetActive(active);
	}

	public void InvisibleSelectButton(bool active) {
		decideButton.gameObject.SetActive(active);
	}

	/// <summary>
	/// Update reads this same enabled state to send tutorial notices.
	/// </summary>
	public void SetCanvasStackEnable(bool active) {
		var tapStack = GetComponent<UICanvasGroupStack>();
		tapStack.SetEnable(active);
	}

	public bool GetCanvasStackEnable() {
		var tapStack = GetComponent<UICanvasGroupStack>();
		return tapStack.isEnabled;
	}

	/// <summary>
	/// Destroying the panel triggers OnDestroy, which closes the dialog and sends the tutorial end
	/// notice.
	/// </summary>
	public void Close() {
		GameObject.Destroy(gameObject);
	}

	/// <summary>
	/// The debug handlers only forward their event type to the callback, with a null card.
	/// </summary>
	public void OnDebugDraw() {
		if (callback != null) {
			callback(CallbackType.DebugDraw, null);
		}
	}

	public void OnDebugCharge() {
		if (callback != null) {
			callback(CallbackType.DebugCharge, null);
		}
	}

	public void OnClickIncreaseMyLife() {
		if (callback != null) {
			callback(CallbackType.DebugChangeLife_F1Inc, null);
		}
	}

	public void OnClickDecreaseMyLife() {
		if (callback != null) {
			callback(CallbackType.DebugChangeLife_F1Dec, null);
		}
	}

	public void OnClickIncreaseEnemyLife() {
		if (callback != null) {
			callback(CallbackType.DebugChangeLife_F2Inc, null);
		}
	}

	public void OnClickDecreaseEnemyLife() {
		if (callback != null) {
			callback(CallbackType.DebugChangeLife_F2Dec, null);
		}
	}
	/// <summary>
	/// Set by ReInitialize and cleared by Update after three frames using count.
	/// </summary>
	public bool isUpdateScrollRect = false;

	/// <summary>
	/// ReInitialize turns the cancel button back on.
	/// </summary>
	public void DisableCancel() {
		cancelButton.SetActive(false);
	}

	/// <summary>
	/// ReInitialize shows cancel again, but decide stays hidden until InvisibleSelectButton(true).
	/// </summary>
	public void DisableButtons() {
		cancelButton.SetActive(false);
		decideButton.SetActive(false);
	}
	
	/// <summary>
	/// Counts the Update frames while isUpdateScrollRect is set.
	/// </summary>
	int count = 0;
}
