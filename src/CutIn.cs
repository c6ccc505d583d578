/*
 * Spawns a cut-in in the normal UI layer and puts one card's artwork on it. Create loads the
 * prefab, stores the board position, card id and fighter on the CutIn component, and hands the
 * finish callback to the CutInAnimation on the same object. Start later uses those stored fields
 * to find the card and set the sprite, so Create must fill them before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutIn : MonoBehaviour {
	public enum CutInType {
		Call,
		BuddyCall
	}

	/// <summary>
	/// Receives the card sprite in Start; if no card matches, its current sprite is kept.
	/// </summary>
	public Image cardImage;

	private BF.Fighter fighter;
	private BF.Stage.Position pos;
	private int uniqueID;
	/// <summary>
	/// Returns null if the UI layer cannot instantiate the prefab. Also returns null if the
	/// instance lacks a CutIn component, and destroys that instance first. The prefab is expected
	/// to carry a CutInAnimation as well.
	/// </summary>
	public static CutIn Create(BF.Stage.Position pos,int uniqueID,BF.Fighter fighter, CutInType type, CutInAnimation.FinishCallbackFunc finishCallback) {
		GameObject cutinObj = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/cutin.prefab");
		GameObject gameObject = UIRoot.Instance.Load (UIRoot.Layer.Normal, cutinObj);
		if (gameObject == null) {
			return null;
		}

		CutIn cutIn = gameObject.GetComponent<CutIn> ();
		if (cutIn == null) {
			GameObject.Destroy (gameObject);
			return null;
		}
		cutIn.pos = pos;
		cutIn.fighter = fighter;
		cutIn.uniqueID = uniqueID;
		CutInAnimation anim = gameObject.GetComponent<CutInAnimation> ();
		anim.callback = finishCallback;
		return cutIn;
	}

	/// <summary>
	/// Scans the cards at pos and stops at the first uniqueID match, so a later duplicate id is
	/// ignored.
	/// </summary>
	private void Start() {
		BF.CardList list = fighter.GetCardList (pos);
		BF.Card card = null;
		foreach (BF.Card c in list.cards) {
			if (this.uniqueID == c.uniqueID) {
				card = c;
				break;
			}
		}
		if (card != null) {
            // The path is built from the card data's bundle and asset names: bundle "b" with asset
            // "a" gives "b/card/a.png".
            Sprite image = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("{0}/card/{1}.png", card.GetData().asset.bundleName, card.GetData().asset.assetName));
            this.cardImage.sprite = image;
		}
	}

	/// <summary>
	/// Overwrites the callback Create set; the last call wins.
	/// </summary>
	public void SetCallback(CutInAnimation.FinishCallbackFunc callback) {
		CutInAnimation anim = this.GetComponent<CutInAnimation> ();
		anim.callback = callback;
	}
}
