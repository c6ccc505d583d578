/*
 * Turns the local player's battle choices into engine calls and, in a network match, sends each
 * one to the other side as a JSON message so both engines take the same step. Each local Select
 * state gathers choices through the hand panel and the confirm-card window, sends the matching
 * message, calls the engine, then moves to StateWaitForLog. Each Network state polls
 * ReceiveMessage every Update, rebuilds the same works from unique IDs and indices, and makes the
 * same engine call. Because ReceiveMessage parses whatever text PopSequenceMessage gives next as
 * the type the current state expects, both sides must send and await messages in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BF;

/// <summary>
/// The player's decisions in battle (play timing, charge and draw, attack, janken, dialogs) and
/// their counterparts that take the other player's decision in a network match.
/// </summary>
public partial class Fight
{
	//--------------------------------------------------------------------------------------------
	// ネットワークのメッセージ

	/// <summary>
	/// The choices of one action of an effect work: the chosen cards with where each goes.
	/// </summary>
	[Serializable]
	class ActionMessage
	{
		/// <summary>
		/// Unique IDs of the chosen cards; positions and buddies are parallel arrays, so entry j of
		/// all three describes the same chosen card.
		/// </summary>
		public int[] cards;
		public int[] positions;
		public bool[] buddies;
	}

	/// <summary>
	/// The choices of an effect work, one entry per action, in the work's order; no actions at all
	/// when the choice was cancelled (a null work).
	/// </summary>
	[Serializable]
	class WorkMessage
	{
		public ActionMessage[] actions;

		public static WorkMessage From(Engine.EffectWork work)
		{
			var message = new WorkMessage();
			if (work == null)
			{
				return message;
			}
			// A work without a selectTargetActions list still gets an empty array, so only a null
			// work leaves actions unset.
			message.actions = (work.selectTargetActions ?? new List<Engine.SelectTargetAction>()).ConvertAll(a =>
			{
				// An action with nothing selected becomes an entry whose three arrays are empty.
				var selected = a.selected ?? new List<Engine.SelectTargetAction.Selected>();
				return new ActionMessage
				{
					cards = selected.ConvertAll(s => s.card.uniqueID).ToArray(),
					positions = selected.ConvertAll(s => (int)s.position).ToArray(),
					buddies = selected.ConvertAll(s => s.buddy).ToArray(),
				};
			}).ToArray();
			return message;
		}

		/// <summary>
		/// Fills the same work made on this side.
		/// </summary>
		public void ApplyTo(Engine engine, Engine.EffectWork work)
		{
			// Actions are matched to the work's selectTargetActions by index, so the receiving
			// side's work must list the same actions in the same order as the sender's. Each
			// action's selection is replaced whole, never merged with what was there.
			for (int i = 0; i < actions.Length; i++)
			{
				Engine.SelectTargetAction action = work.selectTargetActions[i];
				action.selected = new List<Engine.SelectTargetAction.Selected>();
				for (int j = 0; j < actions[i].cards.Length; j++)
				{
					// Cards are resolved by unique ID on this side's engine, and the position
					// comes back from its int form.
					action.selected.Add(new Engine.SelectTargetAction.Selected { card = engine.GetCard(actions[i].cards[j]), position = (BF.Stage.Position)actions[i].positions[j], buddy = actions[i].buddies[j] });
				}
			}
		}
	}

	/// <summary>
	/// A play-timing decision: pass, or a call, cast, equip or launch with its cost and effect
	/// choices.
	/// </summary>
	[Serializable]
	class PlayTimingMessage
	{
		public enum Action
		{
			Pass,
			Call,
			Cast,
			Equip,
			Launch,
		}

		public Action action;
		public int uniqueID = -1;
		public bool buddy;
		public BF.Stage.Position position;
		/// <summary>
		/// The used skill's index in the fighter's evoked skills.
		/// </summary>
		public int evoked = -1;
		public WorkMessage costs;
		public WorkMessage work;
	}

	[Serializable]
	class ChargeAndDrawMessage
	{
		public int uniqueID = -1;
	}

	[Serializable]
	class JankenMessage
	{
		public JankenHand hand;
	}

	/// <summary>
	/// The end of the attacks, or an attack with its attackers and defender.
	/// </summary>
	[Serializable]
	class SelectAttackMessage
	{
		public enum Action
		{
			End,
			Attack,
		}

		public Action action;
		public int[] attackers;
		public int defender = -1;
	}

	void Send(object message)
	{
		// Every battle message goes out as the Sequence type with the object serialized by
		// JsonUtility, so only public fields of [Serializable] classes travel, and the receiver
		// must parse it with the same class.
		PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(message));
	}

	/// <summary>
	/// The other player's next message of that kind, with the wait banner shown until it comes.
	/// </summary>
	T ReceiveMessage<T>() where T : class
	{
		// The network states call this every frame; null means nothing has arrived yet, and the
		// caller just returns and tries again on the next Update.
		string text = PopSequenceMessage();
		if (text == null)
		{
			// The banner is created once and kept across the waiting frames, so repeated empty
			// polls never stack banners.
			if (displayAct == null)
			{
				displayAct = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.WaitAnotherFighter, true, 0f, true);
			}
			return null;
		}
		// Any arriving message finishes the banner before it is parsed.
		if (displayAct != null)
		{
			displayAct.FinishRequest();
			displayAct = null;
		}
		// JsonUtility leaves fields missing from the text at their defaults, so the uniqueID,
		// evoked and defender initializers of -1 also mean "none" on the receiving side.
		return JsonUtility.FromJson<T>(text);
	}

	//--------------------------------------------------------------------------------------------
	// プレイタイミング

	/// <summary>
	/// The acting fighter's turn to play: a card of the hand or the field opens its window with
	/// what can be done with it now; the hand panel's button passes.
	/// </summary>
	class StatePlayTimingSelectCard : State
	{
		/// <summary>
		/// Set by Select from the current log's first fighter; every later callback, button check
		/// and Send of this state uses it.
		/// </summary>
		Fighter fighter;

		public void Select(Card card = null, bool openWindow = false)
		{
			fighter = self.engine.GetFighter(self.currentLog.fighters[0].fighterID);
			// The button stays Pass with the default label, becomes Skip (default label kept) when
			// the log asks for an evoked auto skill, or becomes ToAttack or Turnend with its own
			// label when the turn fighter acts in their own main or final phase.
			SelectHandCards.ButtonType type = SelectHandCards.ButtonType.Pass;
			string key = "MSG3146";
			if (self.currentLog.type == Log.Type.SelectEvokedAutoSkill)
			{
				type = SelectHandCards.ButtonType.Skip;
			}
			else if (self.currentLog.playTimingState == Engine.PlayTiming.State.TurnFighterAction && self.currentLog.playTimingType == Engine.PlayTiming.Type.MainPhase && fighter.fighterID == self.engine.turnFighterID)
			{
				type = SelectHandCards.ButtonType.ToAttack;
				key = "MSG3144";
			}
			else if (self.currentLog.playTimingState == Engine.PlayTiming.State.TurnFighterAction && self.currentLog.playTimingType == Engine.PlayTiming.Type.FinalPhase && fighter.fighterID == self.engine.turnFighterID)
			{
				type = SelectHandCards.ButtonType.Turnend;
				key = "MSG3145";
			}
			self.handUI.ReInitialize(fighter.hand.cards, OnSelectCallback, type, MessageManager.Instance.GetMessage(key));
			// The attack choice may have left the hand's input off.
			self.handUI.SetCanvasStackEnable(true);
			self.handUI.isRenderYesNoDialog = !self.navigation.SkipConfrimPhase;
			EnableClickBoard(true);
			// Call and Decide re-enter through Select() with no arguments, so the window only
			// reopens when a caller passes both a card and openWindow.
			if (card != null && openWindow)
			{
				CreateConfirmCardsWindow(card);
			}
		}

		void OnSelectCallback(SelectHandCards.CallbackType type, Card card)
		{
			// Cancel ends this fighter's play-timing step; every other callback type goes to the
			// shared handler with this fighter's ID.
			if (type == SelectHandCards.CallbackType.Cancel)
			{
				Pass();
				return;
			}
			CommonSelectHandCardsCallback(type, card, true, fighter.fighterID);
		}

		void Pass()
		{
			// The pass message goes out before the engine advances, matching the order the network
			// state applies it in.
			if (self.isNetworkVs)
			{
				self.Send(new PlayTimingMessage { action = PlayTimingMessage.Action.Pass });
			}
			self.engine.EndPlayTimingStep(fighter);
			self.RequestState<StateWaitForLog>();
		}

		public override SelectHandCards SetUpConfirmHandCard()
		{
			return self.handUI;
		}

		public override bool RenderCurrentHand()
		{
			return true;
		}

		/// <summary>
		/// True if the card can be called to at least one monster position; no NG or a non-fatal NG
		/// counts as allowed, and only a fatal NG at every position blocks.
		/// </summary>
		bool CanCall(Card card, bool buddy)
		{
			ExecType exec = self.engine.GetCurrentExecType();
			foreach (BF.Stage.Position position in BF.Stage.monsterPositions)
			{
				CardSelectNG ng = self.engine.CanCall(fighter, card, buddy, exec, position);
				if (ng == null || !ng.IsFatal())
				{
					return true;
				}
			}
			return false;
		}

		public override ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(Card card)
		{
			var buttons = new List<ConfirmCardsButton.ButtonInfo>();
			buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
			// Cards of the other fighter only get Close, so they can be looked at but not used.
			if (card.fighter != fighter)
			{
				return buttons.ToArray();
			}
			// Call, buddy call and equip are offered only for cards in the hand; the skill buttons
			// below are offered wherever the card is.
			if (card.state.position == BF.Stage.Position.Hand)
			{
				if (card.type == Data.Card.Type.Monster && CanCall(card, false))
				{
					buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Call));
				}
				// Checked separately with buddy set and only while buddyCallDone is false, so a
				// buddy monster can show both Call and BuddyCall.
				if (card.isBuddyMonster && !fighter.buddyCallDone && CanCall(card, true))
				{
					buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.BuddyCall));
				}
				// The equip check runs for every hand card, but only an item gets the button.
				CardSelectNG ng = self.engine.CanEquip(fighter, card, false, self.engine.GetCurrentExecType());
				if (card.type == Data.Card.Type.Item && (ng == null || !ng.IsFatal()))
				{
					buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Equip));
				}
			}
			// One button per usable evoked skill of this card, so a card with two skills can show
			// two; each button carries its EvokedSkill so the click knows which one was meant.
			foreach (Fighter.EvokedSkill evoked in fighter.evokedSkills)
			{
				if (evoked.card != card || evoked.skill == null || evoked.skill.data == null)
				{
					continue;
				}
				ConfirmCardsButton.ButtonInfo.Type type;
				switch (evoked.skill.data.usage)
				{
					case Data.Skill.Usage.Cast:
					case Data.Skill.Usage.CounterCast:
						// Unlike call and equip, any NG from CanCast or CanLaunch hides the skill,
						// fatal or not.
						if (self.engine.CanCast(fighter, evoked) != null)
						{
							continue;
						}
						type = ConfirmCardsButton.ButtonInfo.Type.Cast;
						break;
					case Data.Skill.Usage.Launch:
					case Data.Skill.Usage.CounterLaunch:
					case Data.Skill.Usage.Auto:
						if (self.engine.CanLaunch(fighter, evoked) != null)
						{
							continue;
						}
						// Auto skills take the launch path but get their own button type; the
						// click handler treats Auto and Launch alike.
						type = evoked.skill.data.usage == Data.Skill.Usage.Auto ? ConfirmCardsButton.ButtonInfo.Type.Auto : ConfirmCardsButton.ButtonInfo.Type.Launch;
						break;
					default:
						continue;
				}
				var button = new ConfirmCardsButton.ButtonInfo(type);
				button.evoked = evoked;
				buttons.Add(button);
			}
			return buttons.ToArray();
		}

		public override bool OnClickConfirmCardButton(Card card, ConfirmCardsButton.ButtonInfo button)
		{
			// Returns true when the click started an action; Close and other types return false.
			switch (button.type)
			{
				case ConfirmCardsButton.ButtonInfo.Type.Call:
				case ConfirmCardsButton.ButtonInfo.Type.BuddyCall:
					Call(card, button.type == ConfirmCardsButton.ButtonInfo.Type.BuddyCall);
					return true;
				case ConfirmCardsButton.ButtonInfo.Type.Equip:
					Engine.CancelType cancel;
					// Both works are built before any choice is made; Decide fills them and the
					// closure sends and then applies them.
					Engine.EffectWork equipCosts = self.engine.CreatePayCostWork(fighter, card, Data.Card.Cost.Type.Equip, out cancel);
					Engine.EffectWork equipWork = self.engine.CreateEquipWork(fighter, card, out cancel);
					Decide(card, equipCosts, equipWork, (costs, work) =>
					{
						Send(PlayTimingMessage.Action.Equip, card, false, BF.Stage.Position.Free, null, costs, work);
						self.engine.Equip(fighter, card, false, costs, work);
					});
					return true;
				case ConfirmCardsButton.ButtonInfo.Type.Cast:
					{
						Fighter.EvokedSkill evoked = button.evoked;
						Engine.CancelType c;
						// Cast costs are built from the skill's own card, evoked.card, while the
						// message carries the clicked card's ID.
						Engine.EffectWork castCosts = self.engine.CreatePayCostWork(fighter, evoked.card, Data.Card.Cost.Type.Cast, out c);
						Engine.EffectWork castWork = self.engine.CreateSkillWork(fighter, evoked, out c);
						Decide(card, castCosts, castWork, (costs, work) =>
						{
							Send(PlayTimingMessage.Action.Cast, card, false, BF.Stage.Position.Free, evoked, costs, work);
							self.engine.Cast(fighter, evoked, costs, work);
						});
					}
					return true;
				case ConfirmCardsButton.ButtonInfo.Type.Launch:
				case ConfirmCardsButton.ButtonInfo.Type.Auto:
					{
						Fighter.EvokedSkill evoked = button.evoked;
						Engine.CancelType c;
						Engine.EffectWork launchWork = self.engine.CreateSkillWork(fighter, evoked, out c);
						// A launch pays no cost here, so Decide gets null costs and its cancel
						// check on the costs never triggers.
						Decide(card, null, launchWork, (costs, work) =>
						{
							Send(PlayTimingMessage.Action.Launch, card, false, BF.Stage.Position.Free, evoked, null, work);
							self.engine.Launch(fighter, evoked, work);
						});
					}
					return true;
			}
			return false;
		}

		/// <summary>
		/// Where the called card goes, then its cost and effect choices, then the call.
		/// </summary>
		void Call(Card card, bool buddy)
		{
			// Copied to locals so the callbacks below use this fighter and Fight after
			// StateSelectCallPosition has taken over.
			Fighter fighter = this.fighter;
			Fight self = this.self;
			self.RequestState<StateSelectCallPosition>().SetCard(fighter, card, buddy, position =>
			{
				// The position pick comes back to this state first so the hand panel is set up
				// again; Free ends the call with nothing built, sent or applied.
				var state = self.RequestState<StatePlayTimingSelectCard>();
				state.Select();
				if (position == BF.Stage.Position.Free)
				{
					return;
				}
				Engine.CancelType cancel;
				Engine.EffectWork callCosts = self.engine.CreatePayCostWork(fighter, card, Data.Card.Cost.Type.Call, out cancel);
				Engine.EffectWork callWork = self.engine.CreateCallWork(fighter, card, out cancel);
				// The works go through the newly requested state, whose Decide and Send use the
				// fighter its Select call just set.
				state.Decide(card, callCosts, callWork, (costs, work) =>
				{
					state.Send(PlayTimingMessage.Action.Call, card, buddy, position, null, costs, work);
					self.engine.Call(fighter, card, buddy, position, costs, work);
				});
			});
		}

		/// <summary>
		/// The cost's choices, then the effect's, then the action; a cancel comes back here.
		/// </summary>
		void Decide(Card card, Engine.EffectWork costs, Engine.EffectWork work, Action<Engine.EffectWork, Engine.EffectWork> act)
		{
			Fight self = this.self;
			Fighter fighter = this.fighter;
			// The effect is filled only after the costs come back. A null result for a non-null
			// work counts as a cancel and returns to card selection with nothing sent or applied.
			self.FillWork(fighter, card, costs, filledCosts =>
			{
				if (costs != null && filledCosts == null)
				{
					self.RequestState<StatePlayTimingSelectCard>().Select();
					return;
				}
				self.FillWork(fighter, card, work, filledWork =>
				{
					if (work != null && filledWork == null)
					{
						self.RequestState<StatePlayTimingSelectCard>().Select();
						return;
					}
					// act sends and then applies; the state then waits for the engine's next log.
					act(costs, work);
					self.RequestState<StateWaitForLog>();
				});
			});
		}

		void Send(PlayTimingMessage.Action action, Card card, bool buddy, BF.Stage.Position position, Fighter.EvokedSkill evoked, Engine.EffectWork costs, Engine.EffectWork work)
		{
			if (!self.isNetworkVs)
			{
				return;
			}
			var message = new PlayTimingMessage();
			message.action = action;
			message.uniqueID = card.uniqueID;
			message.buddy = buddy;
			message.position = position;
			// The skill travels as its index in this fighter's evokedSkills, -1 for none; the
			// receiver looks it up in its own list, so both lists must be in the same order.
			message.evoked = evoked == null ? -1 : fighter.evokedSkills.IndexOf(evoked);
			message.costs = WorkMessage.From(costs);
			message.work = WorkMessage.From(work);
			self.Send(message);
		}

		public override void Exit()
		{
			// Detaching the callback keeps hand taps made after this state ends from reaching
			// OnSelectCallback.
			self.handUI.ResetCallback(null);
			self.handUI.DisableButtons();
		}
	}

	/// <summary>
	/// The other player's play-timing decision, or their choices for an effect.
	/// </summary>
	class StatePlayTimingNetwork : State
	{
		/// <summary>
		/// Set when the other player is choosing targets for an effect; while it is non-null,
		/// Update waits for a WorkMessage instead of a PlayTimingMessage.
		/// </summary>
		Engine.EffectWork effectWork;

		public void SelectEffectActionAndTargets(Engine.EffectWork work)
		{
			effectWork = work;
		}

		public override void Update()
		{
			FPSManager.Instance.RequestLowFPS();
			if (effectWork != null)
			{
				WorkMessage choices = self.ReceiveMessage<WorkMessage>();
				if (choices == null)
				{
					return;
				}
				// A message without actions stands for a cancelled choice, and the engine gets
				// null.
				Engine.EffectWork chosen = choices.actions == null ? null : effectWork;
				if (chosen != null)
				{
					choices.ApplyTo(self.engine, chosen);
				}
				self.engine.EndSelectEffectActionAndTargets(chosen);
				self.RequestState<StateWaitForLog>();
				return;
			}
			PlayTimingMessage m = self.ReceiveMessage<PlayTimingMessage>();
			if (m == null)
			{
				return;
			}
			Fighter fighter = self.engine.GetFighter(self.currentLog.fighters[0].fighterID);
			Card card = self.engine.GetCard(m.uniqueID);
			// An out-of-range or -1 index gives no skill; Pass, Call and Equip never use it.
			Fighter.EvokedSkill evoked = (m.evoked >= 0 && m.evoked < fighter.evokedSkills.Count) ? fighter.evokedSkills[m.evoked] : null;
			Engine.CancelType cancel;
			Engine.EffectWork costs = null;
			Engine.EffectWork work = null;
			// The works are rebuilt per action exactly as the sender built them, so ApplyTo can
			// fill them by action index; Pass builds none.
			switch (m.action)
			{
				case PlayTimingMessage.Action.Call:
					costs = self.engine.CreatePayCostWork(fighter, card, Data.Card.Cost.Type.Call, out cancel);
					work = self.engine.CreateCallWork(fighter, card, out cancel);
					break;
				case PlayTimingMessage.Action.Equip:
					costs = self.engine.CreatePayCostWork(fighter, card, Data.Card.Cost.Type.Equip, out cancel);
					work = self.engine.CreateEquipWork(fighter, card, out cancel);
					break;
				case PlayTimingMessage.Action.Cast:
					// As on the sender, cast costs come from evoked.card.
					costs = self.engine.CreatePayCostWork(fighter, evoked.card, Data.Card.Cost.Type.Cast, out cancel);
					work = self.engine.CreateSkillWork(fighter, evoked, out cancel);
					break;
				case PlayTimingMessage.Action.Launch:
					work = self.engine.CreateSkillWork(fighter, evoked, out cancel);
					break;
			}
			if (costs != null)
			{
				m.costs.ApplyTo(self.engine, costs);
			}
			if (work != null)
			{
				m.work.ApplyTo(self.engine, work);
			}
			// Makes the same engine call the sender made after its Send, with the same fighter,
			// card, buddy and position.
			switch (m.action)
			{
				case PlayTimingMessage.Action.Pass:
					self.engine.EndPlayTimingStep(fighter);
					break;
				case PlayTimingMessage.Action.Call:
					self.engine.Call(fighter, card, m.buddy, m.position, costs, work);
					break;
				case PlayTimingMessage.Action.Equip:
					self.engine.Equip(fighter, card, false, costs, work);
					break;
				case PlayTimingMessage.Action.Cast:
					self.engine.Cast(fighter, evoked, costs, work);
					break;
				case PlayTimingMessage.Action.Launch:
					self.engine.Launch(fighter, evoked, work);
					break;
			}
			self.RequestState<StateWaitForLog>();
		}
	}

	//--------------------------------------------------------------------------------------------
	// チャージ&ドロー

	/// <summary>
	/// The turn fighter may put one hand card into the gauge before the draw.
	/// </summary>
	class StateChargeAndDrawSelect : State
	{
		Fighter fighter;

		public override void Init()
		{
			// Only the turn fighter charges, so the hand shown is theirs.
			fighter = self.engine.turnFighter;
			self.handUI.ReInitialize(fighter.hand.cards, OnSelectCallback, SelectHandCards.ButtonType.Skip, MessageManager.Instance.GetMessage("MSG3147"));
			self.handUI.SetCanvasStackEnable(true);
			self.handUI.isRenderYesNoDialog = !self.navigation.SkipConfrimPhase;
			EnableClickBoard(true);
		}

		void OnSelectCallback(SelectHandCards.CallbackType type, Card card)
		{
			// The hand panel's Skip reports Cancel, which calls ChargeAndDraw with no card.
			if (type == SelectHandCards.CallbackType.Cancel)
			{
				Decide(null);
				return;
			}
			CommonSelectHandCardsCallback(type, card, true, fighter.fighterID);
		}

		public override ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(Card card)
		{
			var buttons = new List<ConfirmCardsButton.ButtonInfo>();
			buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
			// Offered only for this fighter's hand cards, and only when CanChargeAndDraw returns
			// no NG at all.
			if (card.fighter == fighter && card.state.position == BF.Stage.Position.Hand && self.engine.CanChargeAndDraw(card) == null)
			{
				buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ChargeAndDraw));
			}
			return buttons.ToArray();
		}

		public override bool OnClickConfirmCardButton(Card card, ConfirmCardsButton.ButtonInfo button)
		{
			if (button.type != ConfirmCardsButton.ButtonInfo.Type.ChargeAndDraw)
			{
				return false;
			}
			Decide(card);
			return true;
		}

		public override SelectHandCards SetUpConfirmHandCard()
		{
			return self.handUI;
		}

		public override bool RenderCurrentHand()
		{
			return true;
		}

		void Decide(Card card)
		{
			if (self.isNetworkVs)
			{
				// No card goes as -1, which the network state turns back into null.
				self.Send(new ChargeAndDrawMessage { uniqueID = card == null ? -1 : card.uniqueID });
			}
			self.engine.ChargeAndDraw(card);
			self.RequestState<StateWaitForLog>();
		}

		public override void Exit()
		{
			self.handUI.ResetCallback(null);
			self.handUI.DisableButtons();
		}
	}

	class StateChargeAndDrawNetwork : State
	{
		public override void Update()
		{
			FPSManager.Instance.RequestLowFPS();
			ChargeAndDrawMessage m = self.ReceiveMessage<ChargeAndDrawMessage>();
			if (m == null)
			{
				return;
			}
			// A negative ID means no card was charged.
			Card card = m.uniqueID < 0 ? null : self.engine.GetCard(m.uniqueID);
			self.engine.ChargeAndDraw(card);
			self.RequestState<StateWaitForLog>();
		}
	}

	//--------------------------------------------------------------------------------------------
	// アタック

	partial class StateSelectAttack : State
	{
		List<Card> attackers = new List<Card>();
		StageFighterField field;
		SelectFieldPosition ui;
		bool final;
		bool openConfirmCard;
		bool isSelectable;
	}

	/// <summary>
	/// Which of the other side's positions the chosen attackers attack.
	/// </summary>
	class StateSelectDefender : State
	{
		List<Card> attackers;
		StageFighterField field;
		ConfirmPosition ui;
		bool final;

		public void SetAttackers(List<Card> attackers)
		{
			// Copied so later changes to the caller's list don't change this attack.
			this.attackers = new List<Card>(attackers);
			// The final-phase flag is passed to every CanAttack check of this state.
			final = self.currentLog.type == Log.Type.FinalPhaseAttack;
			Fighter defender = self.engine.anotherFighter;
			field = self.stage.GetFighterField(defender.fighterID);
			// Only positions holding a card these attackers may attack become selectable.
			foreach (BF.Stage.Position position in BF.Stage.defenderPositions)
			{
				if (Defender(position) != null)
				{
					field.SetPositionSelectable(position, true);
				}
			}
			EnableClickBoard(true);
			// The label depends on whether this device's player is the turn fighter.
			self.navigation.SetLabel(self.myFighterID == self.engine.turnFighterID ? "MSG3148" : "MSG9010");
			ui = ConfirmPosition.Create(UIRoot.Layer.Normal);
			if (ui != null)
			{
				ui.SetSelectButtonActive(false);
				ui.SetCancelText(ConfirmPosition.ButtonType.UnDo);
				// Undo returns to attacker selection without sending anything.
				ui.SetCancelCallBack(() => self.RequestState<StateSelectAttack>());
			}
		}

		/// <summary>
		/// The card at a position that these attackers may attack.
		/// </summary>
		Card Defender(BF.Stage.Position position)
		{
			// The first card at the position that gets no NG or a non-fatal one from CanAttack is
			// the target.
			foreach (Card card in self.engine.anotherFighter.GetCardList(position).cards)
			{
				CardSelectNG ng = self.engine.CanAttack(attackers, card, final);
				if (ng == null || !ng.IsFatal())
				{
					return card;
				}
			}
			return null;
		}

		public override bool OnClickPosition(Fighter.ID fighterID, BF.Stage.Position position, List<Card> cards)
		{
			// A tap on this fighter's side or on a position that can't be selected returns true
			// only when that position holds no cards.
			if (fighterID != self.engine.anotherFighterID || !field.IsPositionSelectable(position))
			{
				return cards.Count <= 0;
			}
			Card defender = Defender(position);
			if (self.isNetworkVs)
			{
				// Attackers and defender go as unique IDs, which the receiver resolves with
				// GetCard.
				self.Send(new SelectAttackMessage { action = SelectAttackMessage.Action.Attack, attackers = attackers.ConvertAll(c => c.uniqueID).ToArray(), defender = defender.uniqueID });
			}
			self.stage.GetFighterField(self.engine.turnFighterID).FinishSelectAnim();
			self.engine.Attack(attackers, defender);
			self.RequestState<StateWaitForLog>();
			return true;
		}

		public override void Exit()
		{
			field.SetPositionSelectableAll(false);
			field.SetPositionSelectedAll(false);
			if (ui != null)
			{
				ui.Close();
				ui = null;
			}
		}
	}

	class StateSelectAttackNetwork : State
	{
		public override void Update()
		{
			FPSManager.Instance.RequestLowFPS();
			SelectAttackMessage m = self.ReceiveMessage<SelectAttackMessage>();
			if (m == null)
			{
				return;
			}
			if (m.action == SelectAttackMessage.Action.End)
			{
				self.engine.EndAttack();
				self.RequestState<StateWaitForLog>();
				return;
			}
			var attackers = new List<Card>();
			// A missing attacker list is read as no attackers.
			foreach (int id in m.attackers ?? new int[0])
			{
				attackers.Add(self.engine.GetCard(id));
			}
			self.engine.Attack(attackers, self.engine.GetCard(m.defender));
			self.RequestState<StateWaitForLog>();
		}
	}

	//--------------------------------------------------------------------------------------------
	// ダイアログ

	class StateYesNoDialog : State
	{
		YesNoDialog dialog;

		public void Start(string message, Action<bool> callback)
		{
			// The field is cleared before the callback, so once the dialog has answered, Exit
			// finds nothing to close.
			dialog = YesNoDialog.Open(UIRoot.Layer.Normal, message, yes =>
			{
				dialog = null;
				callback(yes);
			});
			// When no dialog could be opened, the answer is yes at once.
			if (dialog == null)
			{
				callback(true);
			}
		}

		public override void Exit()
		{
			if (dialog != null)
			{
				dialog.Close();
				dialog = null;
			}
		}
	}

	class StateYesNoDialogNetwork : State
	{
		[Serializable]
		public class Message
		{
			/// <summary>
			/// 1 for yes, 0 for no; the receiver reads any non-zero value as yes.
			/// </summary>
			public int flag;
		}

		Action<bool> callback;

		public void Start(Action<bool> callback)
		{
			this.callback = callback;
		}

		public override void Update()
		{
			FPSManager.Instance.RequestLowFPS();
			Message m = self.ReceiveMessage<Message>();
			if (m != null)
			{
				callback(m.flag != 0);
			}
		}
	}

	/// <summary>
	/// Whether the equipped item's ChangeEquip sends the old items back to the hand.
	/// </summary>
	void SelectChangeEquip(Log log)
	{
		Fighter.ID fighterID = log.fighters[0].fighterID;
		Action<bool> answer = use =>
		{
			engine.SelectChangeEquip(use);
			RequestState<StateWaitForLog>();
		};
		// This device asks when its own fighter chooses, or for either fighter in single debug
		// mode offline; in a network match the other player's answer is awaited, and any other
		// offline opponent always declines.
		if (fighterID == myFighterID || (!isNetworkVs && mode == Mode.SINGLE_DEBUG))
		{
			RequestState<StateYesNoDialog>().Start(MessageManager.Instance.GetMessage("MSG3149"), use =>
			{
				if (isNetworkVs)
				{
					// The answer is sent before it is applied, as in the other decisions.
					Send(new StateYesNoDialogNetwork.Message { flag = use ? 1 : 0 });
				}
				answer(use);
			});
		}
		else if (isNetworkVs)
		{
			RequestState<StateYesNoDialogNetwork>().Start(answer);
		}
		else
		{
			answer(false);
		}
	}

	/// <summary>
	/// A zone over its capacity drops its oldest cards, the ones the engine offers, on every side
	/// alike, so nothing needs to be sent.
	/// </summary>
	void SelectDropsByAreaCapacityOver(Log log)
	{
		foreach (Log.FighterLog fighterLog in log.fighters)
		{
			// Cards are grouped by zone so the engine gets one call per fighter and zone; three
			// logged cards in two zones give two calls.
			var byPosition = new Dictionary<BF.Stage.Position, List<Card>>();
			foreach (Log.CardLog card in fighterLog.cards)
			{
				if (!byPosition.ContainsKey(card.state.position))
				{
					byPosition[card.state.position] = new List<Card>();
				}
				byPosition[card.state.position].Add(card.card);
			}
			foreach (var drops in byPosition)
			{
				engine.SelectDropsByAreaCapacityOver(engine.GetFighter(fighterLog.fighterID), drops.Key, drops.Value);
			}
		}
		// Ends only after every fighter's groups have been applied.
		engine.EndSelectDropsByAreaCapacityOver();
		RequestState<StateWaitForLog>();
	}

	//--------------------------------------------------------------------------------------------
	// じゃんけん

	/// <summary>
	/// The player picks a hand; the COM picks at random, the other player of a network match sends
	/// theirs.
	/// </summary>
	class StateJankenSelectHand : State
	{
		/// <summary>
		/// Null until a hand is chosen; once set, later picks are ignored, so a second tap can't
		/// replace it.
		/// </summary>
		JankenHand? mine;

		public override void Init()
		{
			if (JankenSelectHand.Open(hand => Choose(hand)) == null)
			{
				// With no selection UI open, a hand is picked at random from the three values 0 to
				// 2.
				Choose((JankenHand)UnityEngine.Random.Range(0, 3));
			}
		}

		void Choose(JankenHand hand)
		{
			if (mine != null)
			{
				return;
			}
			mine = hand;
			if (self.isNetworkVs)
			{
				self.Send(new JankenMessage { hand = hand });
				return;
			}
			// Against the COM the other hand is random and the match is decided at once.
			Decide((JankenHand)UnityEngine.Random.Range(0, 3));
		}

		void Decide(JankenHand other)
		{
			bool iAmF1 = self.myFighterID == Fighter.ID.F1;
			// The engine takes F1's hand first, so the two hands are ordered by which fighter this
			// device plays.
			self.engine.Janken(iAmF1 ? mine.Value : other, iAmF1 ? other : mine.Value);
			self.RequestState<StateWaitForLog>();
		}

		public override void Update()
		{
			if (mine == null)
			{
				return;
			}
			if (!self.isNetworkVs)
			{
				// The other player left while their hand was awaited.
				Decide((JankenHand)UnityEngine.Random.Range(0, 3));
				return;
			}
			// In a network match this polls each frame until the other player's hand arrives.
			JankenMessage m = self.ReceiveMessage<JankenMessage>();
			if (m != null)
			{
				Decide(m.hand);
			}
		}
	}
}
