/*
 * Creates the two FighterInfo panels for the local fighter and the opponent, and keeps them in
 * step with the stage. Open must set id and engine before Start runs, because Start reads both
 * fighters from the engine. Each deck id is the bundle name of the first card that has an asset.
 * Once SetStage has been called, gauge and hand counts are pushed every frame. Life changes only
 * through UpdateLife, which raises a flag; Update then runs the callback once both panels report
 * their animations ended, and clears the flag.
 */
using UnityEngine;

public class InGameUI : MonoBehaviour {

	public delegate void OnCallback();
	private OnCallback callback;
	
	[SerializeField]
	private GameObject playerArea;
	[SerializeField]
	private GameObject enemyArea;

	private BF.Fighter.ID id;
	private BF.Engine engine;
	private Stage stage;
	private FighterInfo myInfo;
	private FighterInfo enemyInfo;
	private bool isUpdateLife;
	/// <summary>
	/// When false, ChangeHand ignores updates and the hand counts on screen stay frozen.
	/// </summary>
	private bool updateHand = true;

	public static InGameUI Open(UIRoot.Layer layer, BF.Fighter.ID myID, BF.Engine engine) {
		var obj = UIRoot.Instance.Load(layer, "Fight/UI/InGameUI");
		if (obj == null) {
			return null;
		}
		var comp = obj.GetComponent<InGameUI>();
		comp.id = myID;
		comp.engine = engine;
		return comp;
	}

	public bool IsUpdateHand {
		get {
			return this.updateHand;
		}
		set {
			this.updateHand = value;
		}
	}

	void Start() {
		var myFighter = this.engine.GetFighter(this.id);
		// The opponent is whichever of ALPHA or BRAVO is not the local id.
		var enemyFighter = this.engine.GetFighter(this.id == BF.Fighter.ID.ALPHA ? BF.Fighter.ID.BRAVO : BF.Fighter.ID.ALPHA);
		string myDeckid = null;
		string enemyDeckid = null;
		if (myFighter.flag.cards != null) {
			foreach (var card in myFighter.flag.cards) {
				if (card.GetData().asset != null) {
					myDeckid = card.GetData().asset.bundleName;
					break;
				}
			}
		}
		if (enemyFighter.flag.cards != null) {
			foreach (var card in enemyFighter.flag.cards) {
				if (card.GetData().asset != null) {
					enemyDeckid = card.GetData().asset.bundleName;
					break;
				}
			}
		}

		this.myInfo = FighterInfo.Open(this.playerArea, true);
		this.enemyInfo = FighterInfo.Open(this.enemyArea, false);
		this.myInfo.Initialize(myFighter.life, myFighter.gauge.Count, myFighter.hand.Count, myDeckid);
		this.enemyInfo.Initialize(enemyFighter.life, enemyFighter.gauge.Count, enemyFighter.hand.Count, enemyDeckid);
	}

	public void SetStage(Stage stage) {
		this.stage = stage;
	}

	public void SetCallback(OnCallback callback) {
		this.callback = callback;
	}

	/// <summary>
	/// Needs SetStage first; the lives come from the stage fields, not the engine, and the engine
	/// is used only to find the opponent's id.
	/// </summary>
	public void UpdateLife() {
		this.isUpdateLife = true;
		BF.Fighter myFighter = this.engine.GetFighter(this.id);
		BF.Fighter enemyFighter = this.engine.GetFighter(myFighter.anotherFighterID);
		this.ChangeLife(this.stage.GetFighterField(this.id).life, true);
		this.ChangeLife(this.stage.GetFighterField(enemyFighter.fighterID).life, false);
	}

	void Update() {
		var myFighter = this.engine.GetFighter(this.id);
		var enemyFighter = this.engine.GetFighter(myFighter.anotherFighterID);

		if (this.stage != null) {
			this.ChangeGauge(this.stage.GetFighterField(this.id).gaugeList.cards.Count, true);
			this.ChangeHand(this.stage.GetFighterField(this.id).handList.cards.Count, true);
		}

		if (this.stage != null) {
			this.ChangeGauge(this.stage.GetFighterField(enemyFighter.fighterID).gaugeList.cards.Count, false);
			this.ChangeHand(this.stage.GetFighterField(enemyFighter.fighterID).handList.cards.Count, false);
		}

		// The callback runs once per UpdateLife call, on the first frame both panels are idle.
		if (this.isUpdateLife == true) {
			if (this.myInfo.IsAnimationEnd == true && this.enemyInfo.IsAnimationEnd == true) {
				if (this.callback != null) {
					this.callback();
				}
				this.isUpdateLife = false;
			}
		}
	}


	public void ChangeLife(int life, bool isMe) {
		if (isMe == true) {
			this.myInfo.ChangeLife(life);
		} else {
			this.enemyInfo.ChangeLife(life);
		}
	}

	public void ChangeGauge(int gauge, bool isMe) {
		if (isMe == true) {
			this.myInfo.ChangeGauge(gauge);
		} else {
			this.enemyInfo.ChangeGauge(gauge);
		}
	}

	public void ChangeHand(int hand, bool isMe) {
		if (this.updateHand == false) {
			return;
		}

		if (isMe == true) {
			this.myInfo.ChangeHand(hand);
		} else {
			this.enemyInfo.ChangeHand(hand);
		}
	}

	/// <summary>
	/// Clears the panel references before destroying this object.
	/// </summary>
	public void Delete() {
		if (this.myInfo != null) {
			this.myInfo = null;
		}
		if (this.enemyInfo != null) {
			this.enemyInfo = null;
		}
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Only direct children are toggled; this object itself stays active.
	/// </summary>
	public void SetVisible(bool flag) {
		for (int i = 0; i < this.gameObject.transform.childCount; i++) {
			var child = this.gameObject.transform.GetChild(i);
			if (child != null) {
				child.gameObject.SetActive(flag);
			}
		}
	}

	// エンジンとのズレをチェックする
	public void CheckError() {
		var myFighter = this.engine.GetFighter(this.id);
		var enemyFighter = this.engine.GetFighter(myFighter.anotherFighterID);
		if (this.myInfo != null) {
			this.myInfo.CheckError(myFighter);
		}
		if (this.enemyInfo != null) {
			this.enemyInfo.CheckError(enemyFighter);
		}
	}
}
