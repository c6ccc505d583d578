/*
 * Plays single battles against the COM through the menus and the battle screen, the way a player
 * would. StartSingle goes through MenuBattle, the deck list and the COM list, then returns the
 * Fight found under StageRoot. Each test advances frames and answers whatever the Fight's current
 * step (read with Step) asks for, through Find, Press and Click. Click hands Fight a pointer event
 * aimed at a board slot. RunTo, RunToMyMainPhase and CallMonsters drive a battle to a wanted step;
 * the last two use a seeded fight built with Fight.Create, not the menus. Tests read console
 * output with ConsoleOutput and the save file in dataDir.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BF;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Pos = BF.Stage.Position;

namespace Game.Tests
{
	/// <summary>Single play against the COM, through the battle screen as the menus start it.</summary>
	public class BattleTests : GameTest
	{
		/// <summary>
		/// Each click gets Run() frames so the next menu can open; the COM choice gets two so the
		/// Fight exists under StageRoot before it is looked up.
		/// </summary>
		static Fight StartSingle()
		{
			StartGame();
			Open<MenuBattle>().OnClickSingle();
			Run();
			Find<DeckSelectItem>().OnClick();
			Run();
			Find<COMSelectItem>().OnClick();
			Run(2);
			return StageRoot.Instance.GetComponentInChildren<Fight>();
		}

		static StagePositionSelecter Slot(Fighter.ID id, Func<StagePositionSelecter, bool> which)
		{
			// Returns the first selecter on the board that belongs to that fighter and passes the
			// predicate, or null when none does.
			return StageRoot.Instance.GetComponentsInChildren<StagePositionSelecter>().FirstOrDefault(s => s.fighterID == id && which(s));
		}

		/// <summary>A click on a board slot, as the event system delivers it.</summary>
		static void Click(Fight fight, StagePositionSelecter slot)
		{
			// Only the raycast target is filled in; Fight reads the clicked slot from it, as from
			// a real event-system click.
			var data = new PointerEventData();
			data.pointerCurrentRaycast.gameObject = slot.gameObject;
			fight.OnPointerClick(data);
		}

		/// <summary>
		/// The player plays every card the hand offers (calls, buddy call, equip, spells, charge), attacks
		/// with the first attacker that can, answers every prompt, and the COM plays on its rules.
		/// </summary>
		[Fact]
		public void ABattleAgainstTheComPlaysToItsResultAndReturnsToTheMenus()
		{
			var fight = StartSingle();
			var me = Fighter.ID.F1;
			var used = new HashSet<string>();
			string step = null;
			int tries = 0, idle = 0;
			// fight is never reassigned here; as a Unity object it compares equal to null once
			// destroyed, which ends the loop when the battle is over.
			for (int frame = 0; fight != null; frame++)
			{
				// Fails after 60000 frames in total or 900 frames in one step, and the message
				// names the step that stalled.
				Assert.True(frame < 60000 && idle < 900, "the battle stopped at " + step);
				FrameLoop.RunFrame();
				string now = fight == null ? "" : Step(fight);
				// idle counts frames spent in the same step, and tries is reset when the step
				// changes, so every step's attempt counters start from zero.
				idle = now == step ? idle + 1 : 0;
				tries = now == step ? tries : 0;
				step = now;
				// Acts only when idle is 3, 7, 11 and so on: it waits three frames in a new step,
				// then retries every fourth frame until the step changes.
				if (idle % 4 != 3) continue;
				var handUI = Find<SelectHandCards>();
				// An open yes/no dialog is always answered yes first, whatever the step.
				if (Find<YesNoDialog>() is YesNoDialog dialog)
				{
					dialog.OnClick(true);
					continue;
				}
				switch (step)
				{
					// frame % 3 varies the chosen hand between attempts, so repeated janken draws
					// do not repeat the same choice.
					case "StateJankenSelectHand": Find<JankenSelectHand>()?.OnClickButton(frame % 3); break;
					case "StateYesNoDialog": Find<YesNoDialog>()?.OnClick(true); break;
					// The result window's type (such as Win, Lose or Draw) is recorded for the
					// final assertion. The `1 is the runtime's name suffix for a generic type with
					// one parameter.
					case "StateWaitForResult`1": used.Add(Find<GameResultUI>().type.ToString()); Find<GameResultUI>().OnClickClose(); break;
					case "StateConfirmDropCard": Find<ConfirmCardList>().ForceClose(); break;
					case "StateSelectCounter": Press(ConfirmCardsButton.ButtonInfo.Type.Next); break;
					case "StateSelectMonsterMoveCard": Find<SelectFieldPosition>().OnClickEnd(); break;
					case "StateSelectTargetCards": handUI.OnClickCancel(); break;
					// The call goes to the first of the player's selectable slots that is a
					// monster position.
					case "StateSelectCallPosition": Click(fight, Slot(me, s => s.selectable && BF.Stage.monsterPositions.Contains(s.position))); break;
					// The first selectable opponent slot becomes the defender, and reaching this
					// step counts as an attack.
					case "StateSelectDefender": Click(fight, Slot(Fighter.ID.F2, s => s.selectable)); used.Add("Attack"); break;
					case "StateSelectCounterAttack":
					case "StateSelectDropsByMonsterSizeOver":
						// A counterattack is chosen on the turn fighter's board; size-over drops
						// are chosen from the player's own board.
						Click(fight, Slot(step == "StateSelectCounterAttack" ? fight.engine.turnFighterID : me, s => s.selectable));
						if (Find<ConfirmPosition>() is ConfirmPosition confirm)
							((Button)typeof(ConfirmPosition).GetField("selectButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(confirm)).onClick.Invoke();
						break;
					case "StateSelectGauge":
						// Picks only the first unselected gauge card, then asks to decide; if that
						// is not enough, the step repeats on a later attempt.
						foreach (var item in Find<SelectGauge>().GetComponentsInChildren<SelectGaugeItem>()) if (!item.selected) { item.OnClick(); break; }
						Find<SelectGauge>()?.OnClickDecide();
						break;
					case "StateSelectEffectTargetCards":
						// Presses Select, or failing that Call, and only when neither button
						// exists decides on the hand window.
						if (!Press(ConfirmCardsButton.ButtonInfo.Type.Select) && !Press(ConfirmCardsButton.ButtonInfo.Type.Call)) handUI.OnClickDecide();
						break;
					case "StateSelectAttack":
						// An attacker is picked only on the first attempt in this step. Later
						// attempts, or an attacker whose window has no Attack button, end the
						// phase instead.
						var attacker = tries++ == 0 ? Slot(me, s => s.selectable) : null;
						if (attacker != null)
						{
							Click(fight, attacker);
							Run(2);
							if (Press(ConfirmCardsButton.ButtonInfo.Type.Attack)) break;
							Press(ConfirmCardsButton.ButtonInfo.Type.Close);
						}
						Find<SelectFieldPosition>().OnClickEnd();
						break;
					case "StatePlayTimingSelectCard":
					case "StateChargeAndDrawSelect":
						// The counter step in the COM's turn passes; going to attack or ending the turn is the COM's.
						if (step == "StatePlayTimingSelectCard" && fight.engine.turnFighterID != me)
						{
							Assert.DoesNotContain(handUI.CurrentButtonType(), new[] { SelectHandCards.ButtonType.ToAttack, SelectHandCards.ButtonType.Turnend });
							used.Add("Counter");
						}
						var cards = handUI.GetComponentsInChildren<SelectHandCardsItem>();
						// tries walks the hand one card per attempt: the first attempt clicks card
						// 0, the next card 1. Once every card has been tried, the step is
						// cancelled.
						if (tries++ < cards.Length)
						{
							cards[tries - 1].OnClick();
							Run(2);
							var kinds = new[] { "BuddyCall", "Call", "Equip", "Cast", "ChargeAndDraw" };
							// The first kind whose button exists and can be pressed wins;
							// Enum.Parse turns the names into button types, and only a pressed
							// kind is recorded.
							var done = kinds.FirstOrDefault(k => Press((ConfirmCardsButton.ButtonInfo.Type)Enum.Parse(typeof(ConfirmCardsButton.ButtonInfo.Type), k)));
							if (done != null) used.Add(done);
							else Press(ConfirmCardsButton.ButtonInfo.Type.Close);
							break;
						}
						handUI.OnClickCancel();
						break;
				}
			}
			// After the Fight is gone the menus must be back, and Call, Attack, Counter and one
			// result must all have come up during play.
			Run();
			Assert.NotNull(Open<MenuBattle>());
			Assert.Contains("Call", used);
			Assert.Contains("Attack", used);
			Assert.Contains("Counter", used);
			Assert.True(used.Contains("Win") || used.Contains("Lose") || used.Contains("Draw"));
		}

		[Fact]
		public void TheLogsPlayInTheirTreeOrderAndAClickOutsideItsStepIsNotTaken()
		{
			string log = ConsoleOutput(() =>
			{
				var fight = StartSingle();
				// Up to 600 frames to reach janken, with nothing answered on the way.
				for (int i = 0; i < 600 && Step(fight) != "StateJankenSelectHand"; i++) FrameLoop.RunFrame();
				Assert.Equal("StateJankenSelectHand", Step(fight));
				// A click on the player's centre slot during janken must leave the step unchanged
				// and only write a refusal message to the log.
				Click(fight, Slot(Fighter.ID.F1, s => s.position == Pos.Center));
				Assert.Equal("StateJankenSelectHand", Step(fight));
			});
			// Lines starting "*** " name the logs as they run; the prefix is cut off, and the
			// exact list checks both which logs ran before janken and their order.
			var executed = log.Split('\n').Where(l => l.StartsWith("*** ")).Select(l => l.Substring(4).Trim()).ToArray();
			Assert.Equal(new[] { "Setup", "FightStart", "ShuffleDeck", "DrawFromDeck", "ChargeFromDeck", "Janken" }, executed);
			Assert.Contains("Fight: the click on", log);
		}

		[Fact]
		public void ACallPositionIsOnlyTakenOnThePlayersOwnFreeMonsterSlots()
		{
			var fight = StartSingle();
			var me = fight.engine.GetFighter(Fighter.ID.F1);
			Card monster = null;
			Pos free = Pos.Free;
			// Every tenth frame it answers janken with button 0, accepts dialogs, closes drop
			// lists and presses Next. It stops once the player's main-phase action offers a
			// monster.
			for (int i = 0; i < 40000 && monster == null; i++)
			{
				FrameLoop.RunFrame();
				if (i % 10 != 9) continue;
				Find<JankenSelectHand>()?.OnClickButton(0);
				Find<YesNoDialog>()?.OnClick(true);
				Find<ConfirmCardList>()?.ForceClose();
				Press(ConfirmCardsButton.ButtonInfo.Type.Next);
				string step = Step(fight);
				if (step == "StatePlayTimingSelectCard" && fight.engine.GetCurrentExecType() == ExecType.MainPhaseAction)
				{
					// The first monster position the player has left empty; CanCall returning null
					// means the engine raises no objection to calling there.
					free = BF.Stage.monsterPositions.FirstOrDefault(p => me.GetCardList(p).Count == 0);
					monster = me.hand.cards.FirstOrDefault(c => c.type == Data.Card.Type.Monster && fight.engine.CanCall(me, c, false, ExecType.MainPhaseAction, free) == null);
				}
				// Until such a monster turns up, the hand and charge steps are cancelled so the
				// battle moves on.
				if (monster == null && (step == "StatePlayTimingSelectCard" || step == "StateChargeAndDrawSelect")) Find<SelectHandCards>().OnClickCancel();
			}
			Assert.NotNull(monster);
			Find<SelectHandCards>().Select(monster);
			Run(2);
			Assert.True(Press(ConfirmCardsButton.ButtonInfo.Type.Call));
			Run(2);
			Assert.Equal("StateSelectCallPosition", Step(fight));

			// Clicks on the opponent's slot and on the player's flag slot must both be refused,
			// leaving the step where it was.
			Click(fight, Slot(Fighter.ID.F2, s => s.position == free));
			Click(fight, Slot(Fighter.ID.F1, s => s.position == Pos.Flag));
			Assert.Equal("StateSelectCallPosition", Step(fight));
			Click(fight, Slot(Fighter.ID.F1, s => s.position == free));
			Assert.NotEqual("StateSelectCallPosition", Step(fight));
			// The COM may counter the call first, and the player passes.
			for (int i = 0; i < 1200 && monster.state.position != free; i++)
			{
				FrameLoop.RunFrame();
				if (i % 10 != 9) continue;
				Find<YesNoDialog>()?.OnClick(true);
				Press(ConfirmCardsButton.ButtonInfo.Type.Next);
				if (Step(fight) == "StatePlayTimingSelectCard") Find<SelectHandCards>().OnClickCancel();
				if (Step(fight) == "StateSelectGauge")
				{
					foreach (var item in Find<SelectGauge>().GetComponentsInChildren<SelectGaugeItem>()) item.OnClick();
					Find<SelectGauge>().OnClickDecide();
				}
			}
			Assert.Equal(free, monster.state.position);
		}

		/// <summary>Runs the battle, answering janken and dialogs, until it asks that step.</summary>
		static void RunTo(Fight fight, string step)
		{
			// At most 6000 frames, answering janken with button 0 and dialogs with yes every tenth
			// frame; the assertion fails if the step was never reached.
			for (int i = 0; i < 6000 && Step(fight) != step; i++)
			{
				FrameLoop.RunFrame();
				if (i % 10 != 9) continue;
				Find<JankenSelectHand>()?.OnClickButton(0);
				Find<YesNoDialog>()?.OnClick(true);
			}
			Assert.Equal(step, Step(fight));
		}

		[Fact]
		public void AnOptionChangedInTheInBattleMenuIsTakenAtOnceAndLeavingEndsTheBattleAsDisconnected()
		{
			var fight = StartSingle();
			RunTo(fight, "StateJankenSelectHand");
			var navigation = Find<FightNavigation>();
			Assert.False(navigation.SkipConfrimPhase);
			navigation.OnClickMenu();
			Run();
			Find<InGameMenu>().OnClickOption();
			Run();
			// The option window's third button is clicked to change one option while the battle is
			// paused in its menu.
			Find<Option>().button3.GetComponent<Button>().OnPointerClick(null);
			Find<Option>().OnClickClose();
			Run();
			Find<InGameMenu>().OnClickClose();
			Run();
			// The navigation takes the new option without a restart, and the save file already
			// holds confirmEndPhase as false.
			Assert.True(navigation.SkipConfrimPhase);
			Assert.Contains("\"confirmEndPhase\":false", File.ReadAllText(Path.Combine(dataDir, "save.json")));

			navigation.OnClickMenu();
			Run();
			Find<InGameMenu>().OnClickEndFight();
			Run();
			// Confirming the end of the fight is captured on the console, which must report the
			// end as Disconnected.
			string log = ConsoleOutput(() => { Find<YesNoDialog>().OnClick(true); Run(); });
			Assert.Contains("the battle ends: Disconnected", log);
			Assert.NotNull(Open<MenuBattle>());
			Assert.Null(StageRoot.Instance.GetComponentInChildren<Fight>());
			// Leaving this way returns to the menus, removes the Fight from the stage and records
			// no friend.
			Assert.Empty(SaveManager.Instance.GetFriendsInfo());
		}

		/// <summary>
		/// Runs a single play of the shipped decks against the first COM with that seed, passing every
		/// step, until the player may play a card in the main phase.
		/// </summary>
		static Fight RunToMyMainPhase(Fight fight, int seed = 0)
		{
			// Only the first call in a test builds the fight, from the first deck against the
			// first COM with the given seed. Later calls just continue the same battle.
			if (fight == null)
			{
				StartGame();
				var com = Data.Instance.coms[0];
				fight = Fight.Create(new Fight.SInitParam { mode = Fight.Mode.SINGLE, deck1 = Data.Instance.decks[0], deck2 = com.deck, com = com, seed = seed }, result => { });
			}
			// Checks every tenth frame and returns as soon as F1 is asked for a main-phase action.
			// Otherwise it answers prompts, cancels play steps and ends attack phases.
			for (int i = 0; i < 20000; i++)
			{
				FrameLoop.RunFrame();
				if (i % 10 != 9) continue;
				string step = Step(fight);
				if (step == "StatePlayTimingSelectCard" && fight.engine.turnFighterID == Fighter.ID.F1 && fight.engine.GetCurrentExecType() == ExecType.MainPhaseAction) return fight;
				Find<JankenSelectHand>()?.OnClickButton(0);
				Find<YesNoDialog>()?.OnClick(true);
				Find<ConfirmCardList>()?.ForceClose();
				Press(ConfirmCardsButton.ButtonInfo.Type.Next);
				if (step == "StatePlayTimingSelectCard" || step == "StateChargeAndDrawSelect") Find<SelectHandCards>().OnClickCancel();
				if (step == "StateSelectAttack") Find<SelectFieldPosition>().OnClickEnd();
			}
			throw new Exception("no main phase of the player; the battle is at " + Step(fight));
		}

		/// <summary>A seeded single play where the player calls each monster, by name, to its slot.</summary>
		static Fight CallMonsters(int seed, params (string name, Pos slot)[] calls)
		{
			Fight fight = null;
			foreach (var call in calls)
			{
				fight = RunToMyMainPhase(fight, seed);
				// The card must be in the hand by that name, or First throws; each call waits for
				// a new main phase of the player.
				Find<SelectHandCards>().Select(fight.engine.GetFighter(Fighter.ID.F1).hand.cards.First(c => c.GetData().name == call.name));
				Run(2);
				Assert.True(Press(ConfirmCardsButton.ButtonInfo.Type.Call));
				Run(2);
				Click(fight, Slot(Fighter.ID.F1, s => s.position == call.slot));
			}
			return fight;
		}

		[Fact]
		public void TheSizeOverDropsAreConfirmedOnceTheFieldFitsTheLimit()
		{
			// The seed deals the player three Squires (size 1) and a Colossus (size 3); the limit is 3.
			var fight = CallMonsters(13, ("Squire", Pos.Center), ("Squire", Pos.Left), ("Colossus", Pos.Right));
			// After the three calls the field's sizes add up to 1 + 1 + 3 = 5, over the limit of
			// 3, so the engine asks which monsters to drop.
			RunTo(fight, "StateSelectDropsByMonsterSizeOver");
			var select = (Button)typeof(ConfirmPosition).GetField("selectButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Find<ConfirmPosition>());
			// Dropping the centre Squire leaves 1 + 3 = 4, still over 3, so select stays disabled.
			// Also dropping the left one leaves 3, and select becomes usable.
			Click(fight, Slot(Fighter.ID.F1, s => s.position == Pos.Center));
			Assert.False(select.interactable);
			Click(fight, Slot(Fighter.ID.F1, s => s.position == Pos.Left));
			Assert.True(select.interactable);
		}

		[Fact]
		public void AFieldMonstersPanelCountsOnlyItsOwnSouls()
		{
			// The seed deals the player a Warden, whose call puts a card in its soul, and a Squire.
			var fight = CallMonsters(1, ("Warden", Pos.Center), ("Squire", Pos.Left));
			// A card's panel and its soul mark, as the card's first frame on the field builds them.
			var priv = BindingFlags.NonPublic | BindingFlags.Instance;
			// Reads the private status panel and its soul image by reflection, and returns null
			// while the slot has no card or the panel is not built yet.
			Func<StageCardManager, GameObject> soulMark = slot =>
			{
				var card = slot.GetComponentInChildren<StageCard>();
				var panel = card == null ? null : typeof(StageCard).GetField("statusInfo", priv).GetValue(card);
				return panel == null ? null : (GameObject)typeof(CardStatusInfo).GetField("soulImage", priv).GetValue(panel);
			};
			var field = fight.stage.GetFighterField(Fighter.ID.F1);
			// Waits up to 600 frames for the left card's panel, the last card called.
			for (int i = 0; i < 600 && soulMark(field.leftCards) == null; i++) FrameLoop.RunFrame();
			Assert.False(soulMark(field.leftCards).activeSelf);
			// The left Squire has no soul, so its mark is hidden; the centre Warden's soul makes
			// its mark show.
			Assert.True(soulMark(field.centerCards).activeSelf);
		}

		/// <summary>A development build's single play is the debug battle, whose debug draw shows at once.</summary>
		[Fact]
		public void TheDebugBattlesDrawAddsAHandCardAtOnceAndAsksThePausedStepOnce()
		{
			// The setting is process-wide; the tests run one at a time.
			Environment.SetEnvironmentVariable("DEVELOPMENT_BUILD", "1");
			try
			{
				var fight = StartSingle();
				RunTo(fight, "StatePlayTimingSelectCard");
				var hand = Find<SelectHandCards>();
				// In the debug battle the hand window shows its debug draw control.
				Assert.True(hand.debugDraw.activeSelf);
				int count = hand.GetComponentsInChildren<SelectHandCardsItem>().Length;
				// The debug draw and the next 100 frames are captured, so the log can be checked
				// for what ran.
				string log = ConsoleOutput(() => { hand.OnDebugDraw(); Run(100); });
				Assert.Equal(count + 1, hand.GetComponentsInChildren<SelectHandCardsItem>().Length);
				Assert.Single(log.Split('\n'), l => l.Trim() == "*** Debug");
				// The debug log runs once, and the play step it paused is started again exactly
				// once; the battle then stays in that step.
				Assert.Single(log.Split('\n'), l => l.Trim() == "InitState:Fight+StatePlayTimingSelectCard");
				Assert.Equal("StatePlayTimingSelectCard", Step(fight));
			}
			finally
			{
				// Cleared in finally, so a failing assertion does not leave later tests in a
				// development build.
				Environment.SetEnvironmentVariable("DEVELOPMENT_BUILD", null);
			}
		}
	}
}
