/*
 * Execute turns one engine Log entry into on-screen presentation and then picks the Fight state to
 * move to next. It first disables stage dragging, writes a debug line, finds the nearest ancestor
 * that is not a CommandRoot, and applies each card snapshot in the log to the matching stage card.
 * It then notifies uiForceCloseEvent, clears the navigation text and switches on log.type. Most
 * branches start field animations, telops or display acts and request a waiting state whose type
 * argument names the state that follows, usually StateWaitForLog again. Other branches hand off to
 * a camera move, a selection state, the AI or a network dialog. A few return early or request
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BF;

public partial class Fight : StateMachineBehaviour<Fight>,
	UnityEngine.EventSystems.IPointerClickHandler,
	UnityEngine.EventSystems.IBeginDragHandler,
	UnityEngine.EventSystems.IDragHandler,
	UnityEngine.EventSystems.IEndDragHandler
{
	private partial class StateWaitForLog : Fight.State
	{
		/// <summary>
		/// Handles one log entry. Several branches test the ancestor found below rather than
		/// log.parent itself: DrawFromDeck, ChargeFromDeck, ChargeFromHand, HealFighter and
		/// SetCard. A log wrapped in CommandRoot entries still reaches those parent-specific paths.
		/// </summary>
		public void Execute(Log log)
		{
			// Stage dragging is switched off at the start of every log type, including the types
			// that request no next state.
			this.self.enableDragStage = false;
			// PlayTiming entries also print their playTimingType, so debug output can tell the
			// timings apart.
			if (log.type == Log.Type.PlayTiming)
			{
				Dbg.Log("*** " + log.type.ToString() + " " + log.playTimingType);
			}
			else
			{
				Dbg.Log("*** " + log.type.ToString());
			}

			Log parent = log.parent;
			// CommandRoot wrappers are skipped. For example, DrawFromDeck under CommandRoot,
			// CommandRoot, FightStart yields parent = FightStart. If every ancestor is a
			// CommandRoot, parent ends up null and the null checks below apply.
			while (null != parent && parent.type == Log.Type.CommandRoot)
			{
				parent = parent.parent;
			}

			if (null != parent)
			{
				Dbg.Log(" ---> parent:" + parent.type.ToString());
			}

			// Syncing needs the stage, its card table and the fighter list. If any of them is
			// null, syncing is skipped, but the switch below still runs.
			if (this.self.stage != null && this.self.stage.cards != null && log.fighters != null)
			{
				foreach (Log.FighterLog fighter in log.fighters)
				{
					// Fighter entries that carry no card list are passed over, so only entries
					// that list cards update the stage.
					if (fighter.cards == null)
					{
						continue;
					}
					foreach (Log.CardLog card in fighter.cards)
					{
						// Cards are found by uniqueID in the stage's card table. A null entry is
						// skipped rather than applied.
						Stage.Card targetCard = this.self.stage.cards[card.uniqueID];
						if (null != targetCard)
						{
							// This runs before the switch. Branches that later read stage cards,
							// such as UpdateBoost reading card.state.position, therefore see the
							// state carried by this log.
							targetCard.Apply(card);
						}
					}
				}
			}

			// Listeners of uiForceCloseEvent are notified before every branch, so the presentation
			// for this log starts with those listeners already told to close.
			this.self.uiForceCloseEvent.Invoke();
			// The navigation text is emptied for every log. Only a few branches, such as
			// SelectSoulGuard, set it again.
			this.self.navigation.text.text = null;
			// Each case either requests the next state or hands control to a callback. DoAttack,
			// DoChargeAndDraw, SelectChangeEquip and SelectDropsByAreaCapacityOver request no
			// state here. CancelSoulGuard outside a Destroy does not either.
			switch (log.type)
			{
				// Every drawn card starts its deck animation and is collected into cards. count
				// sums the card entries across all fighters. drawOne becomes true as soon as the
				// local fighter appears among the entries.
				case Log.Type.DrawFromDeck:
					{
						int count = 0;
						var cards = new List<Card>();
						bool drawOne = false;
						foreach (Log.FighterLog fighter in log.fighters)
						{
							StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);

							foreach (Log.CardLog card in fighter.cards)
							{
								field.StartDrawFromDeckAnim(card.uniqueID);
								cards.Add(card.card);
							}

							count += fighter.cards.Count;

							if (fighter.fighterID == this.self.myFighterID)
							{
								drawOne = true;
							}
						}

						// Opening-hand draws under FightStart. If the local fighter drew,
						// StateFirstDraw receives every collected card, including any drawn by the
						// other fighter. Otherwise only the animations are waited for.
						if (null != parent && parent.type == Log.Type.FightStart)
						{
							if (drawOne)
							{
								this.self.RequestState<Fight.StateFirstDraw>().Start(cards);
							}
							else
							{
								this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
							}
						}
						else if (false == drawOne)
						{
							// drawOne is false, so the local fighter is not in log.fighters.
							// anotherSide is therefore true for any non-empty list.
							bool anotherSide = this.self.myFighterID != log.fighters[0].fighterID;

							// The voice is skipped when the draw belongs to DoChargeAndDraw,
							// because the DoChargeAndDraw case plays its own ChargeAndDraw voice
							// for that parent.
							if (null == parent || parent.type != Log.Type.DoChargeAndDraw)
							{
								if (anotherSide)
								{
									this.self.PlayFighterVoice(Fighter.GetAnotherFighterID(this.self.myFighterID), "Draw");
								}
								else
								{
									this.self.PlayFighterVoice(this.self.myFighterID, "Draw");
								}
							}
							// The Draw display act is built for the other side, using the same
							// arguments as the empty-draw branch below.
							DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.Draw, anotherSide, 0.5f, false);
							// The animation wait is requested first, then the display-act state
							// whose continuation is that same animation wait. The act object is
							// attached to the second request.
							this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
							this.self.RequestState<Fight.StateWaitForDisplayAct<Fight.StateWaitForAnim<Fight.StateWaitForLog>>>().SetObject(act);
						}
						else if (count > 0)
						{
							if (null == parent || parent.type != Log.Type.DoChargeAndDraw)
							{
								// Here the local fighter is among the entries, but the side is
								// taken from the first entry only. For example, entries [F2, F1]
								// with the local fighter F1 give anotherSide = true, so the other
								// fighter's voice plays.
								bool anotherSide = this.self.myFighterID != log.fighters[0].fighterID;
								if (anotherSide)
								{
									this.self.PlayFighterVoice(Fighter.GetAnotherFighterID(this.self.myFighterID), "Draw");
								}
								else
								{
									this.self.PlayFighterVoice(this.self.myFighterID, "Draw");
								}
							}
							// StateDraw receives the collected cards for the draw presentation,
							// instead of the plain animation wait.
							this.self.RequestState<Fight.StateDraw>().Set(cards);
						}
						else
						{
							// The local fighter drew but no card entries came with the log, so no
							// deck animation started. The side comes from the engine's turn
							// fighter, and only the Draw act is shown before the animation wait.
							bool anotherSide = this.self.myFighterID != this.self.engine.turnFighterID;
							DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.Draw, anotherSide, 0.5f, false);
							this.self.RequestState<Fight.StateWaitForDisplayAct<Fight.StateWaitForAnim<Fight.StateWaitForLog>>>().SetObject(act);
						}
					}
					break;
				case Log.Type.ChargeFromDeck:
					{
						// count is assigned, not added, in each pass. It ends as the card count of
						// the last fighter entry. For example, a single entry with 2 cards gives
						// count = 2 for the telop.
						int count = 0;
						foreach (Log.FighterLog fighter in log.fighters)
						{
							StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
							// CreateUniqueIDs turns the logged cards into the id list that the
							// charge animation takes.
							field.StartChargeFromDeckAnim(this.self.CreateUniqueIDs(fighter.cards));
							count = fighter.cards.Count;
						}

						// A telop is shown only when there is a parent and it is not FightStart. A
						// null parent or a FightStart parent falls through to the plain animation
						// wait.
						if (null != parent && parent.type != Log.Type.FightStart)
						{
							//	ドローチャージの表記
							string msg = "MSG3122";
							// The message key depends on whether the first fighter entry is the
							// local fighter. Only that entry decides the key.
							if (log.fighters[0].fighterID != this.self.myFighterID)
							{
								msg = "MSG3123";
							}
							// The charged count is passed as the message's only argument.
							Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage(msg, new string[] { count.ToString() }), null );
							this.self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForAnim<Fight.StateWaitForLog>>>().SetTelop(telop);
						}
						else
						{
							this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
						}
					}
					break;
				case Log.Type.ChargeFromHand:
					{
						bool me = false;
						// idList gathers the charged ids of every fighter, the local one included.
						// It is what StateWaitForCharge receives below.
						List<int> idList = new List<int>();
						foreach (Log.FighterLog fighter in log.fighters)
						{
							idList.AddRange(this.self.CreateUniqueIDs(fighter.cards));
							// The local fighter's charge is animated by the charge-selection state
							// instead, so only the other fighters get the hand-to-gauge animation
							// here.
							me |= fighter.fighterID == this.self.myFighterID;
							if (fighter.fighterID != this.self.myFighterID)
							{
								StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
								field.StartChargeFromHandAnim(this.self.CreateUniqueIDs(fighter.cards));
							}
						}
						// With no parent there is no charge-and-draw context, so the branch only
						// waits for the animations started above.
						if (null == parent)
						{
							this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
						}
						else if (parent.type == Log.Type.DoChargeAndDraw)
						{
							// The local fighter took part in the charge, so StateWaitForCharge
							// gets the act, all charged ids and DestroyCharge as its callback.
							if (me)
							{
								DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.Charge, false, 0.5f, false);
								this.self.RequestState<Fight.StateWaitForCharge>().SetObject(act, idList, this.self.DestroyCharge);
							}
							else
							{
								// Only other fighters charged: the act is shown for the other side
								// (true) and the flow continues to the animation wait.
								DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.Charge, true, 0.5f, false);
								this.self.RequestState<Fight.StateWaitForDisplayAct<Fight.StateWaitForAnim<Fight.StateWaitForLog>>>().SetObject(act);
							}
						}
						else
						{
							// Parents other than DoChargeAndDraw only wait for the hand-to-gauge
							// animations.
							this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
						}
					}
					break;
				case Log.Type.DropCard:
					// Unlike most cases, this one tolerates a null fighter list. The hand flag and
					// the animation wait still follow.
					if (null != log.fighters)
					{
						foreach (Log.FighterLog fighter in log.fighters)
						{
							StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
							field.StartDropCardsAnim(this.self.CreateUniqueIDs(fighter.cards));
						}
					}
					// IsUpdateHand is true after this step whatever it was before. The check only
					// avoids rewriting a value that is already true.
					if (false == this.self.uiPrefab.IsUpdateHand)
					{
						this.self.uiPrefab.IsUpdateHand = true;
					}
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
					break;
				case Log.Type.SkipChargeAndDraw:
					// The caption key depends on whose turn the engine reports. With SkipTelop
					// set, no telop is opened and the flow goes straight back to StateWaitForLog.
					if (this.self.engine.turnFighterID == this.self.myFighterID)
					{
						// 自分のターンですよ
						if (false == this.self.navigation.SkipTelop)
						{
							Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3058"));
							self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(telop);
						}
						else
						{
							this.self.RequestState<Fight.StateWaitForLog>();
						}
					}
					else
					{
						// 相手のターンです
						if (false == this.self.navigation.SkipTelop)
						{
							Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3059"));
							self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(telop);
						}
						else
						{
							this.self.RequestState<Fight.StateWaitForLog>();
						}
					}
					break;
				case Log.Type.DoChargeAndDraw:
					// Only the first fighter entry's voice is played, and no next state is
					// requested in this case.
					this.self.PlayFighterVoice(log.fighters[0].fighterID, "ChargeAndDraw");
					break;
				case Log.Type.ChargeAndDraw:
					// CheckError comes before the camera move; the move then hands over to the
					// charge-and-draw handler.
					this.self.CheckError();
					// The lambda captures log, so ChargeAndDraw receives this same entry once the
					// camera move finishes.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						ChargeAndDraw(log);
					});
					break;
				case Log.Type.EndTurn:
					// Turn end needs the camera move too. Unlike the select-type logs, CheckError
					// is not called first.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						TurnEnd(log);
					});
					break;
				case Log.Type.StartTurn:
					// When TutorialTiming returns true, Execute returns without requesting a state
					// or starting TurnStart.
					if (this.self.TutorialTiming(Tutorial.Timing.BeforeStartTurn, true))
					{
						return;
					}
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						TurnStart(log);
					});
					break;
				case Log.Type.StartPhase:
					// Phase starts wait for the full camera move before StartPhase runs with this
					// log.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StartPhase(log);
					});
					break;
				case Log.Type.MainPhase:
					// Main phase presentation follows the same camera-move-then-handler pattern.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						MainPhase(log);
					});
					break;
				// A card is added to boost once per stat that rose and to boost_ng once per stat
				// that fell. For example, offense +1 with defense -1 puts the card in each list
				// once.
				case Log.Type.UpdateBoost:
					{
						// エンチャント系の表示
						// 攻撃力防御力体力の変動演出
						var boost = new BoostList();    // 純プラスエンチャントのリスト
						var boost_ng = new BoostList(); // 純マイナスエンチャントのリスト
											// 特殊効果のあるエンチャントは別集計
						var boosts = new List<BoostList>();
						foreach (Log.FighterLog fighterLog in log.fighters)
						{
							// Only Skill-type fighter entries carry the skills read below. All
							// other entries are ignored.
							if (fighterLog.type != Log.FighterLog.Type.Skill)
							{
								continue;
							}
							foreach (var skill in fighterLog.skills)
							{
								// The stage card is found through the skill owner's uniqueID, so
								// effects follow the stage object rather than the engine card.
								var card = this.self.stage.cards[skill.owner.uniqueID];
								// Enchants whose skill asset names a boost effect are grouped per
								// skill and skip the stat classification entirely.
								if (!string.IsNullOrEmpty(skill.enchant.skill.data.asset.boostName))
								{
									// 特殊効果を探す
									var targetBoostList = boosts.Find((item) => item.skill == skill.enchant.skill);
									if (targetBoostList == null)
									{
										// なかったので追加
										targetBoostList = new BoostList();
										targetBoostList.skill = skill.enchant.skill;
										boosts.Add(targetBoostList);
									}

									targetBoostList.cards.Add(card);
									continue;
								}

								// Offense, defense and strike are checked independently. A zero
								// change adds the card to neither list.
								if (skill.boost.offense > 0)
								{
									boost.cards.Add(card);
								}
								else if (skill.boost.offense < 0)
								{
									boost_ng.cards.Add(card);
								}
								if (skill.boost.defense > 0)
								{
									boost.cards.Add(card);
								}
								else if (skill.boost.defense < 0)
								{
									boost_ng.cards.Add(card);
								}

								if (skill.boost.strike > 0)
								{
									boost.cards.Add(card);
								}
								else if (skill.boost.strike < 0)
								{
									boost_ng.cards.Add(card);
								}
							}
						}

						// 両プレイヤーから見えるように
						foreach (var card in new HashSet<Card>(boost.cards))
						{
							// The power-up effect is played once per card on both fighter fields,
							// so the change is visible from either side of the board.
							foreach (Fighter.ID id in Fighter.IDs)
							{
								// The HashSet makes the effect play once per card. A card with
								// offense +2 and strike +1 sits twice in boost.cards but gets one
								// power-up per field.
								StageFighterField field = this.self.stage.GetFighterField(id);
								field.PlayPowerUpEffect(card.uniqueID);
							}
						}
						StageFighterField myField = this.self.stage.GetFighterField(this.self.myFighterID);
						// The other field is F2 when the local fighter is F1, and F1 otherwise.
						StageFighterField anotherField = this.self.stage.GetFighterField(this.self.myFighterID == Fighter.ID.F1 ? Fighter.ID.F2 : Fighter.ID.F1);

						// 各カードにエフェクトを出す
						foreach (var item in boosts)
						{
							// Each group spawns its prefab from the skill asset's boostName.
							var assetName = item.skill.data.asset.boostName;
							foreach (var card in item.cards)
							{
								// Special boost effects are placed on the card owner's field, using
								// the card's current position.
								StageFighterField field = card.fighter.fighterID == this.self.myFighterID ? myField : anotherField;
								// A boostName of Foo gives the path Effect/Prefabs/FooNode.prefab.
								var path = string.Format("Effect/Prefabs/{0}Node.prefab", assetName);
								// If the field has no manager for the card's position, a warning
								// is logged and that card gets no effect.
								var manager = field.GetStageCardManager(card.state.position);
								if (manager == null)
								{
									Dbg.Warning("pos is null!");
								}
								else
								{
									// The node is created under the manager's transform. Its pos
									// is set only when creation returns a node.
									var node = FlowNodePlayer.CreateABAsset(path, this.self, this.self.stage.gameObject, manager.transform, null);
									if (node != null)
									{
										node.pos = card.state.position;
									}
								}
							}
						}

						// 戦闘予測の計算
						if (BattleCompare.IsInstance)
						{
							// The battle prediction is refreshed only while a BattleCompare
							// instance exists. It is rebuilt from stage cards, which already carry
							// this log's state.
							var attackCards = new List<Card>();
							var defenceCards = new List<Card>();
							foreach (var id in BattleCompare.instance.attackerIDs)
							{
								Stage.Card card = this.self.stage.cards[id];
								attackCards.Add(card);
							}
							foreach (var id in BattleCompare.instance.defecnderIDs)
							{
								Stage.Card card = this.self.stage.cards[id];
								defenceCards.Add(card);
							}
							// Offense and strike are computed over all attacking cards together.
							var attackF1 = this.self.engine.CalcOffense(attackCards);
							var strikeF1 = this.self.engine.CalcStrike(attackCards);
							//	防御は1体目だけ
							var defenseF2Cards = new List<Card>();
							if (defenceCards.Count > 0)
							{
								// With two defenders, only defenceCards[0] feeds the defense
								// value. With none, defenseF2 stays 0 and the slot shows -1.
								defenseF2Cards.Add(defenceCards[0]);
							}
							var defenseF2 = defenseF2Cards.Count <= 0 ? 0 : this.self.engine.CalcDefense(defenseF2Cards[0]);
							// The attacker always fills its own side's slot. A missing defender,
							// or a defender that is not a Monster, shows -1, which means no number
							// is displayed.
							if (BattleCompare.instance.attackerIsMe)
							{
								// The local attacker goes into the F1 slot with its strike value.
								// The defender's slot never shows a strike (-1).
								BattleCompare.instance.SetNumF1(attackF1, true, strikeF1);
								if (defenseF2Cards.Count <= 0)
								{
									BattleCompare.instance.SetNumF2(-1, false, -1);
								}
								else if (defenseF2Cards[0].type == BF.Data.Card.Type.Monster)
								{
									// Only a Monster defender shows its defense number.
									BattleCompare.instance.SetNumF2(defenseF2, false, -1);
								}
								else
								{
									BattleCompare.instance.SetNumF2(-1, false, -1);
								}
							}
							//	対称にする
							else
							{
								// The same values are mirrored when the attacker is not local, so
								// the attack lands in F2 and the defense in F1.
								BattleCompare.instance.SetNumF2(attackF1, true, strikeF1);
								if (defenseF2Cards.Count <= 0)
								{
									BattleCompare.instance.SetNumF1(-1, false, -1);
								}
								else if (defenseF2Cards[0].type == BF.Data.Card.Type.Monster)
								{
									BattleCompare.instance.SetNumF1(defenseF2, false, -1);
								}
								else
								{
									BattleCompare.instance.SetNumF1(-1, false, -1);
								}
							}
						}
					}
					break;
				case Log.Type.SelectEvokedAutoSkill:
					// As with ChargeAndDraw, CheckError runs before the camera move, then
					// StartPlayTimingNew takes this log.
					this.self.CheckError();
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StartPlayTimingNew(log);
					});
					break;
				case Log.Type.SelectAction:
					// SelectAction follows the same check-then-camera pattern, handing the log to
					// StartPlayTiming.
					this.self.CheckError();
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StartPlayTiming(log);
					});
					break;
				case Log.Type.SelectCounter:
					// A counter window waits for the camera and then WaitPlayTimingCounter.
					this.self.CheckError();
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						WaitPlayTimingCounter(log);
					});
					break;
				case Log.Type.DoCounter:
					// DoCounter skips CheckError and closes the play timing through
					// EndPlayTimingNew after the camera move.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						EndPlayTimingNew(log);
					});
					break;
				case Log.Type.Call:
					{
						// IDを受け取って表記
						Fighter.ID fighterID = log.fighters[0].fighterID;
						// The buddy flag chooses both the voice name and the text type. The first
						// fighter entry is the one calling.
						this.self.PlayFighterVoice(fighterID, log.buddy ? "BuddyCall" : "Call");
						Dbg.Log("コール宣言:" + log.fighters[0].cards[0].card.name);
						if (fighterID == this.self.myFighterID)
						{
							// The act's side flag is false for the local fighter and true for the
							// other fighter. Both paths then wait for the act and return to
							// StateWaitForLog.
							var act = DisplayAct.Create(UIRoot.Layer.Normal, log.buddy ? DisplayAct.TextType.BuddyCall : DisplayAct.TextType.Call, false);
							this.self.RequestState<Fight.StateWaitForDisplayAct<Fight.StateWaitForLog>>().SetObject(act);
						}
						else
						{
							var act = DisplayAct.Create(UIRoot.Layer.Normal, log.buddy ? DisplayAct.TextType.BuddyCall : DisplayAct.TextType.Call, true);
							this.self.RequestState<Fight.StateWaitForDisplayAct<Fight.StateWaitForLog>>().SetObject(act);
						}
					}
					break;
				case Log.Type.DoCall:
					// IDを受け取って表記
					Dbg.Log("コール実行:" + log.fighters[0].cards[0].card.name);
					if (log.fighters[0].fighterID == this.self.myFighterID)
					{
						// cardlist holds the ids whose hand animation StateWaitForHandAnim waits
						// on. Its continuation returns log.children[0], so this entry needs a
						// first child.
						var cardlist = new List<int>();
						if (log.buddy)
						{
							//	自分(バディ空いている可能性はない)
							var stageField = this.self.stage.GetFighterField(this.self.myFighterID);
							// For a buddy call, the first Buddy-position card other than the
							// called card is taken, and the loop stops there. For example, buddy
							// ids [12, 7] with called card 7 give cardlist [12].
							var cards = stageField.GetCards(BF.Stage.Position.Buddy);
							foreach (var cardID in cards)
							{
								if (cardID != log.fighters[0].cards[0].uniqueID)
								{
									cardlist.Add(cardID);
									break;
								}
							}
						}
						else
						{
							// A normal call animates the called card itself.
							cardlist.Add(log.fighters[0].cards[0].uniqueID);
						}
						this.self.RequestState<Fight.StateWaitForHandAnim>().Start(cardlist, (List<int> uniqueIDList) => { return log.children[0]; });
					}
					else
					{
						var stageField = this.self.stage.GetFighterField(log.fighters[0].fighterID);
						// For the other fighter, only monster positions get the vanish step. Other
						// positions go straight to StateWaitForLog.
						if (BF.Stage.monsterPositions.Contains(log.fighters[0].cards[0].card.state.position))
						{
							var manager = stageField.GetStageCardManager(log.fighters[0].cards[0].card.state.position);
							if (manager != null)
							{
								var hiddenIDs = new List<int>();
								//	モンスターベースのみで対応
								foreach (var card in manager.cards)
								{
									// Every card in the manager except the called one is hidden
									// and recorded for the Vanish effect.
									if (log.fighters[0].cards[0].uniqueID != card)
									{
										manager.SetMonsterVisible(false, card);
										hiddenIDs.Add(card);
									}
								}
								if (null != hiddenIDs && hiddenIDs.Count > 0)
								{
									// The Vanish effect runs on the hidden ids and then continues
									// with log.children[0]. The break leaves the switch, so the
									// StateWaitForLog request below is skipped.
									this.self.RequestState<Fight.StateWaitOneShotEffect>().Start(StageCard.OneshotEffect.Vanish, manager, hiddenIDs, (object obj_) => { return log.children[0]; });
									break;
								}
							}
						}
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.SelectDropsByMonsterSizeOver:
					// Overflowing monster size is checked for errors and then handled after the
					// camera move.
					this.self.CheckError();
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						SelectDropsByMonsterSizeOver(log);
					});
					break;
				case Log.Type.SetCard:

					// カードのバックをランダムに選ぶときと
					// 決まっているときがある
					// インスタンスにはバックの情報が入っていないので
					if (null != parent && parent.type == Log.Type.DoCall)
					{
						// A SetCard under DoCall is handed to StateCall with the DoCall parent,
						// and Execute returns without starting the set-card animations below.
						this.self.RequestState<Fight.StateCall>().Start(parent);
						return;
					}

					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						foreach (Log.CardLog card in fighter.cards)
						{
							// Each card is set at the position recorded in its log snapshot.
							field.StartSetCardAnim(card.state.position, card.uniqueID, StageCard.AppearType.Normal, null, true);
						}
					}

					// Status panels and the phase display are hidden while cards are set, and shown
					// again once they are set.
					CardStatusInfo.SetVisibleAll(false);
					this.self.displayPhase.SetVisible(false);

					// PinchNew runs as the callback after the set-card animations finish, still
					// with this log.
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>().SetCallback(() =>
					{
						PinchNew(log);
					});
					break;
				case Log.Type.AttackPhase:
					// The attack phase presentation starts after the camera move.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						AttackPhase(log);
					});
					break;
				case Log.Type.AttackPhaseAttack:
					// A tutorial hook may take over here. Execute then returns before CheckError
					// and before any selection state.
					if (this.self.TutorialTiming(Tutorial.Timing.StartAttackPhaseAttack, true))
					{
						return;
					}
					this.self.CheckError();
					// Routing pattern shared by the attack and confirm cases: the turn fighter
					// being local opens local selection, network play waits on the remote side,
					// SINGLE_DEBUG opens local selection for the other side too, and otherwise the
					// AI is asked.
					if (this.self.engine.turnFighterID == this.self.myFighterID)
					{
						this.self.navigation.SetLabel("MSG3027");
						this.self.RequestState<Fight.StateSelectAttack>();
					}
					else if (this.self.isNetworkVs)
					{
						//	相手のフェイズ
						this.self.navigation.SetLabel("MSG3028");
						this.self.RequestState<Fight.StateSelectAttackNetwork>();
					}
					else if (this.self.mode == Mode.SINGLE_DEBUG)
					{
						this.self.navigation.SetLabel("MSG9005");
						this.self.RequestState<Fight.StateSelectAttack>();
					}
					else
					{
						this.self.navigation.SetLabel("MSG3028");
						// The AI is given the log before StateWaitForAI is requested.
						this.self.GetAI(this.self.engine.turnFighterID).AttackPhaseAttack(log);
						this.self.RequestState<Fight.StateWaitForAI<Fight.StateWaitForLog>>();
					}
					break;
				case Log.Type.FinalPhaseAttack:
					{
						this.self.CheckError();
						// FinalPhaseAttack uses the same routing and the same labels as
						// AttackPhaseAttack. Only the AI method differs.
						if (this.self.engine.turnFighterID == this.self.myFighterID)
						{
							this.self.navigation.SetLabel("MSG3027");
							this.self.RequestState<Fight.StateSelectAttack>();
						}
						else if (this.self.isNetworkVs)
						{
							//	相手のフェイズ
							this.self.navigation.SetLabel("MSG3028");
							this.self.RequestState<Fight.StateSelectAttackNetwork>();
						}
						else if (this.self.mode == Mode.SINGLE_DEBUG)
						{
							this.self.navigation.SetLabel("MSG9005");
							this.self.RequestState<Fight.StateSelectAttack>();
						}
						else
						{
							this.self.navigation.SetLabel("MSG3028");
							this.self.GetAI(this.self.engine.turnFighterID).FinalPhaseAttack(log);
							this.self.RequestState<Fight.StateWaitForAI<Fight.StateWaitForLog>>();
						}
					}
					break;
				case Log.Type.ConfirmEndAttackPhase:
					{
						this.self.CheckError();
						Engine engine = this.self.engine;
						Fighter.ID turnPlayerID = engine.turnFighterID;
						// When it is the local fighter's turn, the attack phase ends without
						// asking.
						if (turnPlayerID == this.self.myFighterID)
						{
							// フェイズ終了しますか
							if (this.self.isNetworkVs)
							{
								//	自分のフェイズ終了を送信する
								StateYesNoDialogNetwork.Message message = new StateYesNoDialogNetwork.Message();
								message.flag = 1;
								// In network play the end-of-phase message, carrying flag 1, is
								// sent before the engine ends the phase locally.
								PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(message));
							}
							//	ネットで送信後なので誤差なし
							this.self.engine.EndAttackPhase(true);
							this.self.RequestState<Fight.StateWaitForLog>();
						}
						else if (this.self.isNetworkVs)
						{
							//	相手のフェイズ
							this.self.RequestState<Fight.StateYesNoDialogNetwork>().Start(this.self.EndAttackPhase);
						}
						else if (this.self.mode == Fight.Mode.SINGLE_DEBUG)
						{
							// In SINGLE_DEBUG the other side's attack phase also ends at once.
							this.self.engine.EndAttackPhase(true);
							this.self.RequestState<Fight.StateWaitForLog>();
						}
						else
						{
							this.self.GetAI(this.self.engine.turnFighterID).ConfirmEndAttackPhase(log);
							this.self.RequestState<Fight.StateWaitForAI<Fight.StateWaitForLog>>();
						}
					}
					break;
				case Log.Type.Attack:
					// A declared attack waits for the camera and then StartAttackPhase.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StartAttackPhase(log);
					});
					break;
				case Log.Type.DoAttack:
					// DoAttack only records ids for the battle prediction and requests no next
					// state.
					if (BattleCompare.IsInstance)
					{
						bool attackerIsMe = false;
						var offCardIDs = new List<int>();
						var defCardIDs = new List<int>();
						foreach (var fighter in log.fighters)
						{
							if (fighter.type == BF.Log.FighterLog.Type.Attack)
							{
								foreach (var card in fighter.cards)
								{
									offCardIDs.Add(card.uniqueID);
									// attackerIsMe is overwritten per attacking card, so the last
									// attacking card's owner decides it.
									attackerIsMe = card.card.fighter.fighterID == this.self.myFighterID;
								}
							}
							if (fighter.type == BF.Log.FighterLog.Type.Defence)
							{
								foreach (var card in fighter.cards)
								{
									defCardIDs.Add(card.uniqueID);
								}
							}
						}
						BattleCompare.instance.SetData(offCardIDs, defCardIDs, attackerIsMe);
					}
					break;
				case Log.Type.AttackHit:
					//	エフェクト待機なしで
					{
						// The turn fighter's selection visuals are finished immediately, without
						// waiting for an effect, before StateDoAttack.
						StageFighterField field = this.self.stage.GetFighterField(this.self.engine.turnFighterID);
						field.FinishSelectAnim();
						field.FinishSelectAttackEffect();
					}
					this.self.RequestState<Fight.StateDoAttack>();
					break;
				case Log.Type.DamageFighter:
				case Log.Type.PayLife:
					// -1 means the side had no entry. Entries for the same side are summed, for
					// example lives 2 and 3 give 5. An entry with life 0 gives 0, which still adds
					// a message part.
					int damageToMe = -1;
					int damageToAnother = -1;
					foreach (Log.FighterLog fighter in log.fighters)
					{
						if (fighter.fighterID == this.self.myFighterID)
						{
							damageToMe = (damageToMe < 0) ? fighter.life : (damageToMe + fighter.life);
						}
						else
						{
							damageToAnother = (damageToAnother < 0) ? fighter.life : (damageToAnother + fighter.life);
						}
					}

					string damageMessage = string.Empty;
					// Damage and life payment use different message keys. The per-side rule for
					// which parts appear is the same.
					if (log.type != BF.Log.Type.PayLife)
					{
						if (0 <= damageToMe)
						{
							damageMessage += MessageManager.Instance.GetMessage("MSG3076", new string[] { damageToMe.ToString() });
						}
						if (0 <= damageToAnother)
						{
							damageMessage += MessageManager.Instance.GetMessage("MSG3077", new string[] { damageToAnother.ToString() });
						}
					}
					else
					{
						if (0 <= damageToMe)
						{
							damageMessage += MessageManager.Instance.GetMessage("MSG3126", new string[] { damageToMe.ToString() });
						}
						if (0 <= damageToAnother)
						{
							damageMessage += MessageManager.Instance.GetMessage("MSG3127", new string[] { damageToAnother.ToString() });
						}
					}

					// 攻撃
					StageFighterField currentField = this.self.stage.GetFighterField(this.self.engine.turnFighterID);
					// The turn fighter's selection visuals are finished for both damage and life
					// payment.
					currentField.FinishSelectAnim();
					currentField.FinishSelectAttackEffect();

					

					// With a play effect attached, StatePlayEffect receives the damage text and
					// OpenDamageTelop. The break skips the voices, life animations, prediction
					// close and telop below.
					if (null != log.playEffect)
					{
						//	１プレイヤーが発動ブロック
						this.self.RequestState<Fight.StatePlayEffect>().Start(log.playEffect, log, null, true, damageMessage, this.self.OpenDamageTelop);
						break;
					}

					if (log.type == Log.Type.DamageFighter)
					{
						if (0 < damageToMe)
						{
							// A damage of 1 to 4 plays Damage1, and 5 or more plays Damage2.
							// Voices play only for DamageFighter, not PayLife.
							this.self.PlayFighterVoice(this.self.myFighterID, damageToMe < 5 ? "Damage1" : "Damage2");
						}
						if (0 < damageToAnother)
						{
							this.self.PlayFighterVoice(Fighter.GetAnotherFighterID(this.self.myFighterID), damageToAnother < 5 ? "Damage1" : "Damage2");
						}
					}

					// ライフの点滅
					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// Each entry drives its own life animation with that entry's value, not
						// the per-side sum.
						field.StartDamageFighter(fighter.life);
					}

					if (BattleCompare.IsInstance)
					{
						// The battle prediction is closed once the damage is shown.
						BattleCompare.instance.Close();
					}

					Telop lifeTelop = Telop.Open(UIRoot.Layer.Normal, damageMessage);
					// StateWaitLifeAnim receives the telop built from the combined message.
					this.self.RequestState<Fight.StateWaitLifeAnim>().Start(lifeTelop);
					break;
				case Log.Type.HealFighter:
					int healToMe = -1;
					int healToAnother = -1;
					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// The heal animation starts in the same pass that sums the per-side
						// values. The same -1 rule as damage applies.
						field.StartHealFighter(fighter.life);

						if (fighter.fighterID == this.self.myFighterID)
						{
							healToMe = (healToMe < 0) ? fighter.life : (healToMe + fighter.life);
						}
						else
						{
							healToAnother = (healToAnother < 0) ? fighter.life : (healToAnother + fighter.life);
						}
					}

					string healMessage = string.Empty;
					if (null != parent && parent.type == Log.Type.BuddyGift)
					{
						// A heal under BuddyGift gets an extra leading message before the per-side
						// parts.
						healMessage += MessageManager.Instance.GetMessage("MSG3078");
					}
					if (0 <= healToMe)
					{
						healMessage += MessageManager.Instance.GetMessage("MSG3079", new string[] { healToMe.ToString() });
					}
					if (0 <= healToAnother)
					{
						healMessage += MessageManager.Instance.GetMessage("MSG3080", new string[] { healToAnother.ToString() });
					}
					Telop healTelop = Telop.Open(UIRoot.Layer.Normal, healMessage);
					this.self.RequestState<Fight.StateWaitLifeAnim>().Start(healTelop);
					break;
				case Log.Type.Destroy:
					// Field card destruction is handled entirely by StateDestroyFieldCard.
					this.self.RequestState<Fight.StateDestroyFieldCard>();
					break;
				case Log.Type.AttackFailed:
					{
						// The turn fighter's selection visuals end and the prediction closes
						// before the reason is checked.
						StageFighterField field = this.self.stage.GetFighterField(this.self.engine.turnFighterID);
						field.FinishSelectAnim();
						field.FinishSelectAttackEffect();
					}
					if (BattleCompare.IsInstance)
					{
						BattleCompare.instance.Close();
					}
					string failedMessage = "MSG3034";
					switch (log.attackFailedReason)
					{
						case Log.AttackFailedReason.Invalidated:
						case Log.AttackFailedReason.NoAttackers:
							// Invalidated and NoAttackers show no caption. The return leaves
							// Execute directly after requesting StateWaitForLog.
							this.self.RequestState<Fight.StateWaitForLog>();
							return;
						case Log.AttackFailedReason.NoDefenders:
							// NoDefenders swaps the default key. Any other reason keeps the
							// default key.
							failedMessage = "MSG3131";
							break;
						default:
							break;
					}// end switch
					Telop failedTelop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage(failedMessage));
					this.self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(failedTelop);
					break;
				case Log.Type.AttackMiss:
					{
						//	地味なミスにかわす
						StageFighterField field = this.self.stage.GetFighterField(this.self.engine.turnFighterID);
						field.FinishSelectAnim();
						field.FinishSelectAttackEffect();
					}
					if (BattleCompare.IsInstance)
					{
						BattleCompare.instance.Close();
					}
					if (!this.self.navigation.SkipTelop)
					{
						Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3034"));
						self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(telop);
					}
					else
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.AttackInvalidated:
					{
						//	地味なミスにかわす
						StageFighterField field = this.self.stage.GetFighterField(this.self.engine.turnFighterID);
						field.FinishSelectAnim();
						field.FinishSelectAttackEffect();
					}
					if (BattleCompare.IsInstance)
					{
						BattleCompare.instance.Close();
					}
					Telop missTelop = null;
					if (!this.self.navigation.SkipTelop)
					{
						missTelop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3081"));
					}

					// missTelop may be null when captions are skipped. StateWaitForTelop then goes
					// on with the next log at once.
					this.self.RequestState<Fight.StateWaitForTelop>().Start(missTelop, () =>
					{
					});
					break;

				case Log.Type.FinalPhase:

					// The final phase is closed through CloseAttackPhase after the camera move.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						CloseAttackPhase(log);
					});
					break;
				case Log.Type.ConfirmEndFinalPhase:
					this.self.CheckError();
					if (this.self.engine.turnFighterID == this.self.myFighterID)
					{
						// フェイズ終了しますか
						this.self.RequestState<Fight.StateYesNoDialog>().Start(MessageManager.Instance.GetMessage("MSG5061"), this.self.DoEndFinalPhase);
					}
					else if (this.self.isNetworkVs)
					{
						//	相手のフェイズ
						this.self.RequestState<Fight.StateYesNoDialogNetwork>().Start(this.self.EndFinalPhase);
					}
					else if (this.self.mode == Fight.Mode.SINGLE_DEBUG)
					{
						// SINGLE_DEBUG shows the same dialog with a debug key for the other side.
						this.self.RequestState<Fight.StateYesNoDialog>().Start(MessageManager.Instance.GetMessage("MSG9022"), this.self.DoEndFinalPhase);
					}
					else
					{
						this.self.GetAI(this.self.engine.turnFighterID).ConfirmEndFinalPhase(log);
						this.self.RequestState<Fight.StateWaitForAI<Fight.StateWaitForLog>>();
					}
					// Card status is checked on both fields after whichever routing branch ran.
					foreach (Fighter.ID id in Fighter.IDs)
					{
						StageFighterField field = this.self.stage.GetFighterField(id);
						field.CheckCardStatus();
					}
					break;
				case Log.Type.Cast:
					{
						var fighterID = log.fighters[0].fighterID;
						// IDを受け取って表記
						bool isCounterCast = false;
						// isCounterCast becomes true if any skill of any cast card has the
						// CounterCast usage. The inner break only ends that card's scan.
						foreach (Log.CardLog card in log.fighters[0].cards)
						{
							foreach (Skill skill in card.card.skills)
							{
								// Skills without data are skipped rather than read.
								if (skill.data == null)
								{
									continue;
								}
								if (skill.data.usage == BF.Data.Skill.Usage.CounterCast)
								{
									isCounterCast = true;
									break;
								}
							}
						}
						DisplayAct.TextType textType = isCounterCast ? DisplayAct.TextType.SynchroCast : DisplayAct.TextType.OperationSkill;
						this.self.PlayFighterVoice(fighterID, "Cast");
						if (fighterID == this.self.myFighterID)
						{
							DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal, textType, false);
							// The local cast continues through DoCast after the act, and the other
							// fighter's cast through AnotherDoCast.
							this.self.RequestState<Fight.StateWaitForDisplayAct>().SetObject(act, this.self.DoCast);
						}
						else
						{
							DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal, textType, true);
							this.self.RequestState<Fight.StateWaitForDisplayAct>().SetObject(act, this.self.AnotherDoCast);
						}
					}
					break;
				case Log.Type.DoCast:
					//	モンスター召喚演出
					foreach (Fighter.ID id in Fighter.IDs)
					{
						StageFighterField field = this.self.stage.GetFighterField(id);
						field.CheckCardStatus();
					}


					// IDを受け取って表記
					Fighter.ID castFighterID = log.fighters[0].fighterID;
					if (castFighterID == this.self.myFighterID)
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					else
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.Equip:
					{
						// IDを受け取って表記
						var fighterID = log.fighters[0].fighterID;
						// The equip voice plays for the first fighter entry. The act's side flag
						// follows whether that fighter is local.
						this.self.PlayFighterVoice(fighterID, "Equip");
						if (fighterID == this.self.myFighterID)
						{
							DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.Equip, false);
							this.self.RequestState<Fight.StateWaitForDisplayAct<Fight.StateWaitForLog>>().SetObject(act);
						}
						else
						{
							DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.Equip, true);
							this.self.RequestState<Fight.StateWaitForDisplayAct<Fight.StateWaitForLog>>().SetObject(act);
						}
					}
					break;
				case Log.Type.DoEquip:

					//	モンスター召喚演出
					foreach (Fighter.ID id in Fighter.IDs)
					{
						StageFighterField field = this.self.stage.GetFighterField(id);
						field.CheckCardStatus();
					}


					// IDを受け取って表記
					Fighter.ID equipFighterID = log.fighters[0].fighterID;
					if (equipFighterID == this.self.myFighterID)
					{
						// The local equip animates its first card from the hand and continues with
						// log.children[0].
						List<int> equipCardList = new List<int>();
						equipCardList.Add(log.fighters[0].cards[0].uniqueID);
						this.self.RequestState<Fight.StateWaitForHandAnim>().Start(equipCardList, (List<int> uniqueIDList) => { return log.children[0]; });
					}
					else
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.Launch:
					{
						// IDを受け取って表記
						Fighter.ID fighterID = log.fighters[0].fighterID;
						// A local launch shows no act. Only the other fighter's launch gets the
						// OperationSkill act.
						if (fighterID == this.self.myFighterID)
						{
							this.self.RequestState<Fight.StateWaitForLog>();
						}
						else
						{
							DisplayAct act = DisplayAct.Create(UIRoot.Layer.Normal,DisplayAct.TextType.OperationSkill, true);
							this.self.RequestState<Fight.StateWaitForDisplayAct<Fight.StateWaitForLog>>().SetObject(act);
						}
					}
					break;
				case Log.Type.DoLaunch:

					//	モンスター召喚演出
					foreach (Fighter.ID id in Fighter.IDs)
					{
						StageFighterField field = this.self.stage.GetFighterField(id);
						field.CheckCardStatus();
					}


					// IDを受け取って表記
					Fighter.ID launchFighterID = log.fighters[0].fighterID;
					if (launchFighterID == this.self.myFighterID)
					{
						//	残り効果を待っても意味がないでしょう
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					else
					{
						//	残り効果を待っても意味がないでしょう
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.SelectEffectActionAndTargets:
					// A tutorial hook may take over here. Execute then returns before CheckError
					// and before reading the fighter entry.
					if (this.self.TutorialTiming(Tutorial.Timing.SelectEffectActionAndTargets, true))
					{
						return;
					}
					this.self.CheckError();
					Fighter.ID fighterIDOfSelectTarget = log.fighters[0].fighterID;
					Engine.EffectWork effectWorkOfSelect = log.fighters[0].effectWork;
					// The first skill of the first entry supplies the card whose effect is being
					// resolved.
					Skill skillOfSelect = log.fighters[0].skills[0];
					Card cardOfSelect = skillOfSelect.owner;
					if (fighterIDOfSelectTarget == this.self.myFighterID)
					{
						// アクション選択をしなければ解決を受け付けない
						self.SelectEffectActionAndTargets(fighterIDOfSelectTarget, cardOfSelect, effectWorkOfSelect);
					}
					else if (this.self.isNetworkVs)
					{
						// The other networked fighter's choice is awaited in
						// StatePlayTimingNetwork with the same effect work.
						this.self.RequestState<Fight.StatePlayTimingNetwork>().SelectEffectActionAndTargets(effectWorkOfSelect);
					}
					else if (this.self.mode == Mode.SINGLE_DEBUG)
					{
						self.SelectEffectActionAndTargets(fighterIDOfSelectTarget, cardOfSelect, effectWorkOfSelect);
					}
					else
					{
						this.self.GetAI(fighterIDOfSelectTarget).SelectEffectActionAndTargets(log, effectWorkOfSelect);
						this.self.RequestState<Fight.StateWaitForAI<Fight.StateWaitForLog>>();
					}
					break;

				case Log.Type.SelectMultiAttack:
					this.self.CheckError();
					// Multi-attack selection starts after the camera move.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StartSelectMultiAttack(log);
					});
					break;
				case Log.Type.SelectPenetrate:
					this.self.CheckError();
					// Penetrate selection follows the same check-then-camera pattern.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StartSelectPenetrate(log);
					});
					break;
				case Log.Type.SelectCounterAttack:
					this.self.CheckError();
					// Counter-attack selection follows the same check-then-camera pattern.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StartCounterAttack(log);
					});
					break;
				case Log.Type.SelectMonsterMove:
					this.self.CheckError();
					// Monster move selection follows the same check-then-camera pattern.
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StartSelectMonsterMove(log);
					});
					break;
					case Log.Type.DoMonsterMove:
					foreach(Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// The flag passed is true when the moving cards belong to the turn
						// fighter.
						bool anotherSide = this.self.engine.turnFighterID == fighter.fighterID;
						field.StartMonsterMoveAnim(this.self.CreateUniqueIDs(fighter.cards), anotherSide);
					}
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
					break;
				case Log.Type.StartMonsterMove:
					{
						// The start of a monster move has no presentation and only continues.
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.EndMonsterMove:
					// Status is rechecked on both fields before the end caption, or before
					// continuing when SkipTelop is set.
					foreach (Fighter.ID id in Fighter.IDs)
					{
						StageFighterField field = this.self.stage.GetFighterField(id);
						field.CheckCardStatus();
					}
					if (false == this.self.navigation.SkipTelop)
					{
						Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3096"));
						self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(telop);
					}
					else
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.SelectSoulGuard:
					this.self.CheckError();
					// The Default entry names the defender and the card being destroyed, and the
					// Soul entry lists the candidates. Without a Default entry, the defender stays
					// F1 and destroyCard stays null.
					Fighter.ID defendingFighterID = Fighter.ID.F1;
					Card destroyCard = null;
					List<Card> defenseCards = null;
					foreach (var fighterLog in log.fighters)
					{
						if (BF.Log.FighterLog.Type.Default == fighterLog.type)
						{
							defendingFighterID = fighterLog.fighterID;
							destroyCard = fighterLog.cards[0].card;
						}
						else if (BF.Log.FighterLog.Type.Soul == fighterLog.type)
						{
							defenseCards = this.self.CreateCards(fighterLog.cards);
						}
					}


					bool requestSoulGuard = false;
					if (defendingFighterID == this.self.myFighterID)
					{
						requestSoulGuard = true;
					}
					else if (this.self.isNetworkVs)
					{
						//	相手のフェイズ
						//	相手(ホスト)のソウルガードを決める
						this.self.RequestState<Fight.StateSelectTargetCardsNetwork>().SetCallback(this.self.SelectSoulGuard);
					}
					else if (this.self.mode == Mode.SINGLE_DEBUG)
					{
						requestSoulGuard = true;
					}
					else
					{
						// The AI receives the log, the card being destroyed and the candidates.
						this.self.GetAI(defendingFighterID).SelectSoulGuard(log, destroyCard, defenseCards);
						this.self.RequestState<Fight.StateWaitForAI<Fight.StateWaitForLog>>();
					}

					if (true == requestSoulGuard)
					{
						// With SkipAllCounter set, the guard is declined automatically in three
						// cases: no candidates, inside CheckMonsterSize, or inside
						// CheckAreaCapacity. Each case sends uniqueID -1 in network play and calls
						// engine.SelectSoulGuard(null). The break requests no next state.
						if (this.self.navigation.SkipAllCounter)
						{
							if (null == defenseCards || 0 >= defenseCards.Count)
							{
								//	ネットなら対処が必要
								if (this.self.isNetworkVs)
								{
									Fight.SelectTargetCardsMessage message = new Fight.SelectTargetCardsMessage();
									//	ソウルガードしないの送信
									message.uniqueID = -1;
									PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(message));
								}
								this.self.engine.SelectSoulGuard(null);
								break;
							}

							//	詠唱場（モンスター）
							if (null != log.FindParent(BF.Log.Type.CheckMonsterSize))
							{
								//	ネットなら対処が必要
								if (this.self.isNetworkVs)
								{
									Fight.SelectTargetCardsMessage message = new Fight.SelectTargetCardsMessage();
									//	ソウルガードしないの送信
									message.uniqueID = -1;
									PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(message));
								}
								this.self.engine.SelectSoulGuard(null);
								break;
							}

							//	その他領域（セットなど）
							if (null != log.FindParent(BF.Log.Type.CheckAreaCapacity))
							{
								//	ネットなら対処が必要
								if (this.self.isNetworkVs)
								{
									Fight.SelectTargetCardsMessage message = new Fight.SelectTargetCardsMessage();
									//	ソウルガードしないの送信
									message.uniqueID = -1;
									PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(message));
								}
								this.self.engine.SelectSoulGuard(null);
								break;
							}
						}

						if (defendingFighterID == this.self.myFighterID)
						{
							// The label differs when SINGLE_DEBUG is choosing for the other side.
							this.self.navigation.text.text = MessageManager.Instance.GetMessage("MSG3090");
						}
						else
						{
							this.self.navigation.text.text = MessageManager.Instance.GetMessage("MSG9025");
						}
						// The candidates are offered through StateSelectTargetCards. The answer
						// goes to SelectSoulGuard, and the button type allows declining.
						this.self.RequestState<Fight.StateSelectTargetCards>().SetCards(this.self.engine.GetFighter(defendingFighterID), defenseCards, "ソウルガードをキャンセルしますか",
																						  this.self.SelectSoulGuard, SelectHandCards.ButtonType.DontSoulGuarde);
					}
					break;
				case Log.Type.DoSoulGuard:
					Fighter defensedFighter = this.self.engine.GetFighter(this.self.myFighterID);
					// The local fighter's hand UI is rebuilt and its buttons disabled before
					// StateDoSoulGuard runs, whether through the telop or directly.
					this.self.handUI.ReInitialize(defensedFighter.hand.cards, null, SelectHandCards.ButtonType.Cancel);
					this.self.handUI.DisableButtons();
					if (false == this.self.navigation.SkipTelop)
					{
						Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3091"));
						self.RequestState<Fight.StateWaitForTelop<Fight.StateDoSoulGuard>>().SetTelop(telop);
					}
					else
					{
						this.self.RequestState<Fight.StateDoSoulGuard>();
					}
					break;
				case Log.Type.CancelSoulGuard:
					// Cancellation is only presented inside a Destroy, where it resumes
					// StateDestroyFieldCard. Otherwise no state is requested.
					if (null != log.FindParent(BF.Log.Type.Destroy))
					{
						Fighter defensedFighterOfCancelSoulGuard = this.self.engine.GetFighter(this.self.myFighterID);
						this.self.handUI.ReInitialize(defensedFighterOfCancelSoulGuard.hand.cards, null, SelectHandCards.ButtonType.Cancel);
						this.self.handUI.DisableButtons();
						this.self.RequestState<Fight.StateDestroyFieldCard>();
					}
					break;
				case Log.Type.SoulIn:
					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// The soul-in animations start for every entry, then the animation wait
						// follows.
						field.StartSoulInAnim(this.self.CreateUniqueIDs(fighter.cards));
					}
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
					break;
				case Log.Type.DoCounterAttack:
					// DoCounterAttack has no presentation and only continues.
					this.self.RequestState<Fight.StateWaitForLog>();
					break;
				case Log.Type.DoPenetrate:
					{
						StageFighterField field = this.self.stage.GetFighterField(this.self.engine.turnFighterID);
						StageCardManager manager = null;
						// Each pass overwrites manager, so the last skill owner's position is the
						// single point shown.
						for (int i = 0; i < log.fighters[0].skills.Count; i++)
						{
							manager = field.GetStageCardManager(log.fighters[0].skills[i].owner.state.position);
						}

						List<Vector3> posList = new List<Vector3>();
						posList.Add(manager.transform.position);
						// The penetrate display runs at that point and then continues with
						// log.children[0].
						this.self.RequestState<Fight.StateWaitForDisplaySkill>().Start(DisplayEffect.SkillType.Penetrate, posList, () =>
						{
							return log.children[0];
						});
					}
					break;
				case Log.Type.DoMultiAttack:
					{
						StageFighterField field = this.self.stage.GetFighterField(this.self.engine.turnFighterID);
						List<Vector3> posList = new List<Vector3>();
						// One point per skill owner is collected for the double attack display,
						// which then continues with log.children[0].
						for (int i = 0; i < log.fighters[0].skills.Count; i++)
						{
							StageCardManager manager = field.GetStageCardManager(log.fighters[0].skills[i].owner.state.position);
							posList.Add(manager.transform.position);
						}
						this.self.RequestState<Fight.StateWaitForDisplaySkill>().Start(DisplayEffect.SkillType.DoubleAttack, posList, () =>
						{
							return log.children[0];
						});
					}
					break;
				case Log.Type.BackToHand:
					{
						bool anotherReturned = false;
						List<Card> cards = new List<Card>();
						foreach (Log.FighterLog fighter in log.fighters)
						{
							StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
							field.StartBackToHandAnim(this.self.CreateUniqueIDs(fighter.cards));
							// anotherReturned means opponent cards went back to hand. Those cards are shown for
							// confirmation, while a local return only waits for the animation.
							if (fighter.fighterID != this.self.myFighterID)
							{
								foreach (Log.CardLog card in fighter.cards)
								{
									cards.Add(card.card);
									anotherReturned = true;
								}
							}
						}
						if (anotherReturned)
						{
							this.self.RequestState<Fight.StateConfirmDropCard>().Start(cards);
						}
						else
						{
							this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
						}

						// After the next state is chosen, both fields recheck status and the hand
						// UI is rebuilt.
						foreach (Fighter.ID id in Fighter.IDs)
						{
							StageFighterField field = this.self.stage.GetFighterField(id);
							field.CheckCardStatus();
						}

						// SINGLE_DEBUG shows the first entry's fighter hand. Otherwise the local
						// fighter's hand is shown.
						Fighter handOwner = this.self.engine.GetFighter(this.self.mode == Mode.SINGLE_DEBUG ? log.fighters[0].fighterID : this.self.myFighterID);
						this.self.handUI.ReInitialize(handOwner.hand.cards, null, SelectHandCards.ButtonType.Cancel);
					}
					break;
				case Log.Type.MoveToBuddy:
					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// Buddy moves animate per entry, then wait for the animations.
						field.StartMoveToBuddyAnim(this.self.CreateUniqueIDs(fighter.cards));
					}
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
					break;
				case Log.Type.Stand:
					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// Stand and Rest share StartStandAnim. The second argument is true here
						// and false for Rest.
						field.StartStandAnim(this.self.CreateUniqueIDs(fighter.cards), true, false);
					}
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
					break;
				case Log.Type.Rest:
					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// Same call as Stand with the second argument false.
						field.StartStandAnim(this.self.CreateUniqueIDs(fighter.cards), false, false);
					}
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
					break;
				case Log.Type.DeckOver:
					Fighter.ID failureFighterID = Fighter.ID.F1;
					foreach (Log.FighterLog fighter in log.fighters)
					{
						// The last fighter entry decides whose deck ran out. With no entries it
						// stays F1.
						failureFighterID = fighter.fighterID;
					}
					string deckOverMessage = (failureFighterID == this.self.myFighterID) ? MessageManager.Instance.GetMessage("MSG3008") : MessageManager.Instance.GetMessage("MSG3009");
					Telop deckOverTelop = Telop.Open(UIRoot.Layer.Normal, deckOverMessage);
					this.self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(deckOverTelop);
					break;
				case Log.Type.Win:
					// The game-end presentation runs after CheckError and the camera move.
					this.self.CheckError();
					this.self.RequestState<Fight.StateWaitForCameraMove>().Start(CameraAnimator.MoveType.Full, (CameraAnimator camera) =>
					{
						StateGameEnd(log);
					});
					break;
				case Log.Type.SkipFirstTurnDraw:
					// Skipping the first-turn draw shows a caption unless SkipTelop is set.
					if (false == this.self.navigation.SkipTelop)
					{
						Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3007"));
						self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(telop);
					}
					else
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.FirstTurnAttackOnlyOnce:
					// This caption is also suppressed by SkipTelop.
					if (false == this.self.navigation.SkipTelop)
					{
						Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3006"));
						self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(telop);
					}
					else
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.Janken:
					// The label is set before StateJankenSelectHand opens.
					this.self.navigation.SetLabel("MSG3005");
					this.self.RequestState<Fight.StateJankenSelectHand>();
					break;
				case Log.Type.JankenResult:
					// When the engine starts from the main phase, the result is not shown and
					// nothing is requested.
					if (this.self.engine.startFromMainPhase)
					{
						return;
					}
					this.self.navigation.text.text = null;
					this.self.RequestState<Fight.StateJankenResult>();
					break;
				case Log.Type.ShuffleDeck:
					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// Every entry's deck shuffles, then the animation wait follows.
						field.StartShuffleDeckAnim();
					}
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
					break;
				case Log.Type.SetCardFront:
					foreach (Log.FighterLog fighter in log.fighters)
					{
						StageFighterField field = this.self.stage.GetFighterField(fighter.fighterID);
						// Listed cards are turned face up per entry before the animation wait.
						field.StartFrontAnim(this.self.CreateUniqueIDs(fighter.cards), true);
					}
					this.self.RequestState<Fight.StateWaitForAnim<Fight.StateWaitForLog>>();
					break;
				case Log.Type.OpenTheFlag:
					// A tutorial hook may take over here. Execute then returns before the flags
					// are opened.
					if (this.self.TutorialTiming(Tutorial.Timing.BeforeOpenTheFlag, true))
					{
						return;
					}
					Log.CardLog myFlag = null;
					Log.CardLog myBuddy = null;
					Log.CardLog anotherFlag = null;
					Log.CardLog anotherBuddy = null;
					// Cards are sorted by position and side. Other positions are ignored, a later
					// match overwrites an earlier one, and a missing slot stays null.
					foreach (Log.FighterLog fighter in log.fighters)
					{
						foreach (Log.CardLog card in fighter.cards)
						{
							if (card.state.position == BF.Stage.Position.Flag)
							{
								if (this.self.myFighterID == fighter.fighterID)
								{
									myFlag = card;
								}
								else
								{
									anotherFlag = card;
								}
							}
							else if (card.state.position == BF.Stage.Position.Buddy)
							{
								if (this.self.myFighterID == fighter.fighterID)
								{
									myBuddy = card;
								}
								else
								{
									anotherBuddy = card;
								}
							}
							//	他には手札のデッキありますが振らないので
						}
					}
					// The OpenTheFlag view is created with the four snapshots, and both fields
					// start their flag animation before the wait state takes the view.
					OpenTheFlag openTheFlag = OpenTheFlag.Create(UIRoot.Layer.NavigationChild, this.self, myFlag, myBuddy, anotherFlag, anotherBuddy);
					foreach (Fighter.ID id in Fighter.IDs)
					{
						this.self.stage.GetFighterField(id).StartOpenTheFlagAnim();
					}
					this.self.RequestState<Fight.StateWaitForOpenTheFlag<Fight.StateWaitForAnim<Fight.StateWaitForLog>>>().SetObject(openTheFlag);
					break;
				case Log.Type.FightStart:
					// Fights that start from the main phase skip the opening caption and request
					// nothing.
					if (this.self.engine.startFromMainPhase)
					{
						return;
					}
					// 先攻後攻思案とメインフェイズ以降の再開なら表示しない
					if (false == this.self.navigation.SkipTelop)
					{
						Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3002"));
						self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(telop);
					}
					else
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.NoEffectCards:
				case Log.Type.ZeroCardSelected:
					// NoEffectCards and ZeroCardSelected each pick a key. Neither checks
					// SkipTelop.
					string noCardsMessage = (log.type == Log.Type.NoEffectCards ? "MSG5062" : "MSG5063");
					Telop noCardsTelop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage(noCardsMessage));
					self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(noCardsTelop);
					break;
				case Log.Type.FirstTurnAttack:
					// The first-turn attack caption is suppressed by SkipTelop like the other
					// captions.
					if (false == this.self.navigation.SkipTelop)
					{
						Telop telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3004"));
						self.RequestState<Fight.StateWaitForTelop<Fight.StateWaitForLog>>().SetTelop(telop);
					}
					else
					{
						this.self.RequestState<Fight.StateWaitForLog>();
					}
					break;
				case Log.Type.Setup:
					// Stage setup is delegated to StateSetupStage.
					this.self.RequestState<Fight.StateSetupStage>();
					break;
				case Log.Type.SelectChangeEquip:
					this.self.CheckError();
					// Equip change is checked for errors and handled by a direct call. No state is
					// requested here.
					this.self.SelectChangeEquip(log);
					break;
				case Log.Type.SelectDropsByAreaCapacityOver:
					// Area-capacity drops are handled by a direct call, without CheckError.
					this.self.SelectDropsByAreaCapacityOver(log);
					break;
			}
		}
	}
}
