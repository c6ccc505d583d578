using UnityEngine;

/// <summary>
/// デッキ選択
/// </summary>
public class DeckSelect : MonoBehaviour
{
	/// <summary>
	/// コールバック
	/// </summary>
	public delegate void OnCallback(BF.Data.Deck deck);

	/// <summary>
	/// 戻るボタンから呼ばれる
	/// </summary>
	public void OnBack()
	{
		if (this.callback != null)
		{
			// Going back reports a null deck to the caller.
			this.callback(null);
		}
		Close();
	}

	/// <summary>
	/// デッキを選択した時に呼ばれる
	/// </summary>
	/// <param name="deck">デッキ</param>
	private void OnSelect(BF.Data.Deck deck)
	{
		if (this.callback != null)
		{
			this.callback(deck);
		}
		Close();
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public void Close()
	{
		DeckSelectItem[] items = this.gameObject.GetComponentsInChildren<DeckSelectItem>();
		foreach (var item in items)
		{
			// Each item closes its card list and card detail first, before their banners are
			// unloaded.
			item.Close();
		}

		// Pairs with the Load in Start.
		AssetBundleManager.Instance.Unload("CharaBanner");
		WindowAnimation.Close(gameObject);
	}

	/// <summary>
	/// 作成
	/// </summary>
	/// <param name="parent">親</param>
	/// <param name="callback">コールバック</param>
	/// <returns>作成したコンポーネント</returns>
	public static DeckSelect Open(GameObject parent, OnCallback callback)
	{
		GameObject go = UIRoot.Instance.Load(parent, "DeckSelect/DeckSelect");
		if (go == null)
		{
			return null;
		}
		DeckSelect ds = go.GetComponent<DeckSelect>();
		ds.callback = callback;
		return ds;
	}

	/// <summary>
	/// 開始時
	/// </summary>
	private void Start()
	{
		// The bundle is loaded before the items are made, because each item loads its banner from
		// it.
		AssetBundleManager.Instance.Load("CharaBanner");
		foreach (BF.Data.Deck deck in BF.Data.Instance.decks)
		{
			// Decks with playerUse of zero or less are not listed.
			if (deck.playerUse <= 0)
			{
				continue;
			}
			DeckSelectItem.Create(content, deck, OnSelect);
		}
		// 説明文
		this.infoText.text = MessageManager.Instance.GetMessage("MSG2002");
	}

    /// <summary>
    /// 更新
    /// </summary>
	private void Update()
	{
	}

    /// <summary>コンテンツ</summary>
    public GameObject content;
    /// <summary>説明文</summary>
    public UIText infoText;
    /// <summary>コールバック</summary>
	private OnCallback callback;
}
