/*
 * Shows one card face for the magic stash, with a glow effect. StartAddAnim builds the visual from
 * the StageCard prefab, and RemoveCard tears it down. IsActive reports whether a card is shown.
 * Start loads the glow prefab, so it must run before StartAddAnim.
 */
using UnityEngine;

public class StageCardMagicStash : MonoBehaviour
{
	public int UniqueID { get; private set; }
	public StageFighterField field;

	private GameObject cardObject;
	private GameObject effect;
	private GameObject effectInstance;

	// 即時にカードを表示します.
	public void StartAddAnim(int uniqueID)
	{
		GameObject cardObject = StageRoot.Instance.Load(gameObject, "StageCard");
		// The StageCard component is removed so the prefab serves only as a visual and does not
		// run its own setup.
		Destroy(cardObject.GetComponent<StageCard>());
		this.cardObject = cardObject;

		GameObject face = null;
		// Hides the child named "Back", and the last other child becomes the face that gets the
		// texture.
		foreach (Transform child in cardObject.transform)
		{
			if (child.name == "Back")
			{
				child.gameObject.SetActive(false);
				continue;
			}
			face = child.gameObject;
		}

		UniqueID = uniqueID;
		Stage.Card card = field.stage.cards[uniqueID];

		BF.Data.AssetData assetData = card.GetData().asset;
		Texture tex = ResourceManager.Instance.LoadABAsset<Texture>(assetData.bundleName + "/card/" + assetData.assetName + ".png");
		if (null != tex)
		{
			face.GetComponent<Renderer>().material.mainTexture = tex;
			face.GetComponent<Renderer>().material.color = Color.white;
		}

		// The glow is a child of the stash, not of the card, so RemoveCard destroys it separately.
		effectInstance = Instantiate(effect);
		effectInstance.transform.SetParent(transform, false);
	}

	public bool IsActive
	{
		get
		{
			return null != cardObject;
		}
	}

	public void RemoveCard()
	{
		if (null != cardObject)
		{
			if (null != effectInstance)
			{
				Destroy(effectInstance.gameObject);
			}
			Destroy(cardObject.gameObject);
			cardObject = null;
		}
		// -1 marks that no card is shown.
		UniqueID = -1;
	}

	void Start()
	{
		effect = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/Eff_card_glow_yel.prefab");
	}

	void Update()
	{
	}
}
