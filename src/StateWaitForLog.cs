/*
 * Handlers of the StateWaitForLog state that turn battle log entries from the engine into the next
 * fight state. They update the stage fields, phase display and navigation label, open banners or
 * effects, then request a state that waits for those or for a choice. Most handlers pick who acts
 * with the same four-way branch: the local player when the fighter matches myFighterID, a network
 * state in network versus, the local selection state in SINGLE_DEBUG mode, and otherwise the AI.
 * The AI is handed the log before StateWaitForAI is requested. Wait states take StateWaitForLog as
 * their type argument. The phase handlers unload unused assets and force a garbage collection
 * before opening their banner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public partial class Fight : StateMachineBehaviour<Fight>, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
	partial class StateWaitForLog : State {
		/// <summary>
		/// Cards that show one boost effect: those of one skill, or all raised or all lowered ones.
		/// </summary>
		class BoostList {
			public BF.Skill skill = null;
			/// <summary>
			/// Starts as an empty list rather than null, so cards can be added without a check.
			/// </summary>
			public List<BF.Card> cards = new List<BF.Card>();
			public BoostList () {
			}
		}

		/// <summary>
		/// When the tutorial takes this timing, the method returns at once and leaves both the
		/// label and the next state to the tutorial.
		/// </summary>
		void ChargeAndDraw (BF.Log log) {
			if (self.TutorialTiming (Tutorial.Timing.StartChargeAndDraw)) {
				return;
			}
			self.navigation.SetLabel ("MSG3012");
			// In SINGLE_DEBUG mode the local selection state serves whichever fighter's turn it
			// is, with its own label.
			if (self.engine.turnFighterID == self.myFighterID) {
				// 自分のチャージ&ドロー操作
				self.RequestState<StateChargeAndDrawSelect> ();

			} else if (self.isNetworkVs) {
				// 相手のチャージ&ドロー操作
				self.RequestState<StateChargeAndDrawNetwork> ();

			} else if (self.mode == Mode.SINGLE_DEBUG) {
				// チャージ&ドロー操作（シングルスタンドアロン用）
				self.navigation.SetLabel ("MSG9001");
				self.RequestState<StateChargeAndDrawSelect> ();

			} else {
				// AIのチャージ&ドロー操作
				self.GetAI (self.engine.turnFighterID).ChargeAndDraw (log);
				// The AI receives the log first; StateWaitForAI is requested only after that call
				// returns.
				self.RequestState<StateWaitForAI<StateWaitForLog>> ();
			}
		}

		/// <summary>
		/// The first fighter in the log is the one whose turn ends.
		/// </summary>
		void TurnEnd (BF.Log log) {
			self.PlayFighterVoice (log.fighters[0].fighterID, "TurnEnd");
			// reverse is true when that fighter is not the local player, so the end banner is
			// shown from the opponent's side.
			bool reverse = log.fighters[0].fighterID != self.myFighterID;
			PhaseTelop telop = PhaseTelop.Open (UIRoot.Layer.Normal, PhaseTelop.PhaseType.Phase_End, reverse);
			self.RequestState<StateWaitForPhaseTelop<StateWaitForLog>> ().SetTelop (telop);
		}

		/// <summary>
		/// Frees unused assets and runs a full collection at each turn start, before any of the
		/// turn's UI is built.
		/// </summary>
		void TurnStart (BF.Log log) {
			ResourceManager.Instance.UnloadUnusedAssets ();
			System.GC.Collect ();

			{
				// The turn number goes both into the navigation label and into the tutorial
				// player's "turnID" variable, if a tutorial is running.
				int turnID = log.turnID;
				self.navigation.SetLabel ("MSG3013", turnID.ToString ());
				if (self.tutorialPlayer != null) {
					self.tutorialPlayer.Set ("turnID", turnID);
				}
			}
			self.PlayFighterVoice (log.fighters[0].fighterID, "TurnStart");
			// キャラクターの非描画に設定
			foreach (BF.Fighter.ID fighterID in BF.Fighter.IDs) {
				StageFighterField fighterField = self.stage.GetFighterField (fighterID);
				{
					// Only the field of the engine's turn fighter gets true; every other field
					// gets false.
					bool isTurnFighter = fighterID == self.engine.turnFighterID;
					fighterField.ChangeRenderStatus (isTurnFighter);
				}
			}
			// A second pass runs CheckCardStatus on every field, after the render status of all
			// fields has been changed.
			foreach (BF.Fighter.ID fighterID in BF.Fighter.IDs) {
				StageFighterField fighterField = self.stage.GetFighterField (fighterID);
				fighterField.CheckCardStatus ();
			}
			// The phase display is created at the first turn start, and later turns reuse the same
			// object.
			if (self.displayPhase == null) {
				self.displayPhase = DisplayPhase.Create (UIRoot.Layer.Normal, DisplayPhase.Phase.StartPhase);
			}
			{
				// isEnemy is true for the opponent's turn and false for the local player's, the same
				// convention as the banners.
				bool isEnemy = log.fighters[0].fighterID != self.myFighterID;
				self.displayPhase.ChangePhase (DisplayPhase.Phase.StartPhase, false);
				self.displayPhase.SetTurn (log.turnID, isEnemy);
			}
			// With SkipTelop set, no turn message is shown and the state goes straight back to
			// StateWaitForLog. Otherwise MSG3014 is shown on the local player's turn and MSG3015
			// on the opponent's.
			if (self.navigation.SkipTelop == false) {
				string msg = ((self.engine.turnFighterID == self.myFighterID) ? "MSG3014" : "MSG3015");
				Telop telop = Telop.Open (UIRoot.Layer.Normal, MessageManager.Instance.GetMessage (msg));
				self.RequestState<StateWaitForTelop<StateWaitForLog>> ().SetTelop (telop);

			} else {
				self.RequestState<StateWaitForLog> ();
			}
		}

		void StartPhase (BF.Log log) {
			ResourceManager.Instance.UnloadUnusedAssets ();
			System.GC.Collect ();

			{
				// Unlike TurnStart, the side is taken from the engine's turn fighter rather than
				// from the log.
				bool isEnemy = self.engine.turnFighterID != self.myFighterID;
				PhaseTelop telop = PhaseTelop.Open (UIRoot.Layer.Normal, PhaseTelop.PhaseType.Phase_Start, isEnemy);
				self.RequestState<StateWaitForPhaseTelop<StateWaitForLog>> ().SetTelop (telop);
			}
		}

		void MainPhase (BF.Log log) {
			ResourceManager.Instance.UnloadUnusedAssets ();
			System.GC.Collect ();

			{
				// Creates the phase display here if TurnStart has not yet done so; otherwise it
				// only switches phase.
				if (self.displayPhase != null) {
					self.displayPhase.ChangePhase (DisplayPhase.Phase.MainPhase);
				} else {
					self.displayPhase = DisplayPhase.Create (UIRoot.Layer.Normal, DisplayPhase.Phase.MainPhase);
				}
				bool isEnemy = self.engine.turnFighterID != self.myFighterID;
				PhaseTelop telop = PhaseTelop.Open (UIRoot.Layer.Normal, PhaseTelop.PhaseType.Phase_Main, isEnemy);
				self.RequestState<StateWaitForPhaseTelop<StateWaitForLog>> ().SetTelop (telop);
			}
		}

		/// <summary>
		/// Follows the same branch as StartPlayTiming but without tutorial checks, and the AI
		/// branch calls SelectEvokedAutoSkill instead of PlayTimingAction.
		/// </summary>
		void StartPlayTimingNew (BF.Log log) {
			{
				BF.Fighter.ID fighterID = log.fighters[0].fighterID;
				Dbg.Log ("fighterID:" + fighterID + " me:" + self.myFighterID);
				if (fighterID == self.myFighterID) {
					// 自分のメインフェイズ操作
					self.RequestState<StatePlayTimingSelectCard> ().Select (null, false);

				} else if (self.isNetworkVs) {
					// 相手のメインフェイズ操作
					self.RequestState<StatePlayTimingNetwork> ();

				} else if (self.mode == Mode.SINGLE_DEBUG) {
					// メインフェイズ操作（シングルスタンドアロン用）
					self.navigation.SetLabel ("MSG9002");
					self.RequestState<StatePlayTimingSelectCard> ().Select (null, false);

				} else {
					// AIのメインフェイズ操作
					self.navigation.SetLabel ("MSG3018");
					self.GetAI (fighterID).SelectEvokedAutoSkill (log, log.playTimingType);
					self.RequestState<StateWaitForAI<StateWaitForLog>> ();
				}
			}
			// Card status is refreshed on every field after the next state has been requested,
			// whichever branch was taken.
			foreach (BF.Fighter.ID fighterID in BF.Fighter.IDs) {
				StageFighterField fighterField = self.stage.GetFighterField (fighterID);
				fighterField.CheckCardStatus ();
			}
		}

		/// <summary>
		/// The tutorial is checked only for the main, final and battle timings. FinalPhase passes
		/// an extra true, and any other type goes straight to the branch.
		/// </summary>
		void StartPlayTiming (BF.Log log) {
			switch (log.playTimingType) {
			case BF.Engine.PlayTiming.Type.MainPhase:
				if (self.TutorialTiming (Tutorial.Timing.StartMainPhaseAction)) {
					return;
				}
				break;
			case BF.Engine.PlayTiming.Type.FinalPhase:
				if (self.TutorialTiming (Tutorial.Timing.StartFinalPhaseAction, true)) {
					return;
				}
				break;
			case BF.Engine.PlayTiming.Type.Battle:
				if (self.TutorialTiming (Tutorial.Timing.StartBattleAction)) {
					return;
				}
				break;
			}
			{
				// The acting fighter is the first fighter in the log, not the engine's turn
				// fighter.
				BF.Fighter.ID fighterID = log.fighters[0].fighterID;
				Dbg.Log ("fighterID:" + fighterID + " me:" + self.myFighterID);
				if (fighterID == self.myFighterID) {
					// 自分のメインフェイズ操作
					self.RequestState<StatePlayTimingSelectCard> ().Select (null, false);

				} else if (self.isNetworkVs) {
					// 相手のメインフェイズ操作
					self.RequestState<StatePlayTimingNetwork> ();

				} else if (self.mode == Mode.SINGLE_DEBUG) {
					// メインフェイズ操作（シングルスタンドアロン用）
					self.navigation.SetLabel ("MSG9002");
					self.RequestState<StatePlayTimingSelectCard> ().Select (null, false);

				} else {
					// AIのメインフェイズ操作
					self.navigation.SetLabel ("MSG3018");
					self.GetAI (fighterID).PlayTimingAction (log, log.playTimingType);
					self.RequestState<StateWaitForAI<StateWaitForLog>> ();
				}
			}
		}

		void WaitPlayTimingCounter (BF.Log log) {
			{
				// The fighter in the log is the one who may counter; the network and AI branches
				// both show MSG3024.
				BF.Fighter.ID fighterID = log.fighters[0].fighterID;
				if (fighterID == self.myFighterID) {
					// 自分のカウンター操作
					self.navigation.SetLabel ("MSG3023");
					self.RequestState<StateSelectCounter> ();

				} else if (self.isNetworkVs) {
					// 相手のカウンター操作
					self.navigation.SetLabel ("MSG3024");
					self.RequestState<StatePlayTimingNetwork> ();

				} else if (self.mode == Mode.SINGLE_DEBUG) {
					// カウンター操作（シングルスタンドアロン用）
					self.navigation.SetLabel ("MSG9004");
					self.RequestState<StateSelectCounter> ();

				} else {
					// AIのカウンター操作
					self.navigation.SetLabel ("MSG3024");
					self.GetAI (fighterID).PlayTimingCounter (log, log.playTimingType);
					self.RequestState<StateWaitForAI<StateWaitForLog>> ();
				}
			}
		}

		void EndPlayTimingNew (BF.Log log) {
			{
				BF.Fighter.ID fighterID = log.fighters[0].fighterID;
				// The test is the reverse of WaitPlayTimingCounter: the local player selects a
				// counter when the log's fighter is another fighter. When the log's fighter is the
				// local player, the network and AI branches only go back to waiting.
				if (fighterID != self.myFighterID) {
					// 自分のカウンター操作
					self.navigation.SetLabel ("MSG3023");
					self.RequestState<StateSelectCounter> ();

				} else if (self.isNetworkVs) {
					// 相手のカウンター操作
					self.RequestState<StateWaitForLog> ();

				} else if (self.mode == Mode.SINGLE_DEBUG) {
					// カウンター操作（シングルスタンドアロン用）
					self.navigation.SetLabel ("MSG9004");
					self.RequestState<StateSelectCounter> ();

				} else {
					// AIのカウンター操作
					self.RequestState<StateWaitForLog> ();
				}
			}
		}

		void StateDefeat (BF.Log log) {
			// Uses the first card of the first fighter log. Only a card on a monster position
			// leads to the vanish effect.
			StageFighterField field = self.stage.GetFighterField (log.fighters[0].fighterID);
			if (BF.Stage.monsterPositions.Contains (log.fighters[0].cards[0].card.state.position)) {
				var cardManager = field.GetStageCardManager (log.fighters[0].cards[0].card.state.position);
				if (cardManager != null) {
					List<int> ids = new List<int> ();
					foreach (int id in cardManager.cards) {
						// Every other card held by the same stage card manager is hidden, and its
						// ID is collected for the effect.
						if (log.fighters[0].cards[0].uniqueID != id) {
							cardManager.SetMonsterVisible (false, id);
							ids.Add (id);
						}
					}
					// When no other card was hidden, control falls through to the plain
					// StateWaitForLog request below.
					if (ids != null && ids.Count > 0) {
						self.RequestState<StateWaitOneShotEffect> ().Start (StageCard.OneshotEffect.Vanish, cardManager, ids, delegate() {
							self.RequestState<StateWaitForLog> ();
						});
						// Returning here keeps StateWaitForLog from being requested twice; the
						// effect's callback requests it once the vanish finishes.
						return;
					}
				}
			}
			self.RequestState<StateWaitForLog> ();
		}

		void DiscardMonster (BF.Log log) {
			self.RequestState<StateWaitForLog> ();
		}

		void SelectDropsByMonsterSizeOver (BF.Log log) {
			BF.Fighter.ID fighterID = log.fighters[0].fighterID;
			// The size limit, position and card are read from the log, but only the AI branch
			// passes them on.
			int limitSize = log.fighters[0].limitSize;
			BF.Stage.Position position = log.fighters[0].position;
			BF.Card card = log.fighters[0].cards[0].card;
			if (fighterID == self.myFighterID) {
				// 自分のキャラクターの配置枚数オーバー操作
				self.navigation.SetLabel ("MSG3021");
				self.RequestState<StateSelectDropsByMonsterSizeOver> ();

			} else if (self.isNetworkVs) {
				// 相手のキャラクターの配置枚数オーバー操作
				self.navigation.SetLabel ("MSG3022");
				self.RequestState<StateSelectDropsByMonsterSizeOverNetwork> ();

			} else if (self.mode == Mode.SINGLE_DEBUG) {
				// キャラクターの配置枚数オーバー操作（シングルスタンドアロン用）
				self.navigation.SetLabel ("MSG9003");
				self.RequestState<StateSelectDropsByMonsterSizeOver> ();

			} else {
				// AIのキャラクターの配置枚数オーバー操作
				self.navigation.SetLabel ("MSG3022");
				self.GetAI (fighterID).SelectDropsByMonsterSizeOver (log, card, position, limitSize);
				self.RequestState<StateWaitForAI<StateWaitForLog>> ();
			}
		}

		/// <summary>
		/// Shows the status panels and the phase display again once cards are set. It requests no
		/// next state: the wait that calls it goes on.
		/// </summary>
		void PinchNew (BF.Log log) {
			CardStatusInfo.SetVisibleAll (true);
			self.displayPhase.SetVisible (true);
		}

		/// <summary>
		/// displayPhase is used without a null check, so TurnStart or MainPhase must already have
		/// created it.
		/// </summary>
		void AttackPhase (BF.Log log) {
			ResourceManager.Instance.UnloadUnusedAssets ();
			System.GC.Collect ();

			self.displayPhase.ChangePhase (DisplayPhase.Phase.AttackPhase);
			{
				bool isEnemy = self.engine.turnFighterID != self.myFighterID;
				PhaseTelop telop = PhaseTelop.Open (UIRoot.Layer.Normal, PhaseTelop.PhaseType.Phase_Attack, isEnemy);
				self.RequestState<StateWaitForPhaseTelop<StateWaitForLog>> ().SetTelop (telop);
			}
		}

		void SelectEndAttackPhase (BF.Log log, bool flag) {
			// The flag goes to the engine before the state returns to reading the log.
			self.engine.EndAttackPhase (flag);
			self.RequestState<StateWaitForLog> ();
		}

		void StartAttackPhase (BF.Log log) {
			List<BF.Stage.Position> attackPositions = new List<BF.Stage.Position> ();
			BF.Stage.Position defencePosition = BF.Stage.Position.Free;
			List<BF.Card> attackCards = new List<BF.Card> ();
			List<BF.Card> defCards = new List<BF.Card> ();

			self.PlayFighterVoice (log.fighters[0].fighterID, "Attack");
			{
				// Attack logs supply every attacking position and card. Defence logs supply the
				// defending cards, and defencePosition keeps the position of the last one read.
				foreach (BF.Log.FighterLog fighter in log.fighters) {
					if (fighter.type == BF.Log.FighterLog.Type.Attack) {
						foreach (BF.Log.CardLog card in fighter.cards) {
							attackPositions.Add (card.state.position);
							attackCards.Add (card.card);
						}
					}
					if (fighter.type == BF.Log.FighterLog.Type.Defence) {
						foreach (BF.Log.CardLog card in fighter.cards) {
							defencePosition = card.state.position;
							defCards.Add (card.card);
						}
					}
				}
			}
			// On the local player's turn, only the attack text is shown. On the opponent's turn,
			// attack effects and the battle comparison are shown before the text.
			if (self.engine.turnFighterID == self.myFighterID) {
				// 攻撃表示
				{
					DisplayAct effect = DisplayAct.Create (UIRoot.Layer.Normal, DisplayAct.TextType.Attack, false, 0.5f, false);
					self.RequestState<StateWaitForDisplayAct<StateWaitForLog>> ().SetObject (effect);
				}
			} else {
				// 攻撃表示
				{
					// エフェクト
					if (attackPositions.Count > 0 && defencePosition != BF.Stage.Position.Free) {
						StageFighterField fieldAttack = self.stage.GetFighterField (self.engine.turnFighterID);
						StageFighterField fieldDef = self.stage.GetFighterField (self.engine.anotherFighterID);
						// One effect is played per attacking position toward the defending card.
						// In this branch the turn fighter is never the local player, so reverse is
						// always true. large is true when two or more cards attack.
						for (int i = 0 ; i < attackPositions.Count ; i ++) {
							BF.Stage.Position p = attackPositions[i];
							StageCardManager attackerManager = fieldAttack.GetStageCardManager (p);
							bool reverse = self.engine.turnFighterID != self.myFighterID;
							bool large = attackCards.Count > 1;
							attackerManager.SelectAttackEffect (fieldAttack.GetStageCardManager (p).transform, fieldDef.GetStageCardManager (defencePosition).transform, large, reverse);
						}
					}
					// バトル予想
					{
						// When Create returns null while an instance exists, the old instance is
						// deleted and a new one is created.
						BattleCompare compare = BattleCompare.Create (UIRoot.Layer.Normal);
						if (compare == null && BattleCompare.IsInstance) {
							BattleCompare.instance.Delete ();
							BattleCompare.Create (UIRoot.Layer.Normal);
						}
						if (BattleCompare.IsInstance == true) {
							// attackCards and defCards must each hold at least one card, since
							// their first elements are read here without a check.
							int offense = self.engine.CalcOffense (attackCards);
							int strike = self.engine.CalcStrike (attackCards);
							int defense = self.engine.CalcDefense (defCards[0]);
							// A defending card of type None shows -1 in place of a defense value.
							if (defCards[0].type != BF.Data.Card.Type.None) {
								BattleCompare.instance.SetNumF1 (defense, false, -1);
							} else {
								BattleCompare.instance.SetNumF1 (-1, false, -1);
							}
							// The attacker's side shows offense together with the strike value;
							// the defender's side passes -1 as its third argument.
							BattleCompare.instance.SetNumF2 (offense, true, strike);
							List<int> uniqueIDAtt = new List<int> ();
							foreach (BF.Card card in attackCards) {
								uniqueIDAtt.Add (card.uniqueID);
							}
							List<int> uniqueIDDef = new List<int> ();
							foreach (BF.Card card in defCards) {
								uniqueIDDef.Add (card.uniqueID);
							}
							// The attacker side is taken from the first attacking card's owner.
							bool attackerIsMe = attackCards[0].fighter.fighterID == self.myFighterID;
							BattleCompare.instance.SetData (uniqueIDAtt, uniqueIDDef, attackerIsMe);
						}
					}
					// テロップ
					{
						DisplayAct effect = DisplayAct.Create (UIRoot.Layer.Normal, DisplayAct.TextType.Attack, true, 0.5f, false);
						self.RequestState<StateWaitForDisplayAct<StateWaitForLog>> ().SetObject (effect);
					}
				}
			}
		}


		/// <summary>
		/// Each fighter log carries a life value that starts that fighter's damage display. No next
		/// state is requested here.
		/// </summary>
		void DamageCount (BF.Log log) {
			foreach (BF.Log.FighterLog fighter in log.fighters) {
				StageFighterField field = self.stage.GetFighterField (fighter.fighterID);
				field.StartDamageFighter (fighter.life);
			}
		}

		void CloseAttackPhase (BF.Log log) {
			ResourceManager.Instance.UnloadUnusedAssets ();
			System.GC.Collect ();

			{
				CameraAnimator camAnim = CameraAnimator.Instance;
				// The camera returns to its full view before the final phase display and banner.
				camAnim.Move (CameraAnimator.MoveType.Full, false);
				self.displayPhase.ChangePhase (DisplayPhase.Phase.FinalPhase);
				bool isEnemy = self.engine.turnFighterID != self.myFighterID;
				// Phase_Finel is the enum member's name as it stands.
				PhaseTelop telop = PhaseTelop.Open (UIRoot.Layer.Normal, PhaseTelop.PhaseType.Phase_Finel, isEnemy);
				self.RequestState<StateWaitForPhaseTelop<StateWaitForLog>> ().SetTelop (telop);
			}
		}

		void StartFinalPhase (BF.Log log, bool flag) {
			if (self.isNetworkVs) {
				// In network versus, the flag is sent as 1 or 0 in a Sequence room message before
				// the engine is told, so the message goes out before the engine call.
				StateYesNoDialogNetwork.Message msg = new StateYesNoDialogNetwork.Message ();
				msg.flag = flag ? 1 : 0;
				PhotonManager.Instance.SendRoomMessage (
					PhotonManager.Message.Type.Sequence,
					JsonUtility.ToJson (msg)
				);
			}
			self.engine.EndFinalPhase (flag);
			self.RequestState<StateWaitForLog> ();
		}

		void WaitSelectCounterAttack (BF.Log log, bool flag) {
			// Passes the flag to the same engine call as StartFinalPhase, but sends no network
			// message.
			self.engine.EndFinalPhase (flag);
			self.RequestState<StateWaitForLog> ();
		}

		void WaitPlayPlaySoulGuard (BF.Log log, bool flag) {
			// Also ends through EndFinalPhase, with no network message.
			self.engine.EndFinalPhase (flag);
			self.RequestState<StateWaitForLog> ();
		}

		void EndFinalPhase (BF.Log log) {
			self.RequestState<StateWaitForLog> ();
		}

		void StartSelectMultiAttack (BF.Log log) {
			BF.Fighter.ID fighterID = log.fighters[0].fighterID;
			// Every branch but the AI takes the first skill without asking, so the list must not
			// be empty.
			List<BF.Skill> skills = log.fighters[0].skills;
			if (fighterID == self.myFighterID) {
				// 自分のスキル選択
				self.engine.EndSelectMultiAttack (skills[0]);
				self.RequestState<StateWaitForLog> ();

			} else if (self.isNetworkVs) {
				// 相手のスキル選択
				self.engine.EndSelectMultiAttack (skills[0]);
				self.RequestState<StateWaitForLog> ();

			} else if (self.mode == Mode.SINGLE_DEBUG) {
				// スキル選択（シングルスタンドアロン用）
				self.engine.EndSelectMultiAttack (skills[0]);
				self.RequestState<StateWaitForLog> ();

			} else {
				// AIのスキル選択
				self.GetAI (fighterID).SelectMultiAttack (log, skills);
				self.RequestState<StateWaitForAI<StateWaitForLog>> ();
			}
		}

		void StartSelectPenetrate (BF.Log log) {
			BF.Fighter.ID fighterID = log.fighters[0].fighterID;
			// As in StartSelectMultiAttack, every branch but the AI takes the first skill
			// automatically.
			List<BF.Skill> skills = log.fighters[0].skills;
			if (fighterID == self.myFighterID) {
				// 自分のスキル選択
				self.engine.EndSelectPenetrate (skills[0]);
				self.RequestState<StateWaitForLog> ();

			} else if (self.isNetworkVs) {
				// 相手のスキル選択
				self.engine.EndSelectPenetrate (skills[0]);
				self.RequestState<StateWaitForLog> ();

			} else if (self.mode == Mode.SINGLE_DEBUG) {
				// スキル選択（シングルスタンドアロン用）
				self.engine.EndSelectPenetrate (skills[0]);
				self.RequestState<StateWaitForLog> ();

			} else {
				// AIのスキル選択
				self.GetAI (fighterID).SelectPenetrate (log, skills);
				self.RequestState<StateWaitForAI<StateWaitForLog>> ();
			}
		}

		void StartCounterAttack (BF.Log log) {
			// fighterID stays F1 only if no None-type fighter log is present. skills[0] is read
			// after the loop, so such a log with at least one skill must exist.
			BF.Fighter.ID fighterID = BF.Fighter.ID.F1;
			List<BF.Skill> skills = null;
			List<BF.Card> targets = null;
			BF.Card baseCard = null;
			foreach (BF.Log.FighterLog fighter in log.fighters) {
				if (fighter.type == BF.Log.FighterLog.Type.None) {
					fighterID = fighter.fighterID;
					skills = fighter.skills;
					baseCard = skills[0].owner;
				}
				if (fighter.type == BF.Log.FighterLog.Type.Attack) {
					targets = self.CreateCards (fighter.cards);
				}
			}
			// The effect is placed at the stage card of the first skill's owner, found through
			// that owner's fighter and position.
			StageFighterField field = self.stage.GetFighterField (skills[0].owner.fighter.fighterID);
			StageCardManager cardMan = field.GetStageCardManager (skills[0].owner.state.position);
			List<Vector3> worldPositions = new List<Vector3> ();
			worldPositions.Add (cardMan.transform.position);

			// The choice of who selects runs only in the callback, after the counter-attack skill
			// display ends. The network state receives only the skills.
			self.RequestState<StateWaitForDisplaySkill> ().Start (DisplayEffect.SkillType.CounterAttack, worldPositions,
				delegate () {
					if (fighterID == self.myFighterID) {
						// 自分のスキル選択
						self.RequestState<StateSelectCounterAttack> ().Start (skills, targets, baseCard);

					} else if (self.isNetworkVs) {
						// 相手のスキル選択
						self.RequestState<StateSelectCounterAttackNetwork> ().SetSkills (skills);

					} else if (self.mode == Mode.SINGLE_DEBUG) {
						// スキル選択（シングルスタンドアロン用）
						self.RequestState<StateSelectCounterAttack> ().Start (skills, targets, baseCard);

					} else {
						// AIのスキル選択
						self.GetAI (fighterID).SelectCounterAttack (log, skills, targets);
						self.RequestState<StateWaitForAI<StateWaitForLog>> ();
					}
				});
		}

		void StartSelectMonsterMove (BF.Log log) {
			BF.Fighter.ID fighterID = log.fighters[0].fighterID;
			List<BF.Card> cards = self.CreateCards (log.fighters[0].cards);
			// The local and AI branches show the Move effect over each card first. The network and
			// SINGLE_DEBUG branches skip the effect.
			if (fighterID == self.myFighterID) {
				// 自分のモンスター移動選択
				StageFighterField field = self.stage.GetFighterField (fighterID);
				List<Vector3> worldPositions = new List<Vector3> ();
				for (int i = 0 ; i < log.fighters[0].cards.Count ; i ++) {
					StageCardManager cardMan = field.GetStageCardManager (log.fighters[0].cards[i].state.position);
					worldPositions.Add (cardMan.transform.position);
				}
				self.RequestState<StateWaitForDisplaySkill> ().Start (DisplayEffect.SkillType.Move, worldPositions,
					delegate () {
						// After the effect, each card plays the LaunchAbility one-shot before the
						// move selection starts.
						for (int i = 0 ; i < log.fighters[0].cards.Count ; i ++) {
							StageCardManager cardMan = field.GetStageCardManager (log.fighters[0].cards[i].state.position);
							cardMan.PlayOneshotEffect (StageCard.OneshotEffect.LaunchAbility, log.fighters[0].cards[i].uniqueID);
						}
						self.RequestState<StateSelectMonsterMoveCard> ().SetCards (self.engine.GetFighter (fighterID), cards);
					});
			} else if (self.isNetworkVs) {
				// 相手のモンスター移動選択
				self.RequestState<StateSelectMonsterMoveNetwork> ();

			} else if (self.mode == Mode.SINGLE_DEBUG) {
				// モンスター移動選択（シングルスタンドアロン用）
				self.RequestState<StateSelectMonsterMoveCard> ().SetCards (self.engine.GetFighter (fighterID), cards);

			} else {
				// AIのモンスター移動選択
				StageFighterField field = self.stage.GetFighterField (fighterID);
				List<Vector3> worldPositions = new List<Vector3> ();
				for (int i = 0 ; i < log.fighters[0].cards.Count ; i ++) {
					StageCardManager cardMan = field.GetStageCardManager (log.fighters[0].cards[i].state.position);
					worldPositions.Add (cardMan.transform.position);
				}
				self.RequestState<StateWaitForDisplaySkill> ().Start (DisplayEffect.SkillType.Move, worldPositions,
					delegate () {
						for (int i = 0 ; i < log.fighters[0].cards.Count ; i ++) {
							StageCardManager cardMan = field.GetStageCardManager (log.fighters[0].cards[i].state.position);
							cardMan.PlayOneshotEffect (StageCard.OneshotEffect.LaunchAbility, log.fighters[0].cards[i].uniqueID);
						}
						// In this branch the AI is asked only after the effect finishes, in the
						// callback.
						self.GetAI (fighterID).SelectMonsterMove (log, cards);
						self.RequestState<StateWaitForAI<StateWaitForLog>> ();
					});
			}
		}

		void Check (BF.Log log) {
			self.RequestState<StateWaitForLog> ();
		}

		void StateGameEnd (BF.Log log) {
			// Notifies the other side of this disconnect before working out the result.
			self.NotifyMyDisconnectToAnother ();
			// iWon is true when a Winner log names the local player. anotherWon is true when a
			// Winner log names any other fighter. A null fighter list makes both false.
			bool iWon = (log.fighters != null && log.fighters.Find (delegate(BF.Log.FighterLog f) {
				if (f.type == BF.Log.FighterLog.Type.Winner && f.fighterID == self.myFighterID) {
					return true;
				}
				return false;
			}) != null);
			bool anotherWon = (log.fighters != null && log.fighters.Find (delegate(BF.Log.FighterLog f) {
				if (f.type == BF.Log.FighterLog.Type.Winner && !(f.fighterID == self.myFighterID)) {
					return true;
				}
				return false;
			}) != null);
			// Win is only a default: each branch below sets both the UI type and self.result. Both
			// flags true or both false gives a draw.
			GameResultUI.Type type = GameResultUI.Type.Win;
			if (iWon && !anotherWon) {
				type = GameResultUI.Type.Win;
				self.result = Fight.Result.Win;
			} else if (!iWon && anotherWon) {
				type = GameResultUI.Type.Lose;
				self.result = Fight.Result.Lose;
			} else {
				type = GameResultUI.Type.Draw;
				self.result = Fight.Result.Draw;
			}
			// The music fades over half a second while the result sound and voice play.
			BGMManager.Instance.FadeOut (0.5f);
			// The sound and voice use only iWon, so a draw plays the lose cues.
			SEManager.Instance.Play (iWon ? "win" : "lose");
			self.PlayFighterVoice (self.myFighterID, iWon ? "Win" : "Lose");
			// The result UI opens on the NavigationChild layer, and the wait state leads on to
			// StateExit.
			GameResultUI ui = GameResultUI.Open (UIRoot.Layer.NavigationChild, type);
			self.RequestState<StateWaitForResult<StateExit>> ().SetResult (ui);
			// Runs the tutorial's Win timing last and ignores its return value.
			self.TutorialTiming (Tutorial.Timing.Win);
		}
	}
}
