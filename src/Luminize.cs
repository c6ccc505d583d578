/*
 * Plays a cut-in showing both characters' faces and their decks' text lines. It ends when the
 * animator has played the "SerifCutIN_all_out" state through, or when the mouse button is
 * released; a release also stops any playing voice. Either way the callback runs and the object is
 * destroyed. Create wires a FlowNodePlayer to the fight and registers this object under "anim".
 */
using UnityEngine;
using UnityEngine.UI;

public class Luminize : MonoBehaviour {

	public delegate void OnCallback();
	private OnCallback callback;

	public Image myCharacter;
	public Image enemyCharacter;
	public UIText myText;
	public UIText enemyText;

	private BF.Data.Deck myDeck;
	private BF.Data.Deck enemyDeck;
	private Animator animator;

	public static Luminize Create(Fight fight, BF.Data.Deck myDeck, BF.Data.Deck enemyDeck, OnCallback callback) {
		var obj = UIRoot.Instance.Load(UIRoot.Layer.NavigationChild, "Fight/UI/CharacterSerif");
		if (obj == null) {
			Destroy(obj);
			return null;
		}
		var comp = obj.GetComponent<Luminize>();
		if (comp == null) {
			Destroy(obj);
			return null;
		}
		comp.callback = callback;
		comp.myDeck = myDeck;
		comp.enemyDeck = enemyDeck;

		var fpc = obj.GetComponent<FlowNodePlayer>();
		if (fpc == null) {
			fpc = obj.AddComponent<FlowNodePlayer>();
		}
		fpc.fight = fight;
		fpc.Set("anim", obj);

		return comp;
	}

	void Start() {
		this.animator = this.gameObject.GetComponentInChildren<Animator>();

		Sprite mySprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("CharaFace/{0}_serif_cutin.png", this.myDeck.dataName));
		Sprite enemySprite = mySprite;
		// When both decks share a data name, the local sprite is reused instead of loading it
		// twice.
		if (this.myDeck.dataName != this.enemyDeck.dataName) {
			enemySprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("CharaFace/{0}_serif_cutin.png", this.enemyDeck.dataName));
		}
		this.myCharacter.sprite = mySprite;
		this.enemyCharacter.sprite = enemySprite;
		this.myText.text = this.myDeck.luminize;
		this.enemyText.text = this.enemyDeck.luminize;
	}

	void Update() {
		if (this.animator != null) {
			// A normalizedTime of 1 or more means the state has played through once.
			if (this.animator.GetCurrentAnimatorStateInfo(0).IsName("SerifCutIN_all_out")) {
				if (this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) {
					if (this.callback != null) {
						this.callback();
					}
					GameObject.Destroy(this.gameObject);
					// Returning here keeps a click in the same frame from running the callback a
					// second time.
					return;
				}
			}
		}

		if (Input.GetMouseButtonUp(0)) {
			if (VoiceManager.Instance.IsPlaying()) {
				VoiceManager.Instance.Stop(0f);
			}

			if (this.callback != null) {
				this.callback();
			}
			GameObject.Destroy(this.gameObject);
		}
	}
}
