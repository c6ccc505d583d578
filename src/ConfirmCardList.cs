/*
 * Shows a grid of cards (a whole deck, or a given list such as a drop zone) and reports card
 * clicks through a callback. Either Create overload loads the prefab and stores the cards and
 * options. Start then loads the deck's asset bundles when there is a deck and creates a
 * ConfirmCardListItem for each card, numbering repeats. It also wires the close button and, for
 * drop zones, sets the title and highlights target cards. ForceClose and OnDestroy release the
 * bundles Start loaded.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ConfirmCardList : MonoBehaviour {

	/// <summary>
	/// index is the card's SameCardIndex, or -1 when none is given; ForceClose calls it with a null
	/// card.
	/// </summary>
	public delegate void OnCallback(BF.Card card,int index = -1);

	private OnCallback callback;
	private BF.Data.Deck deck;
	/// <summary>
	/// Non-null only after Start loaded a deck's bundles; UnloadAB sets it back to null, so a
	/// second unload does nothing.
	/// </summary>
	private List<string> bundles;
	public Image logo;
	public Image color;

	private List<BF.Card> cards;

	private List<BF.Card> targets;

	[SerializeField] private GameObject content;

	[SerializeField] private Button closeButton;
	[SerializeField] private Image    textImage;


	[SerializeField] private Image title;

	private List<ConfirmCardListItem> listItem;
	private bool isEnemy;

	// ドロップゾーンかどうか
	private bool isDrop;

	public enum CloseButtonType
	{
		None,
		Cancel,
		Next,
		Close,
	}
	/// <summary>
	/// The list starts with the flag card and the buddy card, then each container's card repeated
	/// num times. Each repeat is the same BF.Card instance, so num 3 adds one object three times.
	/// </summary>
	public static ConfirmCardList Create(UIRoot.Layer layer,BF.Data.Deck deck, OnCallback callback) {
		List<BF.Card> cards = new List<BF.Card>();


		// デッキのカードを入れる
		// 旗
		cards.Add(new BF.Card(null, 0, deck.flagDataID));

		// バディ
		cards.Add(new BF.Card(null, 0, deck.buddyDataID));

		for(int i = 0; i < deck.cards.Length; i++) {
			BF.Data.CardContainer cardContainer = deck.cards[i];
			int dataIndex = cardContainer.index;
			// A negative index means the container gives only an id, which is looked up instead.
			if(dataIndex < 0)
			{
				dataIndex = BF.Data.Instance.FindCard(cardContainer.id);
			}

			BF.Card card = new BF.Card(null, 0 ,dataIndex);

			for(int j = 0; j < cardContainer.num; j++) {
				cards.Add(card);
			}
		}

		GameObject instance = UIRoot.Instance.Load(layer, "Menu/DeckList");

		if(instance == null) {
			return null;
		}

		ConfirmCardList cardList = instance.GetComponent<ConfirmCardList>();
		if(cardList == null) {
			GameObject.Destroy(instance);
			return null;
		}
		cardList.cards = cards;
		cardList.callback = callback;
		cardList.deck = deck;
		return cardList;
	}
	/// <summary>
	/// The prefab is chosen by isDrop. No deck is stored, so Start loads no bundles for this list.
	/// </summary>
	public static ConfirmCardList Create(UIRoot.Layer layer, List<BF.Card> cards, OnCallback callback, bool isDrop, bool isEnemy = false, List<BF.Card> targets = null) {
		string path = isDrop ? "DropZone" : "ConfirmCardList";
		GameObject instance = UIRoot.Instance.Load(layer, string.Format("Fight/ConfirmCards/{0}", path));
		
		if(instance == null)
		{
			return null;
		}
		
		ConfirmCardList cardList = instance.GetComponent<ConfirmCardList>();
		if(cardList == null) {
			GameObject.Destroy(instance);
			return null;
		}
		cardList.cards = cards;
		cardList.callback = callback;
		cardList.isEnemy = isEnemy;
		cardList.isDrop = isDrop;
		cardList.targets = targets;
		return cardList;
	}

	//ゲームのルールの部分の箇所で
	//チェックするのに使うので変数にしたら
	//ちっこい枠が拡大しなくなるのでこれにした。
	public List<BF.Card> GetCards{
		get{ return cards; }
	}

	private void UnloadAB() {
		if(bundles != null) {
			foreach(string bundleName in bundles) {
				AssetBundleManager.Instance.Unload(bundleName);
			}
			bundles = null;
			ResourceManager.Instance.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// The callback gets a null card first, so every callback must accept null. Items are destroyed
	/// from last to first, then bundles are unloaded and this object is destroyed.
	/// </summary>
	public void ForceClose() {
		callback(null);
		UICanvasGroupStack.DisableAll();
		SEManager.Instance.Play("53_windowclose_s", true);

		if(listItem != null)
		{
			if(listItem.Count > 0)
			{
				for(int i = listItem.Count - 1; i >= 0; --i)
				{
					listItem[i].Delete();
				}
			}
		}

		listItem = null;

		UnloadAB();
		GameObject.Destroy(gameObject);
	}

	public void CloseCancelButton() {
		closeButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// The label image is resized to the new sprite's rect; None leaves the button unchanged.
	/// </summary>
	public void ChangeCloseButton(CloseButtonType type){

		Image image =closeButton.GetComponent<Image>();
		switch(type) {

			case CloseButtonType.Cancel:
				image.sprite =ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_action_cancel_board");
				Sprite cancelT=ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_cancel");
				RectTransform cancelTRect = textImage.GetComponent<RectTransform> ();
				cancelTRect.sizeDelta = new Vector2(cancelT.rect.width,cancelT.rect.height);
				textImage.sprite = cancelT;
				break;

			case CloseButtonType.Next:
				image.sprite =ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_action");
				Sprite nextT =ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_next");
				RectTransform nextTRect = textImage.GetComponent<RectTransform> ();
				nextTRect.sizeDelta = new Vector2(nextT.rect.width,nextT.rect.height);
				textImage.sprite = nextT;
				break;

			case CloseButtonType.Close:
				image.sprite =ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_action_cancel_board");
				Sprite closeT = ResourceManager.Instance.Load<Sprite>("UI/Textures/button/button_text_close");
				RectTransform closeTRect = textImage.GetComponent<RectTransform> ();
				closeTRect.sizeDelta = new Vector2(closeT.rect.width,closeT.rect.height);
				textImage.sprite = closeT;
				break;
		}
	}

	private void OnDestroy(){
		UnloadAB();
	}

	// Use this for initialization
	void Start () {
		if(deck != null) {
			bundles = new List<string>();
			bundles.AddRange(deck.GetBundleNames());
			// Each deck bundle plus "SkillIcon" is loaded here and released again by UnloadAB.
			bundles.Add("SkillIcon");
			foreach(string bundleName in bundles) {
				AssetBundleManager.Instance.Load(bundleName);
			}
			if(!string.IsNullOrEmpty(deck.dataName)) {
				if(logo != null) {
					Sprite sprite = ResourceManager.Instance.LoadABAsset<Sprite>(deck.dataName + "/deck/deck_logo.png");
					logo.sprite = sprite;
					logo.gameObject.SetActive(true);
				}
				if(color != null) {
					DeckList deckList = DeckList.Instance;
					// The tint is applied only when the table has an entry for this deck name.
					if(deckList.colorTable.GetTable().ContainsKey(deck.dataName)) {
						color.color = deckList.colorTable.GetTable()[deck.dataName];
					}
				}
			}
		}

		listItem = new List<ConfirmCardListItem>();

		//スロット番号整理用辞書補完(細かいんで清書しました)
		Dictionary<int,int> numCntDic = new Dictionary<int, int>();

		// デッキのカードをまとめて表示する
		if(cards != null && cards.Count > 0) {

			for(int i = 0; i < cards.Count; i++) {
				ConfirmCardListItem item = ConfirmCardListItem.Create(content,cards[i]);
				item.SetCallback(OnClickCard);
				item.SetType(isDrop);

				//スロット番号整理チェック清書しました。
				if (numCntDic.ContainsKey(cards[i].uniqueID))
				{
					numCntDic[cards[i].uniqueID]++;
					item.SameCardIndex = numCntDic[cards[i].uniqueID];

				}else{
					item.SameCardIndex = 0;
					numCntDic.Add(cards[i].uniqueID,0);

				}
				listItem.Add(item);
			}
		}

		SEManager.Instance.Play("52_windowopen_s", true);

		closeButton.onClick.AddListener(
			() => {
				ForceClose();
			});

		if(isDrop)
		{
			string path = isEnemy ? "drop_zone_title_F2" : "drop_zone_title_F1";
			Sprite sprite = ResourceManager.Instance.Load<Sprite>(string.Format("UI/Textures/DropZone/{0}", path));
			title.sprite = sprite;

			if(targets != null)
			{
				for(int i = 0; i < listItem.Count; i ++)
				{
					// Only items whose card is in targets get the emphasis effect.
					if(targets.Contains(listItem[i].card))
					{
						 listItem[i].StartEmphasis();
					}
				}
			}
		}
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Passes the item's card and index straight to the stored callback, which must be non-null.
	/// </summary>
	private void OnClickCard(BF.Card card ,int index = -1) {
		callback(card,index);
	}
}
