/*
 * Tests the battle engine on its own, with no screen. NewFight builds a fight from the shipped
 * decks and can stack chosen cards on top of a deck, with shuffling turned off. It can also change
 * the engine before StartFight, such as starting from the main phase or placing cards with Place.
 * Reader walks the log chain as the screen would, answering every prompt with a pass until a stop
 * condition holds. Each test then calls engine actions and checks card positions, life, logs and
 * CanCall or CanAttack results. The COM tests build FlowNode graphs on a FlowNodePlayer and
 * activate their nodes directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BF;
using UnityEngine;
using Xunit;
using Card = BF.Card;
using Pos = BF.Stage.Position;

namespace Game.Tests
{
	public class EngineTests : GameTest
	{
		// Card ids of the shipped master data.
		const int SQUIRE = 2, LANCER = 3, COLOSSUS = 4, SCOUT = 6, WARDEN = 7, INSIGHT = 8, SHIELD = 9, SWORD = 10;

		/// <summary>The shipped decks, F1 with the first. Listed cards go on top of a deck, so they make the opening hand.</summary>
		static Engine NewFight(int[] top1 = null, int[] top2 = null, Action<Engine> setup = null)
		{
			Data data = Data.Load(Resources.Load<TextAsset>("Master/master").text);
			var e = new Engine();
			// Setup gets 7 as its first argument and the first two decks, F1 with deck 0 and F2
			// with deck 1.
			Assert.True(e.Setup(7, DeckInfo.FromDeck(data.decks[0]), DeckInfo.FromDeck(data.decks[1])));
			foreach (var id in Fighter.IDs)
			{
				var top = id == Fighter.ID.F1 ? top1 : top2;
				if (top == null) continue;
				// Shuffling is turned off only for a fighter given a top list, so its listed cards
				// stay on top and make the opening hand.
				e.GetFighter(id).disableShuffle = true;
				e.GetFighter(id).deck.SetCardOrder(top);
			}
			// The hook runs after Setup and before StartFight, so placed cards and flags are in
			// effect from the fight's first log.
			setup?.Invoke(e);
			Assert.True(e.StartFight());
			return e;
		}

		/// <summary>Puts deck cards onto the board before the fight, as the tutorial does.</summary>
		static Card Place(Engine e, Fighter.ID id, Pos pos, int cardID)
		{
			var f = e.GetFighter(id);
			// The first deck card with that ID is taken; without one, card is null.
			var card = f.deck.cards.Find(c => c.GetData().id == cardID);
			f.deck.Remove(card);
			// The card leaves the deck and joins the target position's list; the true argument
			// goes to Add.
			f.GetCardList(pos).Add(card, true);
			return card;
		}

		/// <summary>
		/// Returns null when no card of that ID is in the hand.
		/// </summary>
		static Card InHand(Fighter f, int cardID) { return f.hand.cards.Find(c => c.GetData().id == cardID); }

		/// <summary>A cost paid with the first gauge cards.</summary>
		static Engine.EffectWork Paid(Engine e, Fighter f, Card card, Data.Card.Cost.Type type)
		{
			// Every selection the cost asks for takes the first num selectable cards; a cost with
			// no selections is left as it is.
			var work = e.CreatePayCostWork(f, card, type, out _);
			work.selectTargetActions?.ForEach(a => a.selected = a.selectableCards.Take(a.num).Select(c => new Engine.SelectTargetAction.Selected { card = c }).ToList());
			return work;
		}

		static void Call(Engine e, Fighter f, Card card, Pos pos, bool buddy = false)
		{
			// The cost is paid the way Paid does it, together with the engine's own call work for
			// the card.
			e.Call(f, card, buddy, pos, Paid(e, f, card, Data.Card.Cost.Type.Call), e.CreateCallWork(f, card, out _));
		}

		/// <summary>Reads the logs as the screen does, passing every prompt it is not asked to stop at (F1 wins janken).</summary>
		class Reader
		{
			readonly Engine e;
			/// <summary>
			/// The last log read; the next To carries on from it, not from the start of the chain.
			/// </summary>
			Log log;
			/// <summary>
			/// Every log type read is recorded, including the one a To stopped at.
			/// </summary>
			public readonly List<Log.Type> read = new List<Log.Type>();
			public Reader(Engine e) { this.e = e; }

			public Log To(Func<Log, bool> stop)
			{
				while (true)
				{
					log = log?.GetNext() ?? e.PopLog();
					// A null log means the engine is waiting for an answer the Reader does not
					// give; an error state fails the test the same way.
					Assert.True(log != null && !e.isError, "the engine waits for no answer");
					read.Add(log.type);
					if (stop(log)) return log;
					// The fighter of the log's first fighter entry, or null for a log without
					// fighters.
					var f = log.fighters.Count > 0 ? e.GetFighter(log.fighters[0].fighterID) : null;
					switch (log.type)
					{
						// Gu against Choki, with F1's hand given first, settles janken at the
						// first try.
						case Log.Type.Janken: e.Janken(JankenHand.Gu, JankenHand.Choki); break;
						case Log.Type.ChargeAndDraw: e.ChargeAndDraw(null); break;
						// Every play-timing prompt is passed for the fighter it asks.
						case Log.Type.SelectEvokedAutoSkill: case Log.Type.SelectAction: case Log.Type.SelectCounter: e.EndPlayTimingStep(f); break;
						case Log.Type.AttackPhaseAttack: case Log.Type.FinalPhaseAttack: e.EndAttack(); break;
						case Log.Type.ConfirmEndAttackPhase: e.EndAttackPhase(true); break;
						case Log.Type.ConfirmEndFinalPhase: e.EndFinalPhase(true); break;
						// No monster is moved.
						case Log.Type.SelectMonsterMove: e.EndSelectMonsterMove(null, Pos.Free); break;
						// The first skill offered is always chosen, both for multi-attack and for
						// penetrate.
						case Log.Type.SelectMultiAttack: e.EndSelectMultiAttack(log.fighters[0].skills[0]); break;
						case Log.Type.SelectPenetrate: e.EndSelectPenetrate(log.fighters[0].skills[0]); break;
					}
				}
			}

			public Log To(Log.Type type) { return To(l => l.type == type); }

			/// <summary>The turn fighter's next action step in its main phase.</summary>
			public Log Main() { return To(l => l.type == Log.Type.SelectAction && l.playTimingType == Engine.PlayTiming.Type.MainPhase && l.playTimingState == Engine.PlayTiming.State.TurnFighterAction); }
		}

		[Fact]
		public void TwoComputerOpponentsPlayABattleToItsEnd()
		{
			var e = NewFight();
			// One AIManager per fighter, in Fighter.IDs order; the array is then indexed by
			// (int)fighterID, so each ID's int value must match its place in that order.
			var ai = Fighter.IDs.Select(id => { var a = new GameObject("AI").AddComponent<AIManager>(); a.Setup(e, e.GetFighter(id)); return a; }).ToArray();
			Log log = null;
			for (int step = 0; ; step++)
			{
				// Same chain walk as Reader; the step cap of 100000 ends a battle that never
				// finishes.
				log = log?.GetNext() ?? e.PopLog();
				Assert.True(log != null && !e.isError && step < 100000, "the engine waits for no answer");
				if (log.type == Log.Type.Win) break;
				var fl = log.fighters.Count > 0 ? log.fighters[0] : null;
				// me is the AI of the fighter the log names, and turn is the turn fighter's AI;
				// each is null when there is none.
				AIManager me = fl == null ? null : ai[(int)fl.fighterID], turn = e.turnFighter == null ? null : ai[(int)e.turnFighterID];
				switch (log.type)
				{
					// The two prompts no AIManager method answers.
					case Log.Type.Janken: e.Janken((JankenHand)e.rnd.Exec(0, 3), (JankenHand)e.rnd.Exec(0, 3)); break;
					case Log.Type.SelectChangeEquip: e.SelectChangeEquip(false); break;

					case Log.Type.ChargeAndDraw: turn.ChargeAndDraw(log); break;
					case Log.Type.SelectEvokedAutoSkill: me.SelectEvokedAutoSkill(log, log.playTimingType); break;
					case Log.Type.SelectAction: me.PlayTimingAction(log, log.playTimingType); break;
					case Log.Type.SelectCounter: me.PlayTimingCounter(log, log.playTimingType); break;
					case Log.Type.SelectEffectActionAndTargets: me.SelectEffectActionAndTargets(log, fl.effectWork); break;
					case Log.Type.AttackPhaseAttack: turn.AttackPhaseAttack(log); break;
					case Log.Type.FinalPhaseAttack: turn.FinalPhaseAttack(log); break;
					case Log.Type.ConfirmEndAttackPhase: turn.ConfirmEndAttackPhase(log); break;
					case Log.Type.ConfirmEndFinalPhase: turn.ConfirmEndFinalPhase(log); break;
					case Log.Type.SelectMonsterMove: me.SelectMonsterMove(log, fl.cards.Select(c => c.card).ToList()); break;
					case Log.Type.SelectMultiAttack: me.SelectMultiAttack(log, fl.skills); break;
					case Log.Type.SelectPenetrate: me.SelectPenetrate(log, fl.skills); break;
					case Log.Type.SelectDropsByMonsterSizeOver: me.SelectDropsByMonsterSizeOver(log, fl.cards.FirstOrDefault()?.card, fl.position, fl.limitSize); break;
					case Log.Type.SelectSoulGuard:
						// The soul cards are the ones in the fighter entry of type Soul; the first
						// card of the first entry is the one being guarded.
						me.SelectSoulGuard(log, fl.cards[0].card, log.fighters.Find(f => f.type == Log.FighterLog.Type.Soul).cards.Select(c => c.card).ToList());
						break;
					case Log.Type.SelectCounterAttack:
						var skills = log.fighters.Find(f => f.type == Log.FighterLog.Type.None);
						var targets = log.fighters.Find(f => f.type == Log.FighterLog.Type.Attack).cards.Select(c => c.card).ToList();
						// The counterattack is answered by the fighter of the entry of type None,
						// which lists the skills, against the cards of the Attack entry.
						ai[(int)skills.fighterID].SelectCounterAttack(log, skills.skills, targets);
						break;
				}
			}
			// The Win log has exactly one fighter entry, the winner. The loser must have lost by
			// life at or under 0 or by an empty deck.
			var winner = Assert.Single(log.fighters).fighterID;
			var loser = e.GetFighter(Fighter.GetAnotherFighterID(winner));
			Assert.True(loser.isLose && (loser.life <= 0 || loser.deck.Count == 0));
			Assert.False(e.GetFighter(winner).isLose);
		}

		/// <summary>A flow AI's player for that fighter on this engine, as AIManager.Load makes one.</summary>
		static FlowNodePlayer AIPlayer(Engine e, Fighter.ID id)
		{
			var player = new GameObject("AI").AddComponent<FlowNodePlayer>();
			// The engine is set through reflection; the fighter is set directly.
			typeof(FlowNodePlayer).GetProperty("engine").SetValue(player, e);
			player.fighter = e.GetFighter(id);
			return player;
		}

		/// <summary>Records the pins a node's outputs activate.</summary>
		class Probe : FlowNode
		{
			public readonly List<int> pins = new List<int>();
			/// <summary>
			/// Pins are kept in the order they fire, so the test can compare the whole sequence.
			/// </summary>
			public override void OnActivate(int pinID) { pins.Add(pinID); }
		}

		[Fact]
		public void TheComsChecksReadTheBoardAsTheirOutputsAreNamed()
		{
			var e = NewFight(null, null, x => { x.startFromMainPhase = true; Place(x, Fighter.ID.F1, Pos.Left, SCOUT); });
			new Reader(e).To(Log.Type.AttackPhaseAttack);
			var player = AIPlayer(e, Fighter.ID.F1);
			var probe = Node<Probe>(player.gameObject);
			var rush = Node<FlowNode_CheckAttackRushResult>(player.gameObject);
			// Pins 10, 11 and 12 of the check are wired to the same pin numbers on the probe, and
			// the read's pin 1 to probe pin 1.
			foreach (var pin in new[] { 10, 11, 12 }) Link(rush, pin, probe, pin);
			var get = Node<FlowNode_GetPositionParam>(player.gameObject, n => { n.position = Pos.Right; n.getVariableName = "card"; });
			Link(get, 1, probe, 1);

			// The Scout's strike of 1 leaves life 9, well above the border of 4: Normal. From life 5 it goes under it.
			rush.OnActivate(1);
			e.GetFighter(Fighter.ID.F2).life = 5;
			rush.OnActivate(1);
			// The card of an empty position is not there: nothing is written, and the graph goes on.
			get.OnActivate(20);
			// So the first check fires 10, the check at life 5 fires 11, and the read of the empty
			// right position fires 1.
			Assert.Equal(new[] { 10, 11, 1 }, probe.pins);
		}

		[Fact]
		public void TheComsGroupAttackTakesTheBonusOnlyWithAListedCard()
		{
			Card squire = null, scout = null;
			var e = NewFight(null, null, x =>
			{
				x.startFromMainPhase = true;
				squire = Place(x, Fighter.ID.F1, Pos.Left, SQUIRE);
				scout = Place(x, Fighter.ID.F1, Pos.Right, SCOUT);
				Place(x, Fighter.ID.F2, Pos.Center, WARDEN);
			});
			new Reader(e).To(Log.Type.AttackPhaseAttack);
			var player = AIPlayer(e, Fighter.ID.F1);
			Node<FlowNode_TryAttack>(player.gameObject, n => { n.defenderPosition = Pos.Center; n.additionalOffense = 1500; n.additionalConditionAttackerCardIDs = new[] { SQUIRE }; }).OnActivate(1);
			// The Scout's 4000 alone falls short of the Warden's 5000; with the listed Squire the bonus counts.
			Assert.True(player.isFinish);
			// Both placed monsters attack together, in the order the engine lists them: Squire,
			// then Scout.
			Assert.Equal(new[] { squire, scout }, e.attackState.attackers);
		}

		[Fact]
		public void TheComPaysTheGaugeCardsItNamesAndAnswersASelectionWithNoTargetIDsSet()
		{
			var e = NewFight(new[] { LANCER, INSIGHT, COLOSSUS, COLOSSUS, SQUIRE, SQUIRE, SCOUT, WARDEN }, null, x =>
			{
				x.startFromMainPhase = true;
				// Insight is placed third on the deck, which the setup hook leaves to
				// PickAHandCardFirst together with Insight's first skill.
				PickAHandCardFirst(x.GetFighter(Fighter.ID.F1).deck.cards.First(c => c.GetData().id == INSIGHT).skills[0].data);
			});
			var r = new Reader(e);
			var f1 = e.GetFighter(Fighter.ID.F1);
			r.Main();
			var player = AIPlayer(e, Fighter.ID.F1);
			// The Lancer's cost is paid with the gauge card the node names, not the first one.
			var named = f1.gauge.cards[1];
			Node<FlowNode_TryCall>(player.gameObject, n => { n.type = FlowNode_TryCall.Type.CardID; n.cardID = LANCER; n.costCardIDs = new[] { named.GetData().id }; }).OnActivate(1);
			Assert.True(player.isFinish);
			// The named card, the second in the gauge, is the one dropped.
			Assert.Equal(Pos.Drop, named.state.position);

			// Neither the cast nor the answer to Insight's selection has target card IDs set.
			r.Main();
			int deck = f1.deck.Count;
			player.Restart();
			// The cast node works from the fighter's evoked skills, so they are handed to the
			// player after Restart.
			player.evokedSkills = f1.evokedSkills;
			Node<FlowNode_TryCast>(player.gameObject, n => { n.type = FlowNode_TryCast.Type.SkillID; n.skillID = 20; }).OnActivate(1);
			Assert.True(player.isFinish);
			var select = r.To(Log.Type.SelectEffectActionAndTargets);
			player.Restart();
			player.work = select.fighters[0].effectWork;
			Node<FlowNode_TrySelectActionAndTargets>(player.gameObject, n => n.skillID = 20).OnActivate(FlowNode_TrySelectActionAndTargets.PIN_INPUT);
			Assert.True(player.isFinish);
			r.Main();
			// Insight resolved: two cards drawn.
			Assert.Equal(deck - 2, f1.deck.Count);
			Assert.Equal(INSIGHT, f1.drop.cards.Last().GetData().id);
		}

		[Fact]
		public void CostsAreRefusedWhenShortAndCallsOverTheSizeLimitDropAMonster()
		{
			// With a start charge of 1, F1's gauge begins with a single card.
			var e = NewFight(new[] { LANCER, LANCER, COLOSSUS, SQUIRE, SCOUT, SQUIRE }, null, x => x.GetFighter(Fighter.ID.F1).startChargeNum = 1);
			var r = new Reader(e);
			var f1 = e.GetFighter(Fighter.ID.F1);
			r.Main();
			var lancer = InHand(f1, LANCER);
			Call(e, f1, lancer, Pos.Center);
			// The opponent may counter the call before it resolves.
			var counter = r.To(Log.Type.SelectCounter);
			Assert.Equal(Fighter.ID.F2, counter.fighters[0].fighterID);
			Assert.Same(lancer, counter.action.card);
			Assert.Equal(Pos.Hand, lancer.state.position);
			e.EndPlayTimingStep(e.GetFighter(Fighter.ID.F2));
			r.Main();
			Assert.Equal(Pos.Center, lancer.state.position);
			// The Lancer's call used up the one gauge card, which went to the drop.
			Assert.Empty(f1.gauge.cards);
			Assert.Single(f1.drop.cards);

			var exec = e.GetCurrentExecType();
			var ng = e.CanCall(f1, InHand(f1, LANCER), false, exec, Pos.Left);
			// A second Lancer cannot pay with an empty gauge, and that objection is fatal.
			Assert.True(ng.IsFatal() && ng.results[0].result == CardSelectNG.Result.CardNumNotMatch);
			var colossus = InHand(f1, COLOSSUS);
			f1.life = 1;
			// From life 1 the Colossus's cost cannot be paid.
			Assert.Equal(CardSelectNG.Result.NotEnoughLife, e.CanCall(f1, colossus, false, exec, Pos.Left).results[0].result);
			f1.life = 10;
			f1.monsterSizeLimit = 2;
			// With a limit of 2 the Colossus, size 3, is too big on its own.
			Assert.Equal(CardSelectNG.Result.MonsterSizeOver, e.CanCall(f1, colossus, false, exec, Pos.Left).results[0].result);
			f1.monsterSizeLimit = 3;

			ng = e.CanCall(f1, colossus, false, exec, Pos.Left);
			// With a limit of 3 it fits alone but not next to the Lancer, and that objection is
			// not fatal, so the call can go ahead.
			Assert.True(!ng.IsFatal() && ng.results[0].result == CardSelectNG.Result.MonsterSizeOverSum);
			Call(e, f1, colossus, Pos.Left);
			var over = r.To(Log.Type.SelectDropsByMonsterSizeOver);
			// The call took 1 life, from 10 to 9, and the engine now asks for drops against a
			// limit of 3.
			Assert.Equal(9, f1.life);
			Assert.Equal(3, over.fighters[0].limitSize);
			Assert.Same(colossus, over.fighters[0].cards[0].card);
			e.SelectDropsByMonsterSizeOver(f1, new List<Card> { lancer });
			e.EndSelectDropsByMonsterSizeOver();
			r.Main();
			Assert.Equal(Pos.Drop, lancer.state.position);
			Assert.Equal(Pos.Left, colossus.state.position);
		}

		[Fact]
		public void TheBuddyIsCalledOnceAndTheFirstTurnAllowsOneSoloAttack()
		{
			// F2 starts with a Squire in its centre, the target of the attack.
			var e = NewFight(new[] { SQUIRE, LANCER, SQUIRE, SCOUT, SCOUT, SCOUT }, null, x => Place(x, Fighter.ID.F2, Pos.Center, SQUIRE));
			var r = new Reader(e);
			Fighter f1 = e.GetFighter(Fighter.ID.F1), f2 = e.GetFighter(Fighter.ID.F2);
			r.Main();
			var squire = InHand(f1, SQUIRE);
			var buddy = f1.buddy.cards[0];
			Call(e, f1, squire, Pos.Left, true);
			r.Main();
			// The buddy zone's card is called and the hand's copy takes its place; the call heals.
			Assert.Equal(Pos.Left, buddy.state.position);
			Assert.Equal(Pos.Buddy, squire.state.position);
			// Life went from 10 to 11 with the buddy call.
			Assert.Equal(11, f1.life);
			// A second buddy call in the same fight is refused.
			Assert.Equal(CardSelectNG.Result.BuddyCallAlreadyDone, e.CanCall(f1, InHand(f1, SQUIRE), true, e.GetCurrentExecType(), Pos.Right).results[0].result);
			var lancer = InHand(f1, LANCER);
			Call(e, f1, lancer, Pos.Center);

			r.To(Log.Type.AttackPhaseAttack);
			var target = f2.center.cards[0];
			// On the first turn, two attackers together are refused.
			Assert.Contains(e.CanAttack(new List<Card> { lancer, buddy }, target, false).results, x => x.result == CardSelectNG.Result.FirstTurnAttackNoCollaboration);
			e.Attack(new List<Card> { lancer }, target);
			r.To(Log.Type.StartTurn);
			// Penetrate: destroying the center deals the attacker's strike.
			Assert.Equal(Pos.Drop, target.state.position);
			// The Lancer alone destroys the Squire and still takes F2 from 10 to 8 life.
			Assert.Equal(8, f2.life);
			Assert.Contains(Log.Type.FirstTurnAttackOnlyOnce, r.read);
			// Only one attack is offered in the first turn, with no final-phase attack.
			Assert.Single(r.read, Log.Type.AttackPhaseAttack);
			Assert.DoesNotContain(Log.Type.FinalPhaseAttack, r.read);
		}

		[Fact]
		public void ACounterSpellCastInBattleWaitsOnACounterWindowThenHoldsTheDefenderForTheBattle()
		{
			Card lancer = null, warden = null;
			// Shield is stacked on top of F2's deck, so it is in F2's hand.
			var e = NewFight(null, new[] { SHIELD }, x =>
			{
				x.startFromMainPhase = true;
				lancer = Place(x, Fighter.ID.F1, Pos.Center, LANCER);
				warden = Place(x, Fighter.ID.F2, Pos.Center, WARDEN);
			});
			var r = new Reader(e);
			var f2 = e.GetFighter(Fighter.ID.F2);
			r.To(Log.Type.AttackPhaseAttack);
			e.Attack(new List<Card> { lancer }, warden);
			// Waits for F2's action step inside the battle, the moment it can answer the attack.
			r.To(l => l.type == Log.Type.SelectAction && l.playTimingType == Engine.PlayTiming.Type.Battle && l.fighters[0].fighterID == Fighter.ID.F2);
			var shield = f2.evokedSkills.Find(s => s.card.GetData().id == SHIELD);
			e.Cast(f2, shield, Paid(e, f2, shield.card, Data.Card.Cost.Type.Cast), e.CreateSkillWork(f2, shield, out _));
			var counter = r.To(Log.Type.SelectCounter);
			Assert.Equal(Fighter.ID.F1, counter.fighters[0].fighterID);
			Assert.Same(shield.card, counter.action.card);
			// While F1 may still counter, the Shield has not resolved and the Warden's defense is
			// unchanged.
			Assert.Equal(5000, warden.param.defense);
			e.EndPlayTimingStep(e.GetFighter(Fighter.ID.F1));
			var miss = r.To(Log.Type.AttackMiss);
			// The miss log's defender snapshot shows the defense doubled to 10000.
			Assert.Equal(10000, miss.fighters.Find(f => f.type == Log.FighterLog.Type.Defence).cards[0].param.defense);
			// The boost lasted for the battle only.
			Assert.Equal(5000, warden.param.defense);
			Assert.Equal(Pos.Center, warden.state.position);
		}

		[Fact]
		public void ALinkAttackAddsOffenseAndASoulGuardKeepsTheMonster()
		{
			Card scout = null, squire = null, warden = null, soul = null;
			var e = NewFight(null, null, x =>
			{
				x.startFromMainPhase = true;
				scout = Place(x, Fighter.ID.F1, Pos.Center, SCOUT);
				squire = Place(x, Fighter.ID.F1, Pos.Left, SQUIRE);
				warden = Place(x, Fighter.ID.F2, Pos.Left, WARDEN);
				soul = Place(x, Fighter.ID.F2, Pos.Soul, SQUIRE);
				// The placed Squire is made the Warden's soul, so it can guard the Warden.
				soul.SetSoulMaster(warden);
			});
			var r = new Reader(e);
			r.To(Log.Type.AttackPhaseAttack);
			// 4000 and 3000 each fall short of 5000 defense; together they hit.
			e.Attack(new List<Card> { scout, squire }, warden);
			var guard = r.To(Log.Type.SelectSoulGuard);
			Assert.Same(warden, guard.fighters[0].cards[0].card);
			Assert.Equal(DropReason.Attacked, guard.dropReason);
			// Choosing the soul card to guard sends it to the drop in place of the Warden.
			e.SelectSoulGuard(soul);
			r.To(Log.Type.AttackPhaseAttack);
			Assert.Equal(Pos.Left, warden.state.position);
			Assert.Equal(Pos.Drop, soul.state.position);
		}

		[Fact]
		public void RefusedInputPutsTheEngineInItsErrorState()
		{
			var e = NewFight();
			var f1 = e.GetFighter(Fighter.ID.F1);
			new Reader(e).Main();
			var deckCard = f1.deck.cards[0];
			// A call from the deck with no cost work is refused: the engine goes into its error
			// state and the card stays in the deck.
			e.Call(f1, deckCard, false, Pos.Center, null, e.CreateCallWork(f1, deckCard, out _));
			Assert.True(e.isError);
			Assert.Equal(Pos.Deck, deckCard.state.position);

			e = NewFight(new[] { SWORD });
			f1 = e.GetFighter(Fighter.ID.F1);
			new Reader(e).To(Log.Type.AttackPhaseAttack);
			var sword = InHand(f1, SWORD);
			// Equipping during the attack phase is refused in the same way, and the sword stays in
			// the hand.
			e.Equip(f1, sword, false, null, e.CreateEquipWork(f1, sword, out _));
			Assert.True(e.isError);
			Assert.Equal(Pos.Hand, sword.state.position);
		}
	}
}
