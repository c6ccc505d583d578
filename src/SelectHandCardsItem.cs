/*
 * One selectable card in a hand list. Setup stores the card, callback and selectability and loads
 * the card's sprite from a bundle, and OnClick hands the card back through the callback.
 * StartEffect turns the item transparent and shows a scaled copy with a glow, parented three
 * levels up. LateUpdate keeps that copy over the item while it is selected. EndEffect restores the
 * item and hides the copy, which is kept for later selects, and RenderPosIcon shows the card's
 * stage slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectHandCardsItem : MonoBehaviour
{
	private const string effectPath = "Effect/Prefabs/ui_card_select_glow.prefab";

	private OnCallback callback;

	public Button button;

	public Image posImage;

	private BF.Card card;

	private bool selectable;

	private GameObject effect;

	private GameObject dummyCard;

	private Image myImage;

	private bool isSelect;
	/// <summary>
	/// This is the distance, in local units, that the copy is raised when the card is not selected
	/// from the hand.
	/// </summary>
	private float offsetY = 50f;
	// The copy's raise, fixed by the first StartEffect.
	private float dummyOffsetY;

	public bool IsSelect
	{
		get{ return isSelect; }
		set{ isSelect = value; }
	}

	/// <summary>
	/// ボタン押下
	/// </summary>
	public void OnClick()
	{
		if (callback != null)
		{
			callback(card);  
		}
	}

	/// <summary>
	/// 演出
	/// </summary>
	public void StartEffect(bool isHand = false)
	{
		// Only the first call builds the copy and glow, and later calls only reactivate them, so a
		// different isHand on a later call changes nothing.
		if (dummyCard == null)
		{
			//複製生成
			dummyCard = Instantiate(gameObject);
			// With worldPositionStays false the copy first takes local values, and is then moved
			// onto the item's world position, outside the list's inner containers.
			dummyCard.transform.SetParent(transform.parent.parent.parent, false);
			var originalRect = GetComponent<RectTransform>();
			var dummyRect = dummyCard.GetComponent<RectTransform>();
			dummyRect.sizeDelta = originalRect.sizeDelta;
			dummyRect.localScale = new Vector3(0.8f, 0.8f, 1f);
			dummyCard.transform.position = transform.position;
			var dummyCardPos = dummyCard.transform.localPosition;
			if (!isHand)
			{
				dummyOffsetY = offsetY;
				// For example, a copy at local y 100 moves to y 150 when not from the hand. From
				// the hand it stays at 100, and dummyOffsetY stays 0.
				dummyCardPos = new Vector3(dummyCardPos.x, dummyCardPos.y + offsetY, dummyCardPos.z);
			}
			dummyCard.transform.localPosition = dummyCardPos;

			//エフェクト
			effect = ResourceManager.Instance.LoadABAsset<GameObject>(effectPath);
			effect = Instantiate(effect);
			effect.transform.SetParent(dummyCard.transform , false);
			// The glow is made the first sibling so it is drawn behind the copy's card images.
			effect.transform.SetAsFirstSibling();

			//不要なRaycastをオフ
			var images = dummyCard.GetComponentsInChildren<Image>();
			foreach (var image in images)
			{
				image.raycastTarget = false;
			}
		}
		else
		{
			dummyCard.SetActive(true);
		}

		//自身の透明化
		var myColor = myImage.color;
		// Only alpha changes, so EndEffect can restore the same color at alpha 1.
		myImage.color = new Color(myColor.r,myColor.g,myColor.b,0f);

		//選択中
		isSelect = true;
	}

	/// <summary>
	/// 演出終了
	/// </summary>
	public void EndEffect()
	{
		// Without a selection there is nothing to restore.
		if (!isSelect)
			return;

		//自身の復活
		var myColor = myImage.color;
		myImage.color = new Color(myColor.r, myColor.g, myColor.b, 1f);

		if (dummyCard != null)
			dummyCard.SetActive(false);
		isSelect = false;
	}

	public BF.Card GetCard()
	{
		return card;
	}

	/// <summary>
	/// セットアップ
	/// </summary>
	/// <param name="card"></param>
	/// <param name="callback"></param>
	/// <param name="selectable"></param>
	public void Setup(BF.Card card, OnCallback callback, bool selectable)
	{
		this.card = card;
		this.callback = callback;
		this.selectable = selectable;

		if (card.GetData().asset != null)
		{
			BF.Data.AssetData assetData = card.GetData().asset;
			// The path is bundleName/card/assetName.png. If it fails to load, the button keeps its
			// current image.
			Sprite sprite = ResourceManager.Instance.LoadABAsset<Sprite>(assetData.bundleName + "/card/" + assetData.assetName + ".png");
			if (sprite != null)
			{
				Image image = button.GetComponent<Image>() ;
				image.sprite = sprite;
			}
		}
	}

	void Start()
	{
		button.interactable = selectable;
		// myImage is the first Image on this object or its children. StartEffect and EndEffect use
		// it, so they rely on Start having run.
		myImage = GetComponentInChildren<Image>();			
	}

	/// <summary>
	/// アイコン表示
	/// </summary>
	/// <param name="flg"></param>
	public void RenderPosIcon(bool flg)
	{
		if (flg == false)
		{
			posImage.gameObject.SetActive(false);
			return;
		}

		// For a null card or a card in the hand, the icon is left as it was. Only a false flg
		// hides it in that case.
		if (card != null && card.state.position != BF.Stage.Position.Hand)
		{
			posImage.gameObject.SetActive(true);
			if (card.state.position == BF.Stage.Position.Right)
			{
				var sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/cardhand_icon/icon_area_right");
				posImage.sprite = sprite;
			}
			else if (card.state.position == BF.Stage.Position.Left)
			{
				var sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/cardhand_icon/icon_area_left");
				posImage.sprite = sprite;
			}
			else if (card.state.position == BF.Stage.Position.Center)
			{
				var sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/cardhand_icon/icon_area_center");
				posImage.sprite = sprite;
			}
			else if (card.state.position == BF.Stage.Position.Drop)
			{
				var sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/cardhand_icon/icon_drop");
				posImage.sprite = sprite;
			}
			else
			{
				posImage.gameObject.SetActive(false);
			}
		}
	}

	public void Invisible(bool active) 
	{
		button.gameObject.SetActive(active);
	}
	public void InvisibleDummy(bool active) 
	{
		if (dummyCard != null)
		{
			// An unselected item's copy stays hidden, whatever active says.
			if (!isSelect)
			{
				active = false;
			}
			dummyCard.SetActive(active);
		}
	}

	void LateUpdate()
	{
		// The copy follows the original each frame, keeping its raise, so it tracks scrolling or
		// layout moves.
		if (dummyCard != null && isSelect)
		{
			dummyCard.transform.position = transform.position;
			var cardPos = dummyCard.transform.localPosition;
			cardPos = new Vector3(cardPos.x,cardPos.y + dummyOffsetY,cardPos.z);
			dummyCard.transform.localPosition = cardPos;
		}
	}

	public delegate void OnCallback(BF.Card card);
}
