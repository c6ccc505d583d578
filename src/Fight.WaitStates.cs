using System;
using System.Collections.Generic;
using UnityEngine;
using BF;

/// <summary>
/// The battle screen's waits and presentations. Each waits for its banner, animation or effect and
/// then goes on; an object that could not be made (no art) counts as finished.
/// </summary>
public partial class Fight
{
	class StateWait : State
	{
		/// <summary>
		/// Goes to the next state unless the callback already asked for another.
		/// </summary>
		protected void Next<T>() where T : StateMachine<Fight>.State, new()
		{
			if (self.currentState == this)
			{
				self.RequestState<T>();
			}
		}
	}

	class StateWaitForAnim<T> : StateWait where T : StateMachine<Fight>.State, new()
	{
		Action callback;

		public void SetCallback(Action callback)
		{
			this.callback = callback;
		}

		public override void Update()
		{
			if (!self.IsAnimEnd())
			{
				return;
			}
			if (callback != null)
			{
				callback();
			}
			Next<T>();
		}
	}

	/// <summary>
	/// Waits until the awaited object calls back (done), runs then when set, and goes on to T.
	/// </summary>
	class StateWaitForCallback<T> : StateWait where T : StateMachine<Fight>.State, new()
	{
		protected bool done;
		protected Action then;

		public override void Update()
		{
			if (done)
			{
				if (then != null)
				{
					then();
				}
				Next<T>();
			}
		}
	}

	class StateWaitForDisplayAct<T> : StateWaitForCallback<T> where T : StateMachine<Fight>.State, new()
	{
		public void SetObject(DisplayAct act)
		{
			if (act == null)
			{
				done = true;
				return;
			}
			act.SetCallback(() => done = true);
		}
	}

	class StateWaitForDisplayAct : StateWaitForDisplayAct<StateWaitForLog>
	{
		public void SetObject(DisplayAct act, DisplayAct.OnCallback callback)
		{
			then = () => callback();
			SetObject(act);
		}
	}

	class StateWaitForTelop<T> : StateWaitForCallback<T> where T : StateMachine<Fight>.State, new()
	{
		public void SetTelop(Telop telop)
		{
			if (telop == null)
			{
				done = true;
				return;
			}
			telop.SetCallback(destroy => done |= destroy);
		}
	}

	class StateWaitForTelop : StateWaitForTelop<StateWaitForLog>
	{
		public void Start(Telop telop, Action callback)
		{
			then = callback;
			SetTelop(telop);
		}
	}

	class StateWaitForPhaseTelop<T> : StateWaitForCallback<T> where T : StateMachine<Fight>.State, new()
	{
		public void SetTelop(PhaseTelop telop)
		{
			if (telop == null)
			{
				done = true;
				return;
			}
			telop.SetCallback(() => done = true);
		}
	}

	class StateWaitForOpenTheFlag<T> : StateWaitForCallback<T> where T : StateMachine<Fight>.State, new()
	{
		public void SetObject(OpenTheFlag openTheFlag)
		{
			if (openTheFlag == null)
			{
				done = true;
				return;
			}
			openTheFlag.SetCallback(() => done = true);
		}
	}

	/// <summary>
	/// The result stays until the player closes it.
	/// </summary>
	class StateWaitForResult<T> : State where T : StateMachine<Fight>.State, new()
	{
		GameResultUI ui;

		public void SetResult(GameResultUI ui)
		{
			this.ui = ui;
		}

		public override void Update()
		{
			if (ui == null || ui.isClosed)
			{
				self.RequestState<T>();
			}
		}
	}

	/// <summary>
	/// The COM answers the engine itself; a flow graph may take some frames.
	/// </summary>
	class StateWaitForAI<T> : State where T : StateMachine<Fight>.State, new()
	{
		public override void Update()
		{
			foreach (AIManager ai in self.ais.Values)
			{
				if (ai.isBusy)
				{
					return;
				}
			}
			self.RequestState<T>();
		}
	}

	class StateWaitForCameraMove : StateWait
	{
		Action<CameraAnimator> callback;

		public void Start(CameraAnimator.MoveType type, Action<CameraAnimator> callback)
		{
			this.callback = callback;
			if (CameraAnimator.Instance != null)
			{
				CameraAnimator.Instance.Move(type, false);
			}
		}

		public override void Update()
		{
			if (CameraAnimator.Instance != null && CameraAnimator.Instance.isMoving)
			{
				return;
			}
			callback(CameraAnimator.Instance);
			Next<StateWaitForLog>();
		}
	}

	/// <summary>
	/// The cards leave the player's hand panel before they are set on the board.
	/// </summary>
	class StateWaitForHandAnim : StateWaitForCallback<StateWaitForLog>
	{
		public void Start(List<int> uniqueIDs, Func<List<int>, Log> callback)
		{
			// The next log is the one the walk reaches anyway.
			then = () => callback(uniqueIDs);
			self.handUI.StartRemoveAnim(uniqueIDs, () => done = true);
		}
	}

	class StateWaitOneShotEffect : StateWait
	{
		int playing;
		Action callback;

		public void Start(StageCard.OneshotEffect type, StageCardManager manager, List<int> uniqueIDs, Func<object, Log> callback)
		{
			Start(type, manager, uniqueIDs, () => callback(null));
		}

		public void Start(StageCard.OneshotEffect type, StageCardManager manager, List<int> uniqueIDs, Action callback)
		{
			this.callback = callback;
			playing = uniqueIDs.Count;
			foreach (int id in uniqueIDs)
			{
				manager.PlayOneshotEffect(type, id, () => playing--);
			}
		}

		public override void Update()
		{
			if (playing <= 0)
			{
				callback();
				Next<StateWaitForLog>();
			}
		}
	}

	class StateWaitForDisplaySkill : StateWaitForCallback<StateWaitForLog>
	{
		public void Start(DisplayEffect.SkillType type, List<Vector3> worldPositions, Func<Log> callback)
		{
			Start(type, worldPositions, () => { callback(); });
		}

		public void Start(DisplayEffect.SkillType type, List<Vector3> worldPositions, Action callback)
		{
			then = callback;
			DisplayEffect.Create(UIRoot.Layer.Normal, type, worldPositions, () => done = true);
		}
	}

	/// <summary>
	/// The life display follows the damage or heal while its caption shows.
	/// </summary>
	class StateWaitLifeAnim : StateWait
	{
		bool lifeDone;
		bool telopDone;

		public void Start(Telop telop)
		{
			telopDone = telop == null;
			if (telop != null)
			{
				telop.SetCallback(destroy => telopDone |= destroy);
			}
			self.uiPrefab.SetCallback(() => lifeDone = true);
			self.uiPrefab.UpdateLife();
		}

		public override void Update()
		{
			if (lifeDone && telopDone)
			{
				self.uiPrefab.SetCallback(null);
				Next<StateWaitForLog>();
			}
		}
	}

	/// <summary>
	/// The Charge banner of the player's own charge, then the cards' move to the gauge.
	/// </summary>
	class StateWaitForCharge : StateWaitForDisplayAct<StateWaitForLog>
	{
		public void SetObject(DisplayAct act, List<int> uniqueIDs, Action<List<int>> callback)
		{
			then = () => callback(uniqueIDs);
			SetObject(act);
		}
	}

	//--------------------------------------------------------------------------------------------
	// 演出

	/// <summary>
	/// Builds the board from the Setup log: a mirror of every card, both fighters' fields with
	/// their flag, buddy, deck and the cards placed before the fight, the camera, the status panels
	/// and the hand panel.
	/// </summary>
	class StateSetupStage : StateWait
	{
		public override void Init()
		{
			var stageObject = new GameObject("Stage");
			stageObject.transform.SetParent(self.transform, false);
			var camera = new GameObject("Camera");
			camera.transform.SetParent(stageObject.transform, false);
			camera.AddComponent<Camera>();
			camera.AddComponent<CameraAnimator>();
			camera.AddComponent<CameraShake>();
			stageObject.AddComponent<PostEffectManager>();
			self.stage = stageObject.AddComponent<Stage>();
			self.stage.SetCards(self.currentLog.cards);
			foreach (Fighter.ID id in Fighter.IDs)
			{
				StageFighterField field = self.stage.CreateFighterField(self.engine.GetFighter(id), id != self.myFighterID);
				field.gameObject.name = "Field" + id;
			}
			self.uiPrefab = InGameUI.Open(UIRoot.Layer.Normal, self.myFighterID, self.engine);
			self.uiPrefab.SetStage(self.stage);
			self.handUI = SelectHandCards.Open(null, null, SelectHandCards.ButtonType.Cancel, null);
		}

		bool started;

		public override void Update()
		{
			// The fields make their zones in Start, so the flag, buddy and deck are placed a frame
			// later.
			if (!started)
			{
				started = true;
				foreach (Fighter.ID id in Fighter.IDs)
				{
					Fighter fighter = self.engine.GetFighter(id);
					StageFighterField field = self.stage.GetFighterField(id);
					field.SetStartLife(fighter.life);
					field.StartCreateFlagAnim(fighter.flag.cards[0].uniqueID);
					field.StartCreateBuddyAnim(fighter.buddy.cards[0].uniqueID);
					field.StartCreateDeckAnim(fighter.deck.cards.ConvertAll(c => c.uniqueID));
					// Cards a tutorial placed before the fight go where the Setup log has them.
					foreach (Log.CardLog card in self.currentLog.cards.FindAll(c => c.card.fighter == fighter))
					{
						var ids = new List<int> { card.uniqueID };
						if (card.state.position == BF.Stage.Position.Hand)
						{
							field.StartBackToHandAnim(ids);
						}
						else if (card.state.position == BF.Stage.Position.Gauge)
						{
							field.StartChargeFromDeckAnim(ids);
						}
						else if (card.state.position == BF.Stage.Position.Drop)
						{
							field.StartDropCardsAnim(ids);
						}
						else if (BF.Stage.fieldPositions.Contains(card.state.position) && card.state.position != BF.Stage.Position.Flag)
						{
							field.StartSetCardAnim(card.state.position, card.uniqueID, StageCard.AppearType.NOP);
						}
					}
				}
				self.handUI.EnableDebug(self.engine, self.mode == Mode.SINGLE_DEBUG);
				return;
			}
			self.RequestState<StateWaitForAnim<StateWaitForLog>>();
		}
	}

	/// <summary>
	/// The player's opening hand comes into the hand panel.
	/// </summary>
	class StateFirstDraw : StateWaitForCallback<StateWaitForAnim<StateWaitForLog>>
	{
		public void Start(List<Card> cards)
		{
			// The setup's draw holds both fighters' hands; only the player's own come in here.
			List<Card> mine = cards.FindAll(c => c.fighter.fighterID == self.myFighterID);
			self.handUI.ReInitialize(self.engine.GetFighter(self.myFighterID).hand.cards, null, SelectHandCards.ButtonType.Cancel, null);
			self.handUI.DisableButtons();
			self.handUI.StartAddCardAnim(mine.Count, () => done = true, true);
		}
	}

	/// <summary>
	/// A draw of the player's comes into the hand panel.
	/// </summary>
	class StateDraw : StateWaitForCallback<StateWaitForAnim<StateWaitForLog>>
	{
		public void Set(List<Card> cards)
		{
			self.handUI.ReInitialize(self.engine.GetFighter(self.myFighterID).hand.cards, null, SelectHandCards.ButtonType.Cancel, null);
			self.handUI.DisableButtons();
			self.handUI.StartAddCardAnim(cards.FindAll(c => c.fighter.fighterID == self.myFighterID).Count, () => done = true, false);
		}
	}

	/// <summary>
	/// A called monster appears on its position; a buddy call first shows its cut-in.
	/// </summary>
	class StateCall : StateWait
	{
		bool cutInDone = true;

		public void Start(Log doCallLog)
		{
			foreach (Log.FighterLog fighter in self.currentLog.fighters)
			{
				StageFighterField field = self.stage.GetFighterField(fighter.fighterID);
				foreach (Log.CardLog card in fighter.cards)
				{
					if (doCallLog.buddy)
					{
						cutInDone = false;
						CutIn cutIn = CutIn.Create(card.state.position, card.uniqueID, card.card.fighter, CutIn.CutInType.BuddyCall, destroy => cutInDone |= destroy);
						cutInDone = cutIn == null;
					}
					field.StartSetCardAnim(card.state.position, card.uniqueID, doCallLog.buddy ? StageCard.AppearType.BuddyCall : StageCard.AppearType.Normal, null, fighter.fighterID == self.engine.turnFighterID);
					// What a card's call effect graph does when it has none: its monster appears.
					StageCardManager manager = field.GetStageCardManager(card.state.position);
					if (manager != null)
					{
						Data.AssetData asset = card.card.GetData().asset;
						manager.CreateMonster(card.uniqueID, asset != null && asset.types != null && asset.types.Contains(Data.AssetData.Type.Monster3D));
					}
				}
			}
		}

		public override void Update()
		{
			if (cutInDone && self.IsAnimEnd())
			{
				foreach (Fighter.ID id in Fighter.IDs)
				{
					self.stage.GetFighterField(id).CheckCardStatus();
				}
				Next<StateWaitForLog>();
			}
		}
	}

	/// <summary>
	/// An attack hits: the camera shakes and the hit shows on the defender.
	/// </summary>
	class StateDoAttack : StateWaitForCallback<StateWaitForLog>
	{
		public override void Init()
		{
			CameraShake.Instance.Shake();
			StageCardManager target = null;
			string attackType = "";
			foreach (Log.FighterLog fighter in self.currentLog.fighters)
			{
				foreach (Log.CardLog card in fighter.cards)
				{
					if (fighter.fighterID != self.engine.turnFighterID)
					{
						target = self.stage.GetFighterField(fighter.fighterID).GetStageCardManager(card.state.position);
					}
					else
					{
						attackType = card.card.GetData().attackType;
					}
				}
			}
			if (target == null)
			{
				target = self.stage.GetFighterField(self.engine.anotherFighterID).GetStageCardManager(BF.Stage.Position.Flag);
			}
			HitEffect.Create(UIRoot.Layer.Normal, target, attackType, () => done = true);
		}
	}

	/// <summary>
	/// The destroyed cards of the current log break on the board. The break effect calls nobody
	/// back, so the log goes on once the board's moves are done.
	/// </summary>
	class StateDestroyFieldCard : State
	{
		public override void Init()
		{
			foreach (Log.FighterLog fighter in self.currentLog.fighters)
			{
				StageFighterField field = self.stage.GetFighterField(fighter.fighterID);
				foreach (Log.CardLog card in fighter.cards)
				{
					StageCardManager manager = field.GetStageCardManager(field.FindCardPosition(card.uniqueID));
					if (manager != null)
					{
						manager.PlayOneshotEffect(StageCard.OneshotEffect.Destroy, card.uniqueID);
					}
				}
			}
			self.RequestState<StateWaitForAnim<StateWaitForLog>>();
		}
	}

	/// <summary>
	/// The soul that guards shows its effect on the card it keeps; the effect calls nobody back.
	/// </summary>
	class StateDoSoulGuard : State
	{
		public override void Init()
		{
			foreach (Log.FighterLog fighter in self.currentLog.fighters)
			{
				StageFighterField field = self.stage.GetFighterField(fighter.fighterID);
				foreach (Log.CardLog card in fighter.cards)
				{
					StageCardManager manager = field.GetStageCardManager(card.state.position);
					if (manager != null)
					{
						manager.PlayOneshotEffect(StageCard.OneshotEffect.SoulGuard, card.uniqueID);
					}
				}
			}
			self.RequestState<StateWaitForAnim<StateWaitForLog>>();
		}
	}

	/// <summary>
	/// A skill's effect asset plays, then the callback gets the message to show.
	/// </summary>
	class StatePlayEffect : StateWait
	{
		FlowNodePlayer player;
		string message;
		Action<string> callback;

		public void Start(Data.AssetData playEffect, Log log, Card card, bool blockInput, string message, Action<string> callback)
		{
			this.message = message;
			this.callback = callback;
			string path = string.Format("Effect/Prefabs/{0}.prefab", playEffect.assetName);
			player = FlowNodePlayer.CreateABAsset(path, self, self.stage.gameObject, null, null);
		}

		public override void Update()
		{
			if (player != null && !player.isFinish)
			{
				return;
			}
			if (player != null)
			{
				Destroy(player.gameObject);
			}
			callback(message);
		}
	}

	/// <summary>
	/// The other side's cards that went back to the hand or were cast are shown until closed.
	/// </summary>
	class StateConfirmDropCard : State
	{
		bool done;

		public void Start(List<Card> cards)
		{
			ConfirmCardList list = ConfirmCardList.Create(UIRoot.Layer.Normal, cards, (Card card, int index) =>
			{
				if (card == null)
				{
					done = true;
				}
			}, false, true);
			if (list == null)
			{
				done = true;
				return;
			}
			list.ChangeCloseButton(ConfirmCardList.CloseButtonType.Next);
		}

		public override void Update()
		{
			if (done)
			{
				self.RequestState<StateWaitForAnim<StateWaitForLog>>();
			}
		}
	}

	/// <summary>
	/// Who won the janken, or a draw that is played again.
	/// </summary>
	class StateJankenResult : State
	{
		public override void Init()
		{
			Log.FighterLog winner = self.currentLog.fighters.Find(f => f.type == Log.FighterLog.Type.Winner);
			string key = winner == null ? "MSG3142" : (winner.fighterID == self.myFighterID ? "MSG3140" : "MSG3141");
			Telop telop = self.navigation.SkipTelop ? null : Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage(key));
			self.RequestState<StateWaitForTelop<StateWaitForLog>>().SetTelop(telop);
		}
	}

	/// <summary>
	/// Leaves the battle: a network result is kept with the friend (EnemyDisconnected when they left
	/// mid-battle), the room is left, the battle's windows go and the menu comes back.
	/// </summary>
	class StateExit : State
	{
		public override void Init()
		{
			Dbg.Log("Fight: the battle ends: " + self.result);
			if (self.mode == Mode.NETWORK_F1 || self.mode == Mode.NETWORK_F2)
			{
				SaveManager.Instance.AddFightResult(self.initParam.enemyGUID, self.initParam.enemyName, self.initParam.enemyNameOriginal, self.enemyLeft ? Result.EnemyDisconnected : self.result);
				SaveManager.Instance.Save();
				PhotonManager.Instance.Disconnect();
			}
			self.uiForceCloseEvent.Invoke();
			foreach (GameObject root in UIRoot.Instance.layerRoot)
			{
				foreach (Transform window in root.transform)
				{
					if (!self.menuWindows.Contains(window.gameObject))
					{
						Destroy(window.gameObject);
					}
				}
			}
			CardStatusInfo.SetVisibleAll(true);
			Tutorial.Close();
			VoiceManager.Instance.RemoveCueSheet("Voice_" + self.initParam.deck1.dataName);
			VoiceManager.Instance.RemoveCueSheet("Voice_" + self.initParam.deck2.dataName);
			Destroy(self.gameObject);
			if (self.onExit != null)
			{
				self.onExit(self.result);
			}
		}
	}
}
