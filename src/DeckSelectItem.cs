/*
 * Shows one deck entry in the deck selection list and reports a click on it. Create loads the item
 * prefab under a parent and stores the deck and the callback; Start then shows either the deck's
 * display name or its banner sprite. OnClick hands the stored deck to the callback. OnClickDetail
 * opens a card list for the deck, and a tap in that list opens a single card detail dialog. Close
 * and OnDestroy force-close whichever of those dialogs are still referenced.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// デッキ選択項目
/// </summary>
public class DeckSelectItem : MonoBehaviour
{
	/// <summary>
	/// コールバック
	/// </summary>
	public delegate void OnCallback(BF.Data.Deck deck);

	/// <summary>
	/// クリックされた時
	/// </summary>
	public void OnClick()
	{
		if (this.callback != null)
		{
			// The deck passed is the one assigned in Create.
			this.callback(this.deck);
		}
	}

	/// <summary>
	/// 作成
	/// </summary>
	/// <param name="parent">親</param>
	/// <param name="deck">デッキ</param>
	/// <param name="callback">コールバック</param>
	/// <returns>作成したコンポーネント</returns>
	public static DeckSelectItem Create(GameObject parent, BF.Data.Deck deck, OnCallback callback)
	{
		GameObject go = UIRoot.Instance.Load(parent, "DeckSelect/DeckSelectItem");
		// A failed prefab load yields null, so callers get no item.
		if (go == null)
		{
			return null;
		}
		DeckSelectItem item = go.GetComponent<DeckSelectItem>();
		// Start dereferences deck, so it has to be set here, before Start runs.
		item.deck = deck;
		item.callback = callback;
		return item;
	}

	/// <summary>
	/// 開始時
	/// </summary>
	void Start()
	{
		// With no data name there is no banner to load, so the text label is turned on and shows
		// the display name instead.
		if (string.IsNullOrEmpty(this.deck.dataName))
		{
			deckName.gameObject.SetActive(true);
			deckName.text = this.deck.displayName;
		}
		else
		{
			// The path is built from the data name. For example, "Foo" becomes
			// "CharaBanner/Foo_Banner.png". It relies on the CharaBanner bundle that the list
			// loads in its Start and unloads in its Close.
			Sprite sprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("CharaBanner/{0}_Banner.png", this.deck.dataName));
			this.bannerImage.sprite = sprite;
		}
	}

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
    }

    /// <summary>
    /// 破棄時
    /// </summary>
    private void OnDestroy()
    {
        // Closes a card list that is still open when this item is destroyed.
        if (this.detail != null)
        {
            this.detail.ForceClose();
            this.detail = null;
        }
    }

	/// <summary>
	/// 閉じる
	/// </summary>
	public void Close()
	{
        // The card detail is closed before the card list it was opened from. Each reference is
        // cleared so a later call skips it.
        if (this.detailCard != null)
        {
            this.detailCard.ForceClose();
            this.detailCard = null;
        }
		if (this.detail != null)
		{
			this.detail.ForceClose();
			this.detail = null;
		}
	}

	/// <summary>
	/// デッキリストでタップを受けた時の処理
	/// </summary>
	/// <param name="card">選ばれた要素</param>
	/// <param name="index">デッキリストなら、デッキリストのインデックス(手札なら-1)</param>
	void OnClickDetailCard(BF.Card card, int index = -1)
	{
		// On a null card only the list reference is cleared, so a later Close or OnDestroy does
		// not force-close it again.
		if (card == null)
		{
			this.detail = null;
			return;
		}

		// 専用のボタン情報
		ConfirmCardsButton.ButtonInfo[] buttons = new ConfirmCardsButton.ButtonInfo[]
		{
			new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close),
		};

		// The dialog's only button is Close. Its callback clears detailCard, so Close won't
		// force-close a dialog that is already gone.
		this.detailCard = ConfirmCards.Open(card, delegate(BF.Card c, ConfirmCardsButton.ButtonInfo info) {
			this.detailCard = null;
		}, buttons, null, -1);
	}

    /// <summary>
    /// カードリストダイアログを開く
    /// </summary>
	public void OnClickDetail()
    {
        // The list opens on the Normal layer, not under this item. Card taps in it come back
        // through OnClickDetailCard.
        this.detail = ConfirmCardList.Create(UIRoot.Layer.Normal, this.deck, this.OnClickDetailCard);
    }

    /// <summary>デッキ名</summary>
    public UIText deckName;
    /// <summary>バナー画像</summary>
    public Image bannerImage;
    /// <summary>当該デッキ</summary>
	private BF.Data.Deck deck;
    /// <summary>コールバック</summary>
	private OnCallback callback;

    /// <summary>カード詳細表示</summary>
    ConfirmCards detailCard;
    /// <summary>カードリスト表示</summary>
    ConfirmCardList detail;
}
