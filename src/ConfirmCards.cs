/*
 * Shows one card with action buttons and reports the chosen button to a caller. Open loads the
 * window and stores the card, callback and button list, and Unity's later Start builds the card
 * view and the buttons from them, so SetUser must come before that Start for the card view to get
 * the fighter. OpenCardList can add a scrolling hand list. Picking a card there asks an
 * OnClickHandCard delegate for new buttons, swaps the shown card and rebuilds the buttons.
 * OnDecide passes the pressed button to the callback, then tears down the list and buttons and
 * closes. Update and OnDestroy report open and close events to an active Tutorial.
 */
using UnityEngine;
using BF;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// CardInfo表示に使用したカード（確認用カード含む）はゲームオブジェクト→CardInfoBaseの子供にCardInfoの形で持っているので，
/// ConfirmCards（明示的にカードをボタンコールバックで引数にとるもの）と似たような引数を渡したい際はスクリプトで結び付けてやるしかない
/// </summary>
public class ConfirmCards : MonoBehaviour
{

	/// <summary>
	/// Gets the card that is current when the button is pressed, which a pick in the hand list may
	/// have changed since Open, together with the pressed button's info.
	/// </summary>
	public delegate void OnCallback(BF.Card card, ConfirmCardsButton.ButtonInfo info);

	// ボタンを押した時のコールバック
	private OnCallback callback;

	/// <summary>
	/// Asked for the buttons of a card picked in the hand list; a null delegate or a null result
	/// gives that card no buttons.
	/// </summary>
	public delegate ConfirmCardsButton.ButtonInfo[] OnClickHandCard(BF.Card card);

	/// <summary>
	/// Cancel and Close buttons go under canselButtonParent, ConfirmSoul under confrimSoulParent,
	/// and every other type under buttonsContent.
	/// </summary>
	public GameObject cardsContent;
	public GameObject buttonsContent;
	public GameObject canselButtonParent;
	public GameObject confrimSoulParent;

	/// <summary>
	/// A list copy of the array given to Open or returned for a picked card; null makes no buttons.
	/// </summary>
	private List<ConfirmCardsButton.ButtonInfo> buttonInfos;
	private Card card = null;

	/// <summary>
	/// Made in Start; the hand list's pick handler swaps its card through ChangeConfirmCard.
	/// </summary>
	private ConfirmCardsItem item = null;

	/// <summary>
	/// Clones of the list template; null until OpenCardList runs, and set back to null by OnDecide
	/// or ForceClose.
	/// </summary>
	private List<GameObject> handCards;

	private List<ConfirmCardsButton> buttonList = null;
	// The soul button's blank spacers, removed with the buttons when another hand card is picked.
	private List<GameObject> spacers = new List<GameObject>();


	private SelectHandCards parentUI = null;
	private ScrollRect myScrollRect = null;

	/// <summary>
	/// Recorded in Start and written back each time a hand card is picked.
	/// </summary>
	private float cancelDefaultX;

	// カラーアイコン用パラメータ
	private int changeColorSkillIndex;
	private Fighter me;

	private enum TutorialEvent
	{
		NOP,
		Opened,
		Closed
	}
	/// <summary>
	/// True from the moment an Opened notice is sent to Tutorial until the matching Closed notice.
	/// </summary>
	private bool tutorialEventOpen = false;
	private bool needTutorialEvent = false;
	/// <summary>
	/// The id sent with the last Opened notice, reused by the Closed notice so it matches even
	/// after the shown card has changed.
	/// </summary>
	private int tutorialEventCardID = 0;

	/// <summary>
	/// Returns null if the prefab fails to load; no buttons or card view exist until Start runs.
	/// </summary>
	public static ConfirmCards Open(
		BF.Card card,
		OnCallback callback, // ボタンを押した時のコールバック関数
		ConfirmCardsButton.ButtonInfo[] buttons,
		string infoText = null,
		int changeColorSkillIndex = -1)
	{
		GameObject obj = UIRoot.Instance.Load(UIRoot.Layer.Normal, "Fight/ConfirmCards/ConfirmCards");
		if (obj == null)
		{
			return null;
		}

		ConfirmCards window = obj.GetComponent<ConfirmCards>();

		window.callback = callback;
		window.card = card;
		window.buttonInfos = (buttons==null) ? null : new List<ConfirmCardsButton.ButtonInfo>(buttons);
		window.changeColorSkillIndex = changeColorSkillIndex;

		return window;
	}

	/// <summary>
	/// カード手札リストを開く
	/// </summary>
	public void OpenCardList(
		List<Card> cards,
		OnClickHandCard callback, // ボタンを押した時のコールバック関数
		SelectHandCards parentui)
	{
		// Returns without doing anything if the list prefab fails to load.
		GameObject cardListRes = UIRoot.Instance.Load(UIRoot.Layer.Normal, "Fight/ConfirmCards/ConfirmHandCardList");
		if (cardListRes == null)
		{
			return;
		}


		cardListRes.transform.SetParent(this.gameObject.transform, false);

		handCards = new List<GameObject>();

		parentUI = parentui;
		if (parentUI != null)
		{
			// Paired with Invisible(true) in OnDecide.
			parentUI.Invisible(false);
		}

		// The prefab must hold ScrollRect/ViewPort/Content, which is where the clones are placed.
		GameObject scrollView = cardListRes.transform.Find("ScrollRect").gameObject;
		GameObject scrollContent = scrollView.transform.Find("ViewPort").gameObject;
		scrollContent = scrollContent.transform.Find("Content").gameObject;

		GameObject handCardItem = cardListRes.transform.Find("Item").gameObject;
		GameObject handCardObject;

		// Each pass clones the template "Item", so no clone's state is carried into the next one.
		foreach (Card card in cards)
		{
			handCardObject = Instantiate(handCardItem);
			handCardObject.SetActive(true);
			handCardObject.transform.SetParent(scrollContent.transform, false);

			ConfirmHandCardItem script = handCardObject.GetComponent<ConfirmHandCardItem>();
			// Each foreach pass has its own card variable, so each handler acts on the card of its
			// own clone.
			script.Initialize(
				card,
				delegate () {
					// Removes the highlight from whichever card was picked before; the clicked
					// card is highlighted after this handler returns.
					foreach (GameObject handCard in handCards)
					{
						ConfirmHandCardItem handItem = handCard.GetComponent<ConfirmHandCardItem>();
						if( handItem.IsSelect == true)
						{
							handItem.EndEffect();
						}
					}

					this.card = card;
					var buttons = (callback == null) ? null : callback(card);
					buttonInfos = (buttons == null) ? null : new List<ConfirmCardsButton.ButtonInfo>(buttons);
					// Rebuilds the shown card view for the new card.
					item.ChangeConfirmCard(card);

					// Makes Update send Closed for the old card's id and then Opened for the new
					// card.
					needTutorialEvent = true;

					// ボタン削除

					if (buttonList != null && buttonList.Count > 0)
					{
						// Destroys from the end and clears the list, so the rebuild below starts
						// with no buttons.
						for (int i = buttonList.Count - 1; i >= 0; --i)
						{
							Destroy(buttonList[i].gameObject);
							buttonList[i] = null;
						}

						buttonList.Clear();
					}
					else if (buttonList == null)
					{
						buttonList = new List<ConfirmCardsButton>();
					}
					foreach (GameObject spacer in spacers)
					{
						Destroy(spacer);
					}
					spacers.Clear();

					// キャンセルボタン位置はデフォルトに戻す
					Vector3 canselPos = canselButtonParent.transform.localPosition;
					// Only X is restored; Y and Z are kept.
					canselButtonParent.transform.localPosition = new Vector3(cancelDefaultX, canselPos.y, canselPos.z);


					// ボタン生成
					foreach (var info in buttonInfos ?? new List<ConfirmCardsButton.ButtonInfo>())
					{
						// Places buttons by the same rules as Start.
						if (info.type == ConfirmCardsButton.ButtonInfo.Type.Cancel || info.type == ConfirmCardsButton.ButtonInfo.Type.Close)
						{
							buttonList.Add(ConfirmCardsButton.Create(canselButtonParent, card, info, true, OnDecide));
						}
						else if (info.type == ConfirmCardsButton.ButtonInfo.Type.ConfirmSoul)
						{
							ConfirmCardsButton button = ConfirmCardsButton.Create(confrimSoulParent, card, info, true, OnDecide);
							buttonList.Add(button);
							// Decides how many blank spacers go into buttonsContent: a count of 0
							// gives two, 1 gives one, and 2 or more gives none.
							int count = buttonsContent.transform.GetComponentsInChildren<ConfirmCardsButton>().Length;
							if ( count < 2)
							{
								for (int i = 0; i < 2; ++i)
								{
									ConfirmCardsButton spacer = ConfirmCardsButton.Create(buttonsContent, card, info, false, null);
									spacers.Add(spacer.gameObject);
									// Without its script and with its children hidden, the spacer
									// only takes a layout slot.
									Destroy(spacer.GetComponent<ConfirmCardsButton>());
									foreach(Transform child in spacer.transform)
									{
										child.gameObject.SetActive(false);
									}
									if (count == 1)
									{
										break;
									}

								}
							}

						}
						else
						{
							buttonList.Add(ConfirmCardsButton.Create(buttonsContent, card, info, true, OnDecide));
						}

					}
				});

			// Without asset data the clone keeps the template's image.
			if (card.GetData().asset != null)
			{
				Image image = handCardObject.GetComponentInChildren<Image>();
				Sprite sprite = ResourceManager.Instance.LoadABAsset<Sprite>(
					string.Format("{0}/card/{1}.png", card.GetData().asset.bundleName, card.GetData().asset.assetName));
				image.sprite = sprite;
			}


			handCards.Add(handCardObject);
		}


		// Copies the parent list's scroll position so this list opens scrolled to the same place.
		myScrollRect = scrollView.GetComponent<ScrollRect>();
		if (parentUI != null)
		{
			myScrollRect.horizontalNormalizedPosition = parentui.myScrollRect.horizontalNormalizedPosition;
		}

		foreach (GameObject handCard in handCards)
		{

			ConfirmHandCardItem item = handCard.GetComponent<ConfirmHandCardItem>();
			// Highlights the clone whose uniqueID matches the card given to Open.
			if (this.card.uniqueID == item.ID)
			{
				item.StartEffect();
				item.IsSelect = true;
			}
		}
	}

	/// <summary>
	/// ボタンが押されたら
	/// </summary>
	private void OnDecide(ConfirmCardsButton.ButtonInfo info)
	{
		// The callback runs before teardown, so it still sees the open window and the current
		// card.
		if (callback != null)
		{
			callback(card, info);
		}

		if (handCards != null && handCards.Count > 0)
		{
			foreach (GameObject handCard in handCards)
			{
				ConfirmHandCardItem item = handCard.GetComponent<ConfirmHandCardItem>();
				if (item.IsSelect == true)
				{
					item.EndEffect();
				}
			}

			// Setting handCards to null makes a later ForceClose skip this cleanup.
			for (int i = handCards.Count - 1; i >= 0; --i)
			{
				Destroy(handCards[i]);
			}

			handCards = null;
		}

		if (buttonList != null && buttonList.Count > 0)
		{
			for (int i = buttonList.Count - 1; i >= 0; --i)
			{
				Destroy(buttonList[i].gameObject);
				buttonList[i] = null;
			}

			buttonList.Clear();
		}

		if (parentUI != null)
		{
			// Writes this list's scroll position back before the parent is shown again.
			parentUI.myScrollRect.horizontalNormalizedPosition = myScrollRect.horizontalNormalizedPosition;
			parentUI.Invisible(true);
		}

		WindowAnimation.Close(gameObject, null, true);
	}
	/// <summary>
	/// Closes without calling the callback, without destroying the buttons and without restoring
	/// parentUI.
	/// </summary>
	public void ForceClose()
	{
		if (handCards != null)
		{
			foreach (GameObject handCard in handCards)
			{
				ConfirmHandCardItem item = handCard.GetComponent<ConfirmHandCardItem>();
				if (item.IsSelect == true)
				{
					item.EndEffect();
				}
			}
		}

		if (handCards != null && handCards.Count > 0)
		{
			for (int i = handCards.Count - 1; i >= 0; --i)
			{
				Destroy(handCards[i]);
			}

			handCards = null;
		}

		WindowAnimation.Close(gameObject, null, true);
	}

	public void SkipAnimation()
	{
		Animator animator = gameObject.GetComponent<Animator>();
		if(animator != null)
		{
			// Plays the window Animator at 100 times speed.
			animator.speed = 100;
		}
	}

	public void SetUser(Fighter me)
	{
		this.me = me;
	}

	private void Start()
	{
		// The pick handler also creates this list if it runs first.
		if (buttonList == null)
		{
			buttonList = new List<ConfirmCardsButton>();
		}

		// Uses card, changeColorSkillIndex and me as they are set when Start runs.
		item = ConfirmCardsItem.Create(cardsContent, card, changeColorSkillIndex);
		if( item != null)
		{
			item.SetUser(me);
		}
		//このcancelのボタンのpositionのXを記憶
		cancelDefaultX = canselButtonParent.transform.localPosition.x;

		// Cancel and Close go to the cancel slot, ConfirmSoul to its own slot, all others to
		// buttonsContent in the given order. A null button list makes no buttons.
		foreach (var info in buttonInfos ?? new List<ConfirmCardsButton.ButtonInfo>())
		{
			// キャンセルか閉じるボタン
			if (info.type == ConfirmCardsButton.ButtonInfo.Type.Cancel || info.type == ConfirmCardsButton.ButtonInfo.Type.Close)
			{
				buttonList.Add(ConfirmCardsButton.Create(canselButtonParent, card, info, true, OnDecide));
			}
			else if (info.type == ConfirmCardsButton.ButtonInfo.Type.ConfirmSoul)
			{
				//真っ直ぐに当てた時の決定のみ、左にして中央に空白のボタンを生成して調整する。
				ConfirmCardsButton button = ConfirmCardsButton.Create(confrimSoulParent, card, info, true, OnDecide);
				buttonList.Add(button);
				// Same spacer rule as the pick handler: 0 counted buttons gives two spacers, 1
				// gives one.
				int count = buttonsContent.transform.GetComponentsInChildren<ConfirmCardsButton>().Length;
				if (count < 2)
				{
					for (int i = 0; i < 2; ++i)
					{
						ConfirmCardsButton spacer = ConfirmCardsButton.Create(buttonsContent, card, info, false, null);
						spacers.Add(spacer.gameObject);
						Destroy(spacer.GetComponent<ConfirmCardsButton>());
						foreach (Transform child in spacer.transform)
						{
							child.gameObject.SetActive(false);
						}
						if (count == 1)
						{
							break;
						}
					}
				}

			}
			else
			{
				buttonList.Add(ConfirmCardsButton.Create(buttonsContent, card, info, true, OnDecide));
			}
		}

	}

	/// <summary>
	/// While Tutorial exists and no Opened notice has been sent, needTutorialEvent is forced true
	/// each frame, so Opened goes out on the first frame WindowAnimation.IsOpened reports true.
	/// </summary>
	private void Update()
	{
		if(Tutorial.Instance != null)
		{
			if( !tutorialEventOpen)
			{
				needTutorialEvent = true;
			}
			if (needTutorialEvent)
			{
				needTutorialEvent = false;

				// Closes the previous notice first, so Tutorial always sees Closed before the next
				// Opened.
				if (tutorialEventOpen)
				{
					Tutorial.Button button = new Tutorial.Button();
					button.type = Tutorial.Button.Type.CloseConfirmCards;
					button.cardID = tutorialEventCardID;
					Tutorial.Instance.NoticeButtonClick(button);
					tutorialEventOpen = false;
				}

				if ( WindowAnimation.IsOpened(gameObject) )
				{
					Tutorial.Button button = new Tutorial.Button();
					button.type = Tutorial.Button.Type.OpenConfirmCards;
					// Tutorial gets the card data id, not the uniqueID the hand list compares.
					button.cardID = card.GetData().id;
					Tutorial.Instance.NoticeButtonClick(button);
					//trueになったタイミングで保存しておいた値が使用される
					tutorialEventCardID = button.cardID;
					tutorialEventOpen = true;
				}
			}
		}
	}

	/// <summary>
	/// Sends Closed if the window is destroyed while an Opened notice is still outstanding.
	/// </summary>
	void OnDestroy()
	{
		if (Tutorial.Instance != null)
		{
			if( tutorialEventOpen)
			{
				Tutorial.Button button = new Tutorial.Button();
				button.type = Tutorial.Button.Type.CloseConfirmCards;
				//このscriptがある時しか到達しないので、保存してある場合のみ到達する
				button.cardID = tutorialEventCardID;
				Tutorial.Instance.NoticeButtonClick(button);
				tutorialEventOpen = false;
			}
		}
	}

}
