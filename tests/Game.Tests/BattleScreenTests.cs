using System;
using System.Collections.Generic;
using System.Linq;
using BF;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The battle screen's board and windows with no art: what the battle waits on ends.</summary>
	public class BattleScreenTests : GameTest
	{
		Engine engine;
		Log setup;
		Stage stage;

		/// <summary>The game's managers, a fight of the shipped decks, and its board built from the setup log.</summary>
		void StartBoard()
		{
			StartGame();
			Data data = Data.Load(Resources.Load<TextAsset>("Master/master").text);
			engine = new Engine();
			Assert.True(engine.Setup(7, DeckInfo.FromDeck(data.decks[0]), DeckInfo.FromDeck(data.decks[1])));
			Assert.True(engine.StartFight());
			setup = engine.PopLog();
			stage = new GameObject("Stage").AddComponent<Stage>();
			stage.transform.SetParent(StageRoot.Instance.transform, false);
			stage.SetCards(setup.cards);
			foreach (var id in Fighter.IDs) stage.CreateFighterField(engine.GetFighter(id), id == Fighter.ID.F2);
			FrameLoop.RunFrames(1);
		}

		static bool Within(int frames, Func<bool> done)
		{
			for (int i = 0; i < frames && !done(); i++) FrameLoop.RunFrame();
			return done();
		}

		/// <summary>Puts the board's copy of a deck card on a zone, as a SetCard log does.</summary>
		int Set(StageFighterField field, int index, BF.Stage.Position pos, StageCard.AppearType appear)
		{
			int id = engine.GetFighter(Fighter.ID.F1).deck.cards[index].uniqueID;
			stage.cards[id].state.position = pos;
			field.StartSetCardAnim(pos, id, appear);
			return id;
		}

		[Fact]
		public void TheBoardsAnimationsEndWithoutArt()
		{
			StartBoard();
			var field = stage.GetFighterField(Fighter.ID.F1);
			Assert.Equal(10, field.GetComponentsInChildren<StagePositionSelecter>().Count(s => s.fighterID == Fighter.ID.F1));

			// A called monster appears once its caller makes it; an equipped item once its effect has played.
			int called = Set(field, 0, BF.Stage.Position.Center, StageCard.AppearType.Effect);
			field.centerCards.CreateMonster(called, false);
			Set(field, 1, BF.Stage.Position.Item, StageCard.AppearType.Normal);
			FrameLoop.RunFrame();
			Assert.False(field.isAnimEnd);
			Assert.True(Within(150, () => field.isAnimEnd), "the call and the equip end");

			// A move plays out of the old slot and into the new one.
			stage.cards[called].state.position = BF.Stage.Position.Left;
			field.StartMonsterMoveAnim(new List<int> { called }, true);
			FrameLoop.RunFrame();
			Assert.True(Within(150, () => field.isAnimEnd && field.leftCards.cards.Contains(called) && !field.centerCards.cards.Contains(called)), "the move ends");

			bool pierced = false, hit = false;
			field.PlayPenetrateEffect(() => pierced = true);
			HitEffect.Create(UIRoot.Layer.Normal, field.leftCards, null, () => hit = true);
			Assert.True(Within(30, () => pierced && hit), "the penetrate and hit effects call back");
		}

		[Fact]
		public void TheBattlesBannersAndWindowsCallBackWithoutArt()
		{
			StartBoard();
			var done = new HashSet<string>();
			DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.Cast, false).SetCallback(() => done.Add("act"));
			Telop.Open(UIRoot.Layer.Normal, "caption").SetCallback(destroy => { if (destroy) done.Add("telop"); });
			PhaseTelop.Open(UIRoot.Layer.Normal, PhaseTelop.PhaseType.Phase_Main, false, () => done.Add("phase"));
			var flags = setup.fighters.Where(f => f.type == Log.FighterLog.Type.Flag).ToList();
			var buddies = setup.fighters.Where(f => f.type == Log.FighterLog.Type.Buddy).ToList();
			OpenTheFlag.Create(UIRoot.Layer.Normal, null, flags[0].cards[0], buddies[0].cards[0], flags[1].cards[0], buddies[1].cards[0]).SetCallback(() => done.Add("flag"));
			CutIn.Create(BF.Stage.Position.Buddy, buddies[0].cards[0].uniqueID, engine.GetFighter(Fighter.ID.F1), CutIn.CutInType.BuddyCall, destroy => done.Add("cutin"));
			DisplayEffect.Create(UIRoot.Layer.Normal, DisplayEffect.SkillType.CounterAttack, new List<Vector3> { Vector3.zero }, () => done.Add("skill"));
			var ui = InGameUI.Open(UIRoot.Layer.Normal, Fighter.ID.F1, engine);
			ui.SetStage(stage);
			FrameLoop.RunFrame();
			ui.SetCallback(() => done.Add("life"));
			stage.GetFighterField(Fighter.ID.F2).StartDamageFighter(2);
			ui.UpdateLife();
			Assert.True(Within(150, () => done.Count == 7), "waiting on " + string.Join(", ", new[] { "act", "telop", "phase", "flag", "cutin", "skill", "life" }.Except(done)));

			var result = GameResultUI.Open(UIRoot.Layer.NavigationChild, GameResultUI.Type.Lose);
			FrameLoop.RunFrame();
			Assert.False(result.isClosed);
			result.OnClickClose();
			Assert.True(result.isClosed);
			Assert.True(Within(30, () => result == null), "the result closes");
		}

		[Fact]
		public void TheBoardsCardsShowTheLogsSnapshotsNotTheEngine()
		{
			StartBoard();
			var me = engine.GetFighter(Fighter.ID.F1);
			Log draw = null;
			for (Log log = setup.GetNext() ?? engine.PopLog(); draw == null; log = log.GetNext() ?? engine.PopLog())
			{
				if (log.type == Log.Type.DrawFromDeck) draw = log;
			}
			var drawn = draw.fighters.First(f => f.fighterID == Fighter.ID.F1).cards[0];
			var card = stage.cards[drawn.uniqueID];
			Assert.Same(me, card.fighter);
			Assert.Equal(BF.Stage.Position.Hand, drawn.card.state.position);
			Assert.Equal(BF.Stage.Position.Deck, card.state.position);

			card.Apply(drawn);
			Assert.Equal(BF.Stage.Position.Hand, card.state.position);
		}
	}
}
