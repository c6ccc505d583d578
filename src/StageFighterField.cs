/*
 * Drives the on-stage view of one fighter's side of the board: the flag, buddy, magic, center,
 * left and right zones, plus hand, gauge, deck, drop, magic stash and the hex selectors for
 * positions. Create instantiates the prefab and sets stage, fighter and side; Start then builds
 * the deck and drop views and collects the selectors, so selector and isAnimEnd calls depend on
 * Start having run. Most Start*Anim methods move card ids by telling every zone to drop them and
 * then telling the destination to add them, so callers never need the source position. Life and
 * monster size are kept here as plain counters, while card data is read from the stage and
 * fighter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StageFighterField : MonoBehaviour {
	/// <summary>
	/// Serves both the Flag and Item positions in GetStageCardManager and GetCards.
	/// </summary>
	public StageCardManager flagCards = null;

	public StageCardManager buddyCards = null;

	public StageCardManager magicCards = null;

	public StageCardManager centerCards = null;

	public StageCardManager leftCards = null;

	public StageCardManager rightCards = null;

	/// <summary>
	/// Start sets its front and hide flags to true on the player's side and false on the enemy's.
	/// </summary>
	public StageCardList handList = null;

	public GameObject deckZone = null;

	public GameObject dropZone = null;

	public StageCardList gaugeList = null;

	public StageCardMagicStash magicStash = null;

	/// <summary>
	/// Filled in Start from all child selectors, inactive ones included, and null before that.
	/// OnApplicationQuit swaps in an empty array, so selector calls made during shutdown loop over
	/// nothing.
	/// </summary>
	private StagePositionSelecter[] positionSelecters = null;

	private BF.Fighter fighter = null;

	private bool isEnemy = false;

	/// <summary>
	/// Single callback slot: each PlayPenetrateEffect call overwrites it, and it is read when a
	/// penetrate coroutine finishes.
	/// </summary>
	private FinishPenetrate finishPenetrate = null;

	public Stage stage {
		get;
		private set;
	}

	public List<int> GetHandCards() {
		return this.handList.cards;
	}

	/// <summary>
	/// Built in Start from deckZone and passed this field's enemy flag.
	/// </summary>
	public StageDeckCards deckCards {
		get;
		private set;
	}

	/// <summary>
	/// Built in Start from dropZone with the fixed flags true and false.
	/// </summary>
	public StageDeckCards dropCards {
		get;
		private set;
	}

	public int startLife {
		get;
		private set;
	}

	/// <summary>
	/// Set by SetStartLife and changed by damage and heal with no clamping, so it can drop below
	/// zero or rise above startLife.
	/// </summary>
	public int life {
		get;
		private set;
	}

	/// <summary>
	/// Copied from the flag card's monsterSizeLimit when the flag animation starts; it is 0 until
	/// then.
	/// </summary>
	public int monsterSize {
		get;
		private set;
	}

	private void OnApplicationQuit() {
		this.positionSelecters = new StagePositionSelecter[0];
	}

	//巡回対象の設定
	public void SetPositionSelectable(BF.Stage.Position position, bool flag) {
		foreach (StagePositionSelecter positionSelecter in this.positionSelecters) {
			if (positionSelecter.position == position) {
				positionSelecter.SetSelectable(flag);
			}
		}
	}

	public void SetPositionSelectableAll(bool flag) {
		foreach (StagePositionSelecter positionSelecter in this.positionSelecters) {
			positionSelecter.SetSelectable(flag);
		}
	}

	/// <summary>
	/// Returns the state of the first matching selector, or false when no selector has that
	/// position.
	/// </summary>
	public bool IsPositionSelectable(BF.Stage.Position position) {
		foreach (StagePositionSelecter positionSelecter in this.positionSelecters) {
			if (positionSelecter.position == position) {
				return positionSelecter.selectable;
			}
		}
		return false;
	}

	public void SetPositionSelected(BF.Stage.Position position, bool flag) {
		foreach (StagePositionSelecter positionSelecter in this.positionSelecters) {
			if (positionSelecter.position == position) {
				positionSelecter.SetSelected(flag);
			}
		}
	}

	public void SetPositionSelectedAll(bool flag) {
		foreach (StagePositionSelecter positionSelecter in this.positionSelecters) {
			positionSelecter.SetSelected(flag);
		}
	}

	public bool IsPositionSelected(BF.Stage.Position position) {
		foreach (StagePositionSelecter positionSelecter in this.positionSelecters) {
			if (positionSelecter.position == position) {
				return positionSelecter.selected;
			}
		}
		return false;
	}

	public bool IsEnemy {
		get{ 
			return this.isEnemy;
		}
	}
		
	/// <summary>
	/// True only when the deck, drop, center, left, right and gauge views have all finished; it
	/// returns false at the first one still animating.
	/// </summary>
	public bool isAnimEnd {
		get {
			if (!this.deckCards.isAnimEnd) {
				return false;
			}

			if (!this.dropCards.isAnimEnd) {
				return false;
			}

			if (!this.centerCards.isAnimEnd) {
				return false;
			}

			if (!this.leftCards.isAnimEnd) {
				return false;
			}

			if (!this.rightCards.isAnimEnd) {
				return false;
			}

			if (!this.gaugeList.isAnimEnd) {
				return false;
			}

			return true;
		}
	}

	public void HideHandCard(int uniqueID) {
		this.handList.Hide(uniqueID);
	}

	/// <summary>
	/// Resets current life as well: SetStartLife(10) gives startLife 10 and life 10.
	/// </summary>
	public void SetStartLife(int life) {
		this.startLife = life;
		this.life = this.startLife;
	}

	/// <summary>
	/// No floor is applied: life 3 after damage 5 becomes -2.
	/// </summary>
	public void StartDamageFighter(int damage) {
		this.life -= damage;
	}

	public void StartHealFighter(int point) {
		this.life += point;
	}

	/// <summary>
	/// The card is read from stage.cards by id, so the id must exist there; its size limit is
	/// stored before the flag add animation is queued.
	/// </summary>
	public void StartCreateFlagAnim(int uniqueID) {
		this.monsterSize = this.stage.cards[uniqueID].GetData().monsterSizeLimit;
		this.flagCards.StartAddAnim(uniqueID, StageCard.AppearType.Normal);
	}

	public void StartCreateBuddyAnim(int uniqueID) {
		this.buddyCards.StartAddAnim(uniqueID, StageCard.AppearType.Normal);
	}

	public void StartCreateDeckAnim(List<int> uniqueIDs) {
		foreach (int uniqueID in uniqueIDs) {
			this.deckCards.StartAddAnim(uniqueID);
		}
	}

	/// <summary>
	/// Maps a board position to its zone manager, with Flag and Item sharing flagCards. Any other
	/// position, such as Hand, Gauge, Drop or Deck, logs a warning and returns null.
	/// StartSetCardAnim, SetPostEfect and SetFieldPostEffect treat that null as "do nothing".
	/// </summary>
	public StageCardManager GetStageCardManager(BF.Stage.Position position) {
		switch (position) {
		case BF.Stage.Position.Flag:
		case BF.Stage.Position.Item:
			return this.flagCards;
		case BF.Stage.Position.Buddy:
			return this.buddyCards;
		case BF.Stage.Position.Magic:
			return this.magicCards;
		case BF.Stage.Position.Center:
			return this.centerCards;
		case BF.Stage.Position.Left:
			return this.leftCards;
		case BF.Stage.Position.Right:
			return this.rightCards;
		}
		Dbg.Warning("????:" + position);
		return null;
	}

	public StageCardMagicStash GetMagicStash() {
		return this.magicStash;
	}

	/// <summary>
	/// Unlike GetStageCardManager, this also covers the hand, gauge, drop and deck lists; unlisted
	/// positions give null.
	/// </summary>
	public List<int> GetCards(BF.Stage.Position position) {
		switch (position) {
		default:
			return null;
		case BF.Stage.Position.Flag:
		case BF.Stage.Position.Item:
			return this.flagCards.cards;
		case BF.Stage.Position.Buddy:
			return this.buddyCards.cards;
		case BF.Stage.Position.Magic:
			return this.magicCards.cards;
		case BF.Stage.Position.Center:
			return this.centerCards.cards;
		case BF.Stage.Position.Left:
			return this.leftCards.cards;
		case BF.Stage.Position.Right:
			return this.rightCards.cards;
		case BF.Stage.Position.Hand:
			return this.handList.cards;
		case BF.Stage.Position.Gauge:
			return this.gaugeList.cards;
		case BF.Stage.Position.Drop:
			return this.dropCards.cards;
		case BF.Stage.Position.Deck:
			return this.deckCards.cards;
		}
	}

	/// <summary>
	/// Checks the lists in the order of BF.Stage.positions and returns the first position that
	/// holds the id, or Free if none does. Every position in that sequence must have a list in
	/// GetCards.
	/// </summary>
	public BF.Stage.Position FindCardPosition(int uniqueID) {
		foreach (BF.Stage.Position position in BF.Stage.positions) {
			List<int> list = this.GetCards(position);

			int i = list.FindIndex((c) => { return c == uniqueID; });
			if (i >= 0) {
				return position;
			}
		}

		return BF.Stage.Position.Free;
	}

	/// <summary>
	/// Removes the id from all six zones, the hand and the gauge, and plays the deck's draw
	/// animation, then adds it to the destination. The drop pile and magic stash are not touched.
	/// If the destination has no zone manager, the method stops after the removals.
	/// </summary>
	public void StartSetCardAnim(BF.Stage.Position position, int uniqueID, StageCard.AppearType appearType, BF.Skill effect = null, bool isMyTurn = true) {
		this.flagCards.StartRemoveAnim(uniqueID);
		this.buddyCards.StartRemoveAnim(uniqueID);
		this.magicCards.StartRemoveAnim(uniqueID);
		this.centerCards.StartRemoveAnim(uniqueID);
		this.leftCards.StartRemoveAnim(uniqueID);
		this.rightCards.StartRemoveAnim(uniqueID);
		this.handList.StartRemoveAnim(uniqueID);
		this.gaugeList.StartRemoveAnim(uniqueID);
		this.deckCards.StartDrawAnim(uniqueID);

		StageCardManager cardManager = this.GetStageCardManager (position);
		if (cardManager == null) {
			return;
		}
		cardManager.StartAddAnim (uniqueID, appearType,effect,isMyTurn);
	}

	/// <summary>
	/// Performs the same removals as StartSetCardAnim for a list of ids but adds them nowhere, so
	/// the cards simply leave these views.
	/// </summary>
	public void StartSoulInAnim(List<int> uniqueIDs) {
		this.flagCards.StartRemoveAnim(uniqueIDs);
		this.buddyCards.StartRemoveAnim(uniqueIDs);
		this.magicCards.StartRemoveAnim(uniqueIDs);
		this.centerCards.StartRemoveAnim(uniqueIDs);
		this.leftCards.StartRemoveAnim(uniqueIDs);
		this.rightCards.StartRemoveAnim(uniqueIDs);
		this.handList.StartRemoveAnim(uniqueIDs);
		this.gaugeList.StartRemoveAnim(uniqueIDs);
		this.deckCards.StartDrawAnim(uniqueIDs);
	}

	/// <summary>
	/// Clears the magic stash whatever the ids are, then adds every id to the drop pile.
	/// </summary>
	public void StartDropCardsAnim(List<int> uniqueIDs) {
		this.flagCards.StartRemoveAnim(uniqueIDs);
		this.buddyCards.StartRemoveAnim(uniqueIDs);
		this.magicCards.StartRemoveAnim(uniqueIDs);
		this.centerCards.StartRemoveAnim(uniqueIDs);
		this.leftCards.StartRemoveAnim(uniqueIDs);
		this.rightCards.StartRemoveAnim(uniqueIDs);
		this.handList.StartRemoveAnim(uniqueIDs);
		this.gaugeList.StartRemoveAnim(uniqueIDs);
		this.deckCards.StartDrawAnim(uniqueIDs);

		this.ClearMagicStash();

		this.dropCards.StartAddAnim(uniqueIDs);
	}

	/// <summary>
	/// Takes the ids out of the drop pile too, but not out of the hand, and then adds them to the
	/// hand.
	/// </summary>
	public void StartBackToHandAnim(List<int> uniqueIDs) {
		this.flagCards.StartRemoveAnim(uniqueIDs);
		this.buddyCards.StartRemoveAnim(uniqueIDs);
		this.magicCards.StartRemoveAnim(uniqueIDs);
		this.centerCards.StartRemoveAnim(uniqueIDs);
		this.leftCards.StartRemoveAnim(uniqueIDs);
		this.rightCards.StartRemoveAnim(uniqueIDs);
		this.dropCards.StartDrawAnim(uniqueIDs);
		this.gaugeList.StartRemoveAnim(uniqueIDs);
		this.deckCards.StartDrawAnim(uniqueIDs);

		this.handList.StartAddAnim(uniqueIDs);
	}

	/// <summary>
	/// Takes the ids from the hand instead of the buddy zone, then adds each one to the buddy zone
	/// singly with Normal appearance.
	/// </summary>
	public void StartMoveToBuddyAnim(List<int> uniqueIDs) {
		this.flagCards.StartRemoveAnim(uniqueIDs);
		this.handList.StartRemoveAnim(uniqueIDs);
		this.magicCards.StartRemoveAnim(uniqueIDs);
		this.centerCards.StartRemoveAnim(uniqueIDs);
		this.leftCards.StartRemoveAnim(uniqueIDs);
		this.rightCards.StartRemoveAnim(uniqueIDs);
		this.dropCards.StartDrawAnim(uniqueIDs);
		this.gaugeList.StartRemoveAnim(uniqueIDs);
		this.deckCards.StartDrawAnim(uniqueIDs);

		foreach (int uniqueID in uniqueIDs) {
			this.buddyCards.StartAddAnim(uniqueID, StageCard.AppearType.Normal);
		}
	}

	/// <summary>
	/// Center, left and right each get the move effect with the same callback. That callback
	/// re-adds every id to the zone its stage state now names and then re-applies the stand state.
	/// </summary>
	public void StartMonsterMoveAnim(List<int> uniqueIDs, bool renderAtk) {
		this.centerCards.PlayMoveEffect (uniqueIDs, new StageCardManager.OnCallback (()=> {	
            this.AddCard(uniqueIDs, renderAtk);
			this.AttachStand(uniqueIDs);
		}));
		this.leftCards.PlayMoveEffect (uniqueIDs, new StageCardManager.OnCallback (()=> {	
			this.AddCard(uniqueIDs, renderAtk);
			this.AttachStand(uniqueIDs);
		}));
		this.rightCards.PlayMoveEffect (uniqueIDs, new StageCardManager.OnCallback (()=> {	
			this.AddCard(uniqueIDs, renderAtk);
			this.AttachStand(uniqueIDs);
		}));
	}

    /// <summary>
    /// Looks each id up in stage.cards and adds it, with NOP appearance, to the manager for its
    /// current state.position, which must be a zone position. renderAtk goes into the fourth
    /// argument, the slot StartSetCardAnim fills with isMyTurn.
    /// </summary>
    private void AddCard(List<int> uniqueIDs, bool renderAtk = true) {
        foreach (int uniqueID in uniqueIDs) {
            BF.Card card = this.stage.cards[uniqueID];

            StageCardManager cardManager = this.GetStageCardManager(card.state.position);
            cardManager.StartAddAnim(uniqueID, StageCard.AppearType.NOP, null, renderAtk);
        }
    }

    /// <summary>
    /// Turns every flag and buddy card face up; no id list is involved.
    /// </summary>
    public void StartOpenTheFlagAnim() {
		this.flagCards.StartFrontAnim(true);
		this.buddyCards.StartFrontAnim(true);
	}

	/// <summary>
	/// Sends the same ids and flag to all six zone managers, so the caller does not need to know
	/// where the cards are.
	/// </summary>
	public void StartFrontAnim(List<int> uniqueIDs, bool flag) {
		this.flagCards.StartFrontAnim(flag, uniqueIDs);
		this.buddyCards.StartFrontAnim(flag, uniqueIDs);
		this.magicCards.StartFrontAnim(flag, uniqueIDs);
		this.centerCards.StartFrontAnim(flag, uniqueIDs);
		this.leftCards.StartFrontAnim(flag, uniqueIDs);
		this.rightCards.StartFrontAnim(flag, uniqueIDs);
	}

	/// <summary>
	/// The now flag is passed unchanged to each of the six zones.
	/// </summary>
	public void StartStandAnim(List<int> uniqueIDs, bool flag, bool now = false) {
		this.flagCards.StartStandAnim(flag, uniqueIDs, now);
		this.buddyCards.StartStandAnim(flag, uniqueIDs, now);
		this.magicCards.StartStandAnim(flag, uniqueIDs, now);
		this.centerCards.StartStandAnim(flag, uniqueIDs, now);
		this.leftCards.StartStandAnim(flag, uniqueIDs, now);
		this.rightCards.StartStandAnim(flag, uniqueIDs, now);
	}

	public void AttachStand(List<int> uniqueIDs) {
		this.flagCards.AttachStand(uniqueIDs);
		this.buddyCards.AttachStand(uniqueIDs);
		this.magicCards.AttachStand(uniqueIDs);
	    this.centerCards.AttachStand(uniqueIDs);
	    this.leftCards.AttachStand(uniqueIDs);
		this.rightCards.AttachStand(uniqueIDs);
	}

	/// <summary>
	/// Only center, left, right, Item (through flagCards) and Drop react, and Drop ignores the id;
	/// any other position does nothing.
	/// </summary>
	public void StartSelectAnim(int uniqueID, BF.Stage.Position pos, bool flag) {
		if (pos == BF.Stage.Position.Center) {
			this.centerCards.StartSelectAnim(flag, uniqueID);
		}
		else if (pos == BF.Stage.Position.Left) {
			this.leftCards.StartSelectAnim(flag, uniqueID);
		}
		else if (pos == BF.Stage.Position.Right) {
			this.rightCards.StartSelectAnim(flag, uniqueID);
		}
		else if (pos == BF.Stage.Position.Item) {
			this.flagCards.StartSelectAnim(flag, uniqueID);
		}
		else if (pos == BF.Stage.Position.Drop) {
			this.dropCards.StartSelectAnim(flag);
		}
	}

	/// <summary>
	/// Ends selection on the same five views that StartSelectAnim can start it on.
	/// </summary>
	public void FinishSelectAnim() {
		this.centerCards.FinishSelectAnim();
		this.leftCards.FinishSelectAnim();
		this.rightCards.FinishSelectAnim();
		this.flagCards.FinishSelectAnim();
		this.dropCards.FinishSelectAnim();
	}

	/// <summary>
	/// Positions without a zone manager make this a no-op.
	/// </summary>
	public void SetPostEfect(int uniqueID, BF.Stage.Position pos, bool flag) {
		StageCardManager cardManager = this.GetStageCardManager(pos);
		if (cardManager == null) {
			return;
		}
		cardManager.SetPostEffect(flag, uniqueID);
	}

	/// <summary>
	/// Covers each position in BF.Stage.fieldPositions and skips those with no manager.
	/// </summary>
	public void SetFieldPostEffect(bool flag) {
		foreach (BF.Stage.Position pos in BF.Stage.fieldPositions) {
			StageCardManager cardManager = this.GetStageCardManager(pos);
			if (cardManager == null) {
				continue;
			}
			cardManager.SetPostEffect(flag);
		}
	}

	public delegate void FinishPenetrate();
	/// <summary>
	/// Loads the pierce effect and parents it under this field at local zero. It moves the first
	/// ParticleSystem found in its children to local z -1, which the prefab must contain. A
	/// coroutine then waits for that particle system to stop.
	/// </summary>
	public void PlayPenetrateEffect(FinishPenetrate callback = null) {
		GameObject effect = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/Eff_ability_pierce.prefab");
		GameObject effectParent =  GameObject.Instantiate(effect);
		effectParent.transform.SetParent(this.transform,false);
		ParticleSystem particle = effectParent.GetComponentInChildren<ParticleSystem>();
		particle.transform.localPosition = new Vector3(0,0,-1);
		finishPenetrate = callback;
		StartCoroutine(CheckPenetrateEffect(effectParent,particle));
	}
	/// <summary>
	/// Checks once per frame; the stored callback runs before the effect object is destroyed.
	/// </summary>
	private IEnumerator CheckPenetrateEffect(GameObject obj,ParticleSystem particle) {
		while (true) {
			if (!particle.isPlaying) {
				break;
			}
			yield return null;
		}
		if (finishPenetrate != null) {
			finishPenetrate();
		}
		GameObject.Destroy (obj);
	}

	/// <summary>
	/// Plays only on the center, left, right and flag zones.
	/// </summary>
	public void PlayPowerUpEffect(int uniqueID) {
		this.centerCards.PlayOneshotEffect(StageCard.OneshotEffect.PowerUP, uniqueID);
		this.leftCards.PlayOneshotEffect(StageCard.OneshotEffect.PowerUP, uniqueID);
		this.rightCards.PlayOneshotEffect(StageCard.OneshotEffect.PowerUP, uniqueID);
		this.flagCards.PlayOneshotEffect(StageCard.OneshotEffect.PowerUP, uniqueID);
	}

	public void ChangeRenderStatus(bool flag) {
		this.centerCards.ChangeRenderStatus(flag);
		this.leftCards.ChangeRenderStatus(flag);
		this.rightCards.ChangeRenderStatus(flag);
		this.flagCards.ChangeRenderStatus(flag);
	}

	public void FinishSelectAttackEffect() {
		this.centerCards.FinishSelectAttackEffect();
		this.leftCards.FinishSelectAttackEffect();
		this.rightCards.FinishSelectAttackEffect();
		this.flagCards.FinishSelectAttackEffect();
	}

	public void StartShuffleDeckAnim() {
	}

	/// <summary>
	/// Draws one id from the deck view into the hand.
	/// </summary>
	public void StartDrawFromDeckAnim(int uniqueID) {
		this.deckCards.StartDrawAnim(uniqueID);
		this.handList.StartAddAnim(uniqueID);
	}

	public void StartChargeFromDeckAnim(List<int> uniqueIDs) {
		this.deckCards.StartDrawAnim(uniqueIDs);
		this.gaugeList.StartAddAnim(uniqueIDs);
	}

	/// <summary>
	/// Moves cards from the hand only; the deck is not touched here.
	/// </summary>
	public void StartChargeFromHandAnim(List<int> uniqueIDs) {
		this.handList.StartRemoveAnim(uniqueIDs);
		this.gaugeList.StartAddAnim(uniqueIDs);
	}

	public void SetMagicStash(int uniqueID) {
		this.magicStash.StartAddAnim(uniqueID);
	}

	public void ClearMagicStash() {
		this.magicStash.RemoveCard();
	}

	/// <summary>
	/// Returns null if the prefab fails to load. The stage, fighter and side set here are read in
	/// Start, which Unity runs after this returns.
	/// </summary>
	public static StageFighterField Create(Stage stage, GameObject parent, BF.Fighter fighter, bool isEnemy) {
		GameObject gameObject = StageRoot.Instance.Load(parent, "StageFighterField");
		if (gameObject == null) {
			return null;
		}

		StageFighterField field = gameObject.GetComponent<StageFighterField>();
		field.stage = stage;
		field.fighter = fighter;
		field.isEnemy = isEnemy;

		return field;
	}

	/// <summary>
	/// Deck view creation reads isEnemy, and every collected selector is stamped with this
	/// fighter's id.
	/// </summary>
	private void Start() {
		this.handList.front = !this.isEnemy;
		this.handList.hide = !this.isEnemy;

		this.deckCards = StageDeckCards.Create(this.deckZone, this, false, isEnemy);
		this.dropCards = StageDeckCards.Create(this.dropZone, this, true, false);

		this.positionSelecters = this.gameObject.GetComponentsInChildren<StagePositionSelecter>(true);
		
		foreach (StagePositionSelecter positionSelecter in this.positionSelecters) {
			positionSelecter.fighterID = this.fighter.fighterID;
		}
	}

    /// <summary>
    /// For each card the fighter has on center, left, right or item, it counts the soul cards whose
    /// soulMasterUniqueID equals that card's id and checks for any DShare skill. It then pushes
    /// stats, soul count and share flag to the zone named by the card's stage position. Example: a
    /// center card with two soul cards pointing at it and one DShare skill updates centerCards with
    /// soulCount 2 and isShare true.
    /// </summary>
    public void CheckCardStatus() {
        List<BF.Stage.Position> positions = new List<BF.Stage.Position>();
        positions.Add(BF.Stage.Position.Center);
        positions.Add(BF.Stage.Position.Left);
        positions.Add(BF.Stage.Position.Right);
		positions.Add(BF.Stage.Position.Item);
		List<BF.Card> fieldCards = this.fighter.GetCards(positions);

        if (fieldCards != null && fieldCards.Count > 0) {
            for (int i = 0; i < fieldCards.Count; i++) {
                Stage.Card stageCard = this.stage.cards[fieldCards[i].uniqueID];
                BF.Stage.Position pos = stageCard.state.position;
                int soulCount = 0;
                foreach (BF.Card card in stageCard.fighter.soul.cards) {
                    if (card.state.soulMasterUniqueID == stageCard.uniqueID) {
                        soulCount++;
                    }
                }
                bool isShare = false;
                foreach (BF.Skill skill in stageCard.skills) {
                    if (skill.data.type == BF.Data.Skill.Type.DShare) {
                        isShare = true;
                        break;
                    }
                }
                if (pos == BF.Stage.Position.Center) {
                    this.centerCards.ChangeCardStatus(stageCard.uniqueID, stageCard.param,soulCount, isShare);
                }
                else if(pos == BF.Stage.Position.Right) {
                    this.rightCards.ChangeCardStatus(stageCard.uniqueID, stageCard.param, soulCount, isShare);
                }
                else if(pos == BF.Stage.Position.Left) {
                    this.leftCards.ChangeCardStatus(stageCard.uniqueID, stageCard.param, soulCount, isShare);
                }
                else if (pos == BF.Stage.Position.Item) {
                    this.flagCards.ChangeCardStatus(stageCard.uniqueID, stageCard.param, soulCount, isShare);
                }
            }
        }
    }

	private void Update() {
	
	}
	
}
