/*
 * Tests for the battle board and its windows, run frame by frame through FrameLoop. Most tests
 * call StartBoard. It builds an engine from the shipped master data, hands the setup log's card
 * snapshots to a new Stage under StageRoot, and creates one field per fighter. The tests then
 * start slot or window animations and check component state. Tests that only need a window call
 * StartGame alone and open it directly.
 */
using System.Linq;
using BF;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The battle screen's board, built from the engine's setup log.</summary>
	public class BattleScreenTests : GameTest
	{
		/// <summary>
		/// Set only by StartBoard, so they stay null in tests that call StartGame alone.
		/// </summary>
		Engine engine;
		Log setup;
		Stage stage;

		/// <summary>The game's managers, a fight of the shipped decks, and its board built from the setup log.</summary>
		void StartBoard()
		{
			StartGame();
			// The first two decks of the master data meet, with 7 as the setup's first argument;
			// Assert.True fails the test as soon as Setup or StartFight reports false.
			Data data = Data.Load(Resources.Load<TextAsset>("Master/master").text);
			engine = new Engine();
			Assert.True(engine.Setup(7, DeckInfo.FromDeck(data.decks[0]), DeckInfo.FromDeck(data.decks[1])));
			Assert.True(engine.StartFight());
			// The log chain popped right after StartFight; a test can walk on from it with GetNext
			// to later logs such as the first draw.
			setup = engine.PopLog();
			stage = new GameObject("Stage").AddComponent<Stage>();
			stage.transform.SetParent(StageRoot.Instance.transform, false);
			// The stage's cards are built from the log's snapshots, not the engine's live cards,
			// so they keep the setup state until a later log is applied to them.
			stage.SetCards(setup.cards);
			// Only F2's field gets true as the second argument; each field is built from the
			// engine's live fighter of that ID.
			foreach (var id in Fighter.IDs) stage.CreateFighterField(engine.GetFighter(id), id == Fighter.ID.F2);
			// One frame lets the new components run their first frame before a test starts
			// animations.
			FrameLoop.RunFrames(1);
		}

		[Fact]
		public void ALifeChangeAskedAgainWithTheSameValueWaitsForItsStepsAndEachBarGoes()
		{
			StartGame();
			var info = FighterInfo.Open(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Normal), true);
			FrameLoop.RunFrames(1);
			// Life starts at 10, so ten bars ("barList0" to "barList9") are the full scale that
			// the count below reads.
			info.Initialize(10, 0, 0, null);
			var digit = info.transform.Find("life").GetComponentInChildren<UnityEngine.UI.Image>().transform;
			Assert.Equal(Quaternion.identity, digit.localRotation);

			info.ChangeLife(8);
			FrameLoop.RunFrames(5);
			// The same value is asked for again while the first change is still animating; the
			// test expects it to wait, not to end the running animation.
			info.ChangeLife(8);
			FrameLoop.RunFrames(5);
			Assert.False(info.IsAnimationEnd);
			FrameLoop.RunFrames(100);
			Assert.True(info.IsAnimationEnd);
			// Life 8 out of the ten bars leaves exactly eight active.
			Assert.Equal(8, Enumerable.Range(0, 10).Count(i => info.transform.Find("barList" + i).gameObject.activeSelf));
		}

		[Fact]
		public void TheBoardsCardsShowTheLogsSnapshotsNotTheEngine()
		{
			StartBoard();
			var me = engine.GetFighter(Fighter.ID.F1);
			Log draw = null;
			// Each step takes the next log in the current chain and pops a new chain from the
			// engine only when that chain ends; the loop stops at the first DrawFromDeck.
			for (Log log = setup.GetNext() ?? engine.PopLog(); draw == null; log = log.GetNext() ?? engine.PopLog())
			{
				if (log.type == Log.Type.DrawFromDeck) draw = log;
			}
			// F1's entry in the draw log carries the drawn card's snapshot, with the position it
			// has after the draw.
			var drawn = draw.fighters.First(f => f.fighterID == Fighter.ID.F1).cards[0];
			var card = stage.cards[drawn.uniqueID];
			// The board card points at the engine's fighter, while its state is still the setup
			// snapshot: Deck, against the draw log's Hand.
			Assert.Same(me, card.fighter);
			Assert.Equal(BF.Stage.Position.Hand, drawn.card.state.position);
			Assert.Equal(BF.Stage.Position.Deck, card.state.position);

			// Apply takes the log's snapshot, and only then does the board card show the card in
			// the hand.
			card.Apply(drawn);
			Assert.Equal(BF.Stage.Position.Hand, card.state.position);
		}

		[Fact]
		public void ASlotsMoveEffectCallsBackOnceForEachCardItHolds()
		{
			StartBoard();
			var me = engine.GetFighter(Fighter.ID.F1);
			var field = stage.GetFighterField(Fighter.ID.F1);
			field.StartCreateFlagAnim(me.flag.cards[0].uniqueID);
			field.StartCreateBuddyAnim(me.buddy.cards[0].uniqueID);
			// Thirty frames let both creation animations finish before the move effect starts.
			FrameLoop.RunFrames(30);
			int calls = 0;
			// Two IDs are listed but only the flag's card sits in the flag slot, so the callback
			// count shows one call per held card and none for the buddy.
			field.flagCards.PlayMoveEffect(new System.Collections.Generic.List<int> { me.flag.cards[0].uniqueID, me.buddy.cards[0].uniqueID }, () => calls++);
			FrameLoop.RunFrames(60);
			Assert.Equal(1, calls);
		}

		[Fact]
		public void TheCardWindowsHandListBuildsEachCardsButtonsAfresh()
		{
			StartBoard();
			var hand = engine.GetFighter(Fighter.ID.F1).hand.cards;
			var buttons = new[] { new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close), new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmSoul) };
			var window = ConfirmCards.Open(hand[0], (c, info) => { }, buttons);
			window.OpenCardList(hand, c => buttons, null);
			FrameLoop.RunFrames(2);
			var items = window.GetComponentsInChildren<ConfirmHandCardItem>();
			// With i % 2 the clicks go to the first, second, then first card again, so buttons are
			// rebuilt three times.
			for (int i = 0; i < 3; i++)
			{
				items[i % 2].button.onClick.Invoke();
				FrameLoop.RunFrames(1);
			}
			// The soul button's two blank spacers, once.
			Assert.Equal(2, window.buttonsContent.transform.childCount);

			// A second window with a null button selector: clicking a card must leave no
			// ConfirmCardsButton at all.
			window = ConfirmCards.Open(hand[0], (c, info) => { }, buttons);
			window.OpenCardList(hand, null, null);
			FrameLoop.RunFrames(2);
			window.GetComponentInChildren<ConfirmHandCardItem>().button.onClick.Invoke();
			FrameLoop.RunFrames(1);
			Assert.Empty(window.GetComponentsInChildren<ConfirmCardsButton>());
		}

		[Fact]
		public void TheBoardsEndButtonKeepsTheTextItsCallerSetsBeforeItsFirstFrame()
		{
			StartGame();
			var window = SelectFieldPosition.Open(SelectFieldPosition.SelectType.Attacker, type => true);
			// The end button's text is set before the window has run a frame; after two frames the
			// sprite must still be the cancel text, not one the first frame sets up.
			window.SetEndButtonText(SelectFieldPosition.SelectType.Cancel);
			FrameLoop.RunFrames(2);
			Assert.Equal("button_text_cancel", window.textImage.sprite.name);
		}

		[Fact]
		public void TheCallWindowsSelectButtonTakesWhatItsCallerSetsBeforeItsFirstFrame()
		{
			StartBoard();
			var window = SelectCallPosition.Create(UIRoot.Layer.Normal, engine.GetFighter(Fighter.ID.F1).hand.cards[0]);
			// The select button starts disabled; it is enabled before the first frame, and the
			// enabled state must survive that frame.
			Assert.False(window.selectButton.interactable);
			window.SetSelectButtonActive(true);
			FrameLoop.RunFrames(2);
			Assert.True(window.selectButton.interactable);
		}

		[Fact]
		public void ACardWithoutArtIsStillSetUpOnTheBoard()
		{
			StartBoard();
			var flag = engine.GetFighter(Fighter.ID.F1).flag.cards[0];
			// The card's art asset is cleared, so setting up the flag on the board and opening the
			// call window must both cope with a card that has no art.
			flag.GetData().asset = null;
			var field = stage.GetFighterField(Fighter.ID.F1);
			field.StartCreateFlagAnim(flag.uniqueID);
			FrameLoop.RunFrames(2);
			var card = field.flagCards.GetComponentInChildren<StageCard>(true);
			// The front object's visibility follows the stage snapshot's isFront even without art.
			Assert.Equal(stage.cards[flag.uniqueID].state.isFront, card.front.activeSelf);
			SelectCallPosition.Create(UIRoot.Layer.Normal, flag);
			// The test has no assertion after this; it passes if the window's first frame throws
			// nothing.
			FrameLoop.RunFrames(1);
		}

		[Fact]
		public void ACardSetOnTheFieldWhileAChargeStillMovesInLeavesTheGaugeToFinish()
		{
			StartBoard();
			var field = stage.GetFighterField(Fighter.ID.F1);
			var deck = engine.GetFighter(Fighter.ID.F1).deck.cards;
			// The gauge's card count before the charge; two charged cards must be added to it.
			int gauge = field.gaugeList.cards.Count;
			field.StartChargeFromDeckAnim(new System.Collections.Generic.List<int> { deck[0].uniqueID, deck[1].uniqueID });
			// The set-card animation starts in the same frame as the two-card charge, while the
			// charge cards are still moving to the gauge.
			field.StartSetCardAnim(BF.Stage.Position.Center, deck[2].uniqueID, StageCard.AppearType.Normal);
			FrameLoop.RunFrames(30);
			Assert.True(field.gaugeList.isAnimEnd);
			// After thirty frames the gauge animation has ended and both charged cards are in the
			// gauge, so the set-card animation did not cut the charge short.
			Assert.Equal(gauge + 2, field.gaugeList.GetComponentsInChildren<StageCard>().Length);
		}
	}
}
