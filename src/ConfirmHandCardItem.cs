/*
 * One entry in the confirm window's hand list. Initialize stores the card's uniqueID, finds the
 * image and wires the click: Tutorial may block it, then the callback runs, then the entry is
 * highlighted. The highlight is a copy of the entry with a glow effect, made once and shown or
 * hidden after that. While it shows, the entry's own image is fully transparent. Update moves the
 * copy with the entry while it is selected, and EndEffect hides it again.
 */
using UnityEngine.UI;
using UnityEngine;

using System;

public class ConfirmHandCardItem : MonoBehaviour
{
	public delegate void OnCallback();

	public Button button = null;
	private GameObject effect = null;
	private GameObject dummyCard = null;
	private bool isSelect = false;
	private Image myImage = null;
	/// <summary>
	/// Compared with the confirm window's card uniqueID to pick the entry that starts highlighted.
	/// </summary>
	private int id = 0; //カード固有ID

	public Image posImage;

	public bool IsSelect
	{
		set { isSelect = value; }
		get { return isSelect; }
	}
	public int ID
	{
		get { return id; }
	}
	public void StartEffect()
	{
		// ディレイ用にダミーカード生成
		if (dummyCard == null)
		{
			// Creates the copy on the first call only; later calls show the existing copy again.
			dummyCard = Instantiate(this.gameObject);
			// With the entry under Content, ViewPort and ScrollRect, the copy goes under
			// ScrollRect, outside the viewport.
			dummyCard.transform.SetParent(this.transform.parent.parent.parent, false);
			RectTransform originalRect = this.GetComponent<RectTransform>();
			RectTransform dummyRect = dummyCard.GetComponent<RectTransform>();
			dummyRect.sizeDelta = originalRect.sizeDelta; 
			//effectを使うとサイズが変わってくるので、少し小さくすることで回避。
			dummyRect.transform.localScale = new Vector3(0.8f, 0.8f, 1);
			// Matches the entry's world position, then raises it by offsetY in local units, 50 by
			// default.
			dummyCard.transform.position = this.transform.position;

			Vector3 pos = dummyCard.transform.localPosition;
			pos = new Vector3(pos.x, pos.y + offsetY, pos.z);
			dummyCard.transform.localPosition =  pos;

			// The loaded asset is replaced by a new instance, placed first so it draws behind the
			// copied card.
			this.effect = ResourceManager.Instance.LoadABAsset<GameObject>(effectPath);
			this.effect = Instantiate(effect);
			this.effect.transform.SetParent(dummyCard.transform, false);
			this.effect.transform.SetAsFirstSibling();
		}
		else
		{
			dummyCard.SetActive(true);
		}

		// エフェクトにかぶらないよう、カード本体のUIを逆に透明化する
		Color c = myImage.color;
		myImage.color = new Color(c.r, c.g, c.b, 0);
	}

	public void EndEffect()
	{
		Color c = myImage.color;
		// Alpha is set to exactly 1, not to whatever it was before StartEffect.
		myImage.color = new Color(c.r, c.g, c.b, 1);

		if (dummyCard != null)
		{
			dummyCard.SetActive(false);
		}

		isSelect = false;
	}

	public void Initialize(BF.Card card , OnCallback callback)
	{
		isSelect = false;
		//BFから取得する
		id = card.uniqueID;

		// The same first Image that OpenCardList gives the card sprite.
		myImage = GetComponentInChildren<Image>();
		button.onClick.AddListener(
			() =>
			{
				if (Tutorial.Instance)
				{
					Tutorial.Button button = new Tutorial.Button();
					button.type = Tutorial.Button.Type.SelectHand;
					button.cardID = card.GetData().id;
					if (!Tutorial.Instance.NoticeButtonClick(button))
					{
						return;
					}
				}
				// The callback runs first, clearing other highlights, and then this entry is
				// highlighted.
				if (callback != null)
				{
					callback();
				}
				
				StartEffect();
				isSelect = true;
			});

		//青い印がカードについているかいないか

		if(card != null && card.state.position != BF.Stage.Position.Hand)
		{
			posImage.gameObject.SetActive(true);
			if (card.state.position == BF.Stage.Position.Right)
			{
				Sprite sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/cardhand_icon/icon_area_right");
				posImage.sprite = sprite;
			}
			else if (card.state.position == BF.Stage.Position.Left)
			{
				Sprite sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/cardhand_icon/icon_area_left");
				posImage.sprite = sprite;
			}
			else if (card.state.position == BF.Stage.Position.Center)
			{
				Sprite sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/cardhand_icon/icon_area_center");
				posImage.sprite = sprite;
			}
			else if (card.state.position == BF.Stage.Position.Drop)
			{
				Sprite sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/cardhand_icon/icon_drop");
				posImage.sprite = sprite;
			}
			else
			{
				posImage.gameObject.SetActive(false);
			}
		}
	}

	float offsetY = 50;
	const string effectPath = "Effect/Prefabs/ui_card_select_glow.prefab";

	public void Update()
	{
		// Runs every frame while selected, so the copy follows the entry while the list scrolls.
		if (dummyCard != null && isSelect == true)
		{
			//スクロールしたときはスクロールについてきてほしいから、deltaを示す
			dummyCard.transform.position = this.transform.position;
			Vector3 pos = dummyCard.transform.localPosition;
			pos = new Vector3(pos.x, pos.y + offsetY, pos.z);
			dummyCard.transform.localPosition = pos;
		}
	}

}
