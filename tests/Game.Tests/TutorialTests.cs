using System;
using System.Linq;
using BF;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
	/// <summary>A tutorial battle, driven by a graph that the test writes into the asset the battle loads.</summary>
	public class TutorialTests : GameTest
	{
		/// <summary>The prefab "Tutorial/(name)" the battle will load, whose graph starts from the node returned.</summary>
		static FlowNode_TutorialStart Graph(string name, out GameObject graph)
		{
			graph = Resources.Load<GameObject>("Tutorial/" + name);
			return Node<FlowNode_TutorialStart>(graph);
		}

		static Fight StartTutorial(string name)
		{
			var data = Data.Instance;
			var fight = Fight.Create(new Fight.SInitParam { mode = Fight.Mode.SINGLE, deck1 = data.decks[0], deck2 = data.decks[1], tutorial = new Data.Tutorial { dataName = name }, seed = 3 }, null);
			FrameLoop.RunFrame();
			return fight;
		}

		static bool RunTo(Fight fight, string step)
		{
			for (int i = 0; i < 600 && Step(fight) != step; i++) FrameLoop.RunFrame();
			return Step(fight) == step;
		}

		/// <summary>Waits for the player's turn to act, then passes (or skips the auto skills) and confirms it.</summary>
		static void Pass(Fight fight)
		{
			Assert.True(RunTo(fight, "StatePlayTimingSelectCard"));
			Find<SelectHandCards>().OnClickCancel();
			Find<YesNoDialog>()?.OnClick(true);
		}

		[Fact]
		public void ATutorialGraphSetsUpTheBattleShowsItsMessageAndLetsTheBattleGoOnAfterTheClick()
		{
			StartGame();
			var start = Graph("First", out var graph);
			var life = Node<FlowNode_TutorialSetStartLife>(graph, n => n.life = 3);
			var hand = Node<FlowNode_TutorialSetStartHandNum>(graph, n => n.num = 2);
			var squire = Node<FlowNode_TutorialSetStartCard>(graph, n => { n.fighterID = Fighter.ID.F2; n.position = BF.Stage.Position.Center; n.cardIDs = new[] { 2 }; });
			var janken = Node<FlowNode_TutorialSetJanken>(graph);
			var fromMain = Node<FlowNode_TutorialStartFromMainPhase>(graph);
			var wait = Node<FlowNode_TutorialWaitForTiming>(graph, n => n.timing = Tutorial.Timing.StartMainPhaseAction);
			var message = Node<FlowNode_TutorialMessage>(graph, n => n.msg = "MSG2002");
			var click = Node<FlowNode_TutorialOnButtonClick>(graph, n => n.buttonType = Tutorial.Button.Type.SelectHandCancel);
			var close = Node<FlowNode_TutorialMessage>(graph);
			var finish = Node<FlowNode_FinishPlayer>(graph);
			Link(start, 1, life);
			Link(life, 10, hand);
			Link(hand, 10, squire);
			Link(squire, 10, janken, 2); // the player wins janken
			Link(janken, 10, fromMain);
			Link(fromMain, 10, wait);
			Link(wait, 10, message);
			Link(message, 10, click);
			Link(click, 11, close, 2);
			Link(close, 10, finish);

			var fight = StartTutorial("First");
			Fighter me = fight.engine.GetFighter(Fighter.ID.F1);
			Assert.Equal(3, me.life);
			Assert.Equal(2, me.hand.cards.Count);
			Assert.Equal(Fighter.ID.F1, fight.engine.turnFighterID);

			// The main phase's timing is the graph's: its message is up while the player picks.
			Pass(fight);
			Assert.True(RunTo(fight, "StatePlayTimingSelectCard"));
			var shown = Tutorial.Instance.GetComponentInChildren<TutorialMessage>();
			Assert.Equal(MessageManager.Instance.GetMessage("MSG2002"), shown.messageText.text);
			var player = fight.GetComponentInChildren<FlowNodePlayer>();
			Assert.False(player.isFinish);

			// The click the graph waits for closes the message, ends the graph and ends the main phase.
			Find<SelectHandCards>().OnClickCancel();
			Assert.True(player.isFinish);
			Find<YesNoDialog>().OnClick(true);
			Assert.True(RunTo(fight, "StatePlayTimingSelectCard"));
			Assert.Equal(Engine.Phase.Attack, fight.engine.phase);
			Assert.Null(Tutorial.Instance.GetComponentInChildren<TutorialMessage>());

			// The enemy's squire, placed before the fight, is on the board.
			var squireCard = fight.engine.GetFighter(Fighter.ID.F2).GetCardList(BF.Stage.Position.Center).cards[0];
			Assert.Equal(new[] { squireCard.uniqueID }, fight.GetComponentsInChildren<StageFighterField>().Single(f => f.gameObject.name == "FieldF2").centerCards.cards);
		}

		[Fact]
		public void AClaimedTimingHoldsTheBattleUntilTheTutorialIsIdleThenItsLogRunsAgain()
		{
			StartGame();
			PickAHandCardFirst(Data.Instance.skills.Find(s => s.id == 20));
			var start = Graph("Hold", out var graph);
			var hand = Node<FlowNode_TutorialSetStartCard>(graph, n => { n.fighterID = Fighter.ID.F1; n.position = BF.Stage.Position.Hand; n.cardIDs = new[] { 8 }; });
			var fromMain = Node<FlowNode_TutorialStartFromMainPhase>(graph);
			var select = Node<FlowNode_TutorialWaitForTiming>(graph, n => n.timing = Tutorial.Timing.SelectEffectActionAndTargets);
			var selectTap = Node<FlowNode_TutorialWaitForTap>(graph);
			var wait = Node<FlowNode_TutorialWaitForTiming>(graph, n => n.timing = Tutorial.Timing.StartAttackPhaseAttack);
			var touchOff = Node<FlowNode_TutorialTouch>(graph);
			var tap = Node<FlowNode_TutorialWaitForTap>(graph);
			var finish = Node<FlowNode_FinishPlayer>(graph);
			Link(start, 1, hand);
			Link(hand, 10, fromMain);
			Link(fromMain, 10, select);
			Link(select, 10, touchOff, 2);
			Link(touchOff, 10, selectTap);
			Link(selectTap, 10, wait);
			Link(wait, 10, tap);
			Link(tap, 10, finish);

			// Insight cast in the main phase: the graph holds its selection, and after a tap the selection is asked.
			var fight = StartTutorial("Hold");
			Pass(fight);
			Assert.True(RunTo(fight, "StatePlayTimingSelectCard"));
			Find<SelectHandCards>().GetComponentsInChildren<SelectHandCardsItem>().First(i => i.GetCard().GetData().id == 8).OnClick();
			FrameLoop.RunFrames(2);
			Assert.True(Press(ConfirmCardsButton.ButtonInfo.Type.Cast));
			FrameLoop.RunFrames(2);
			Find<SelectGauge>().GetComponentInChildren<SelectGaugeItem>().OnClick();
			Find<SelectGauge>().OnClickDecide();
			Assert.True(RunTo(fight, "StateWaitForTutorial"));
			FrameLoop.RunFrames(60);
			Assert.Equal("StateWaitForTutorial", Step(fight));
			Tutorial.Instance.OnPointerClick(new PointerEventData());
			Assert.True(RunTo(fight, "StateSelectEffectTargetCards"));
			Find<SelectHandCards>().OnClickCancel();

			// The main and the attack phase each ask for auto skills and then for an action.
			for (int i = 0; i < 4; i++) Pass(fight);
			Assert.True(RunTo(fight, "StateWaitForTutorial"));

			// A tap on the tutorial's guard ends the graph; the attack log then runs again, unclaimed.
			Tutorial.Instance.OnPointerClick(new PointerEventData());
			Assert.True(RunTo(fight, "StateSelectAttack"));
		}

		[Fact]
		public void UnderTheButtonLimitAClickNoHookTakesIsRefused()
		{
			StartGame();
			Tutorial.Open();
			var graph = new GameObject("Graph");
			graph.SetActive(false);
			var player = graph.AddComponent<FlowNodePlayer>();
			var limit = Node<FlowNode_TutorialDisableButton>(graph, n => n.limitType = Tutorial.ButtonLimitType.All);
			var hook = Node<FlowNode_TutorialOnButtonClick>(graph, n => { n.buttonType = Tutorial.Button.Type.SelectHand; n.cardID = 5; });
			var refused = Node<FlowNode_SetVariable>(graph, n => { n.variableNameB = "refused"; n.valueA = 1; });
			var clicked = Node<FlowNode_SetVariable>(graph, n => { n.variableNameB = "clicked"; n.valueA = 1; });
			Link(limit, 11, refused);
			Link(hook, 11, clicked);
			graph.SetActive(true);
			limit.OnActivate(1);
			hook.OnActivate(1);

			Assert.False(Tutorial.Instance.NoticeButtonClick(new Tutorial.Button { type = Tutorial.Button.Type.SelectHand, cardID = 7 }));
			Assert.Equal(1, player.Get("refused").intValue);
			Assert.True(Tutorial.Instance.NoticeButtonClick(new Tutorial.Button { type = Tutorial.Button.Type.SelectHand, cardID = 5 }));
			Assert.Equal(1, player.Get("clicked").intValue);
			// The hook is used up by its click: the next one is limited again.
			Assert.False(Tutorial.Instance.NoticeButtonClick(new Tutorial.Button { type = Tutorial.Button.Type.SelectHand, cardID = 5 }));
		}
	}
}
