/*
 * Plays the flag reveal cut-in. Create instantiates the prefab from the asset bundle under the
 * given UIRoot layer, stores the four card logs and attaches a FlowNodePlayer for the fight. Start
 * loads a name image and card art for each flag, and card art for each buddy, reusing the local
 * sprite when the opponent's asset name matches. Update runs the callback and destroys the object
 * once the "Cutin" animator state has played through. The callback can be set through the property
 * or through SetCallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenTheFlag : MonoBehaviour {

	public delegate void FinishCallbackFunc();

	public Image myFlagName;
	public Image enemyFlagName;
	public Image myFlag;
	public Image myBuddy;
	public Image enemyFlag;
	public Image enemyBuddy;
	public FinishCallbackFunc callback { get; set; }
	
	private Animator animator;
	private BF.Log.CardLog myCard;
	private BF.Log.CardLog myBuddyCard;
	private BF.Log.CardLog enemyCard;
	private BF.Log.CardLog enemyBuddyCard;

	public static OpenTheFlag Create(UIRoot.Layer layer,
								Fight fight,
								BF.Log.CardLog myFlag, BF.Log.CardLog myBuddy, BF.Log.CardLog enemyFlag, BF.Log.CardLog enemyBuddy) {
		var obj = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/OpenTheFlag.prefab");
		if (obj == null) {
			return null;
		}
		obj = Instantiate(obj);
		// The instance is parented under the layer root without keeping its world position.
		obj.transform.SetParent(UIRoot.Instance.layerRoot[(int)layer].transform, false);
		var comp = obj.GetComponent<OpenTheFlag>();
		if (comp == null) {
			Destroy(obj);
			return null;
		}
		comp.myCard = myFlag;
		comp.myBuddyCard = myBuddy;
		comp.enemyCard = enemyFlag;
		comp.enemyBuddyCard = enemyBuddy;
		var fpc = obj.GetComponent<FlowNodePlayer>();
		if (fpc == null) {
			fpc = obj.AddComponent<FlowNodePlayer>();
		}
		fpc.fight = fight;
		return comp;
	}

	public void SetCallback(FinishCallbackFunc callback) {
		this.callback = callback;
	}

	void Start() {
		this.animator = this.GetComponent<Animator>();

		// Name images are read from "{bundle}/deck/{asset}_name.png", and card art from
		// "{bundle}/card/{asset}.png".
		var sprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("{0}/deck/{1}_name.png",
				  this.myCard.card.GetData().asset.bundleName,
				  this.myCard.card.GetData().asset.assetName));

		this.myFlagName.sprite = sprite;
		RectTransform rect = this.myFlagName.GetComponent<RectTransform>();
		// The name image is resized to the sprite's own pixel size.
		rect.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);

		// Reuse is decided by asset name alone, so the same asset name in another bundle shows the
		// local sprite.
		if (this.myCard.card.GetData().asset.assetName != this.enemyCard.card.GetData().asset.assetName) {
			var eSprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("{0}/deck/{1}_name.png",
					 this.enemyCard.card.GetData().asset.bundleName,
					 this.enemyCard.card.GetData().asset.assetName));
			this.enemyFlagName.sprite = eSprite;
			RectTransform eRect = this.enemyFlagName.GetComponent<RectTransform>();
			eRect.sizeDelta = new Vector2(eSprite.rect.width, eSprite.rect.height);
		} else {
			this.enemyFlagName.sprite = sprite;
			RectTransform eRect = this.enemyFlagName.GetComponent<RectTransform>();
			eRect.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}

		sprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("{0}/card/{1}.png",
				  this.myCard.card.GetData().asset.bundleName,
				  this.myCard.card.GetData().asset.assetName));
		this.myFlag.sprite = sprite;

		Sprite buddySprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("{0}/card/{1}.png",
	  this.myBuddyCard.card.GetData().asset.bundleName,
	  this.myBuddyCard.card.GetData().asset.assetName));


		this.myBuddy.sprite = buddySprite;

		if (this.myCard.card.GetData().asset.assetName != this.enemyCard.card.GetData().asset.assetName) {
			var eSprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("{0}/card/{1}.png",
					 this.enemyCard.card.GetData().asset.bundleName,
					 this.enemyCard.card.GetData().asset.assetName));
			this.enemyFlag.sprite = eSprite;
		} else {
			this.enemyFlag.sprite = sprite;
		}

		if (this.myBuddyCard.card.GetData().asset.assetName != this.enemyBuddyCard.card.GetData().asset.assetName) {
			var eSprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("{0}/card/{1}.png",
				 this.enemyBuddyCard.card.GetData().asset.bundleName,
				 this.enemyBuddyCard.card.GetData().asset.assetName));
			this.enemyBuddy.sprite = eSprite;

		} else {
			this.enemyBuddy.sprite = buddySprite;
		}

	}

	void Update() {
		if (this.animator != null) {
			if (this.animator.GetCurrentAnimatorStateInfo(0).IsName("Cutin")) {
				if (this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) {
					if (this.callback != null) {
						this.callback();
					}
					GameObject.Destroy(this.gameObject);
				}
			}
		}
	}

}
