using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Photon;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Versus play through the game's screens; the other player is a bare Photon client.</summary>
	public class VsTests : RelayTest
	{
		[Serializable]
		class Hello
		{
			public string version;
			public string name;
			public string nameOriginal;
			public string guid;
		}

		[Serializable]
		class DeckMessage
		{
			public int deck;
			public int seed;
		}

		static Packet Next(PhotonClient peer, Packet.Op op)
		{
			Packet p = null;
			Until(() => peer.TryReceive(out p) && p.op == op);
			return p;
		}

		static PhotonClient Peer(Packet request = null)
		{
			var peer = new PhotonClient();
			peer.ConnectUsingSettings();
			Next(peer, Packet.Op.Rooms);
			if (request != null)
			{
				peer.Send(request);
				Next(peer, Packet.Op.Joined);
			}
			return peer;
		}

		static VsTop OpenVs()
		{
			Find<MenuBattle>().OnClickVs();
			Run();
			return Find<VsTop>();
		}

		static void Enter(VsJoin join, string code)
		{
			for (int i = 0; i < 6; i++) join.OnClickDelete();
			foreach (var c in code) join.OnClickNumber(c - '0');
			join.OnClickOK();
			Run();
		}

		/// <summary>Reads the game's version message and answers with the peer's and, in the same burst, the peer's deck.</summary>
		static void Handshake(PhotonClient peer, DeckMessage deck = null)
		{
			var mine = JsonUtility.FromJson<Hello>(Next(peer, Packet.Op.Message).data);
			Assert.Equal((BF.Data.Instance.version, SaveManager.Instance.userName, SaveManager.Instance.userGuid), (mine.version, mine.name, mine.guid));
			var hello = new Hello { version = mine.version, name = "Rival", nameOriginal = "Rival*", guid = "rival-guid" };
			peer.Send(new Packet { op = Packet.Op.Send, data = JsonUtility.ToJson(hello) });
			if (deck != null) peer.Send(new Packet { op = Packet.Op.Send, data = JsonUtility.ToJson(deck) });
			// Both reach the game before its next frame, so one read sees them together.
			Thread.Sleep(50);
		}

		/// <summary>The game makes the room, the peer joins and they pass the version check.</summary>
		static PhotonClient StartAsF1(DeckMessage deck)
		{
			StartGame();
			OpenVs().OnClickCreate();
			var create = Find<VsCreate>();
			Until(() => create.roomIDText.text.Length == 6);
			var peer = Peer(new Packet { op = Packet.Op.Join, room = create.roomIDText.text, key = "" });
			Handshake(peer, deck);
			return peer;
		}

		/// <summary>The player takes the first deck: the game's message to the peer, and the battle it starts.</summary>
		static (DeckMessage, Fight.SInitParam, Fight) PickDeck(PhotonClient peer)
		{
			Until(() => Find<DeckSelectItem>() != null);
			Find<DeckSelectItem>().OnClick();
			var mine = JsonUtility.FromJson<DeckMessage>(Next(peer, Packet.Op.Message).data);
			Fight fight = null;
			Until(() => (fight = StageRoot.Instance.GetComponentInChildren<Fight>()) != null);
			var param = (Fight.SInitParam)typeof(Fight).GetField("initParam", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fight);
			Assert.Equal(1, mine.deck);
			Assert.Equal(("Rival", "Rival*", "rival-guid"), (param.enemyName, param.enemyNameOriginal, param.enemyGUID));
			return (mine, param, fight);
		}

		[Fact]
		public void TheRoomMakerShowsItsCodeAndAfterTheHandshakeAndTheDecksStartsTheBattleAsF1WithItsSeed()
		{
			var peer = StartAsF1(new DeckMessage { deck = 2 });
			var (mine, param, _) = PickDeck(peer);
			Assert.Equal((Fight.Mode.NETWORK_F1, 1, 2, mine.seed), (param.mode, param.deck1.id, param.deck2.id, param.seed));
		}

		[Fact]
		public void TheJoinerIsRefusedAWrongCodeAndAFarRoomAndJoinsANearOneAsF2WithTheMakersSeed()
		{
			Peer(new Packet { op = Packet.Op.Create, room = "111111", lat = 0.1f, key = "" });
			var near = Peer(new Packet { op = Packet.Op.Create, room = "222222", key = "" });
			StartGame();
			OpenVs().OnClickJoin();
			var join = Find<VsJoin>();
			Until(() => join.waitText.text.StartsWith("Enter the room code."));

			foreach (var code in new[] { "333333", "111111" })
			{
				Enter(join, code);
				var dialog = Find<OKDialog>();
				Assert.Equal("The room could not be joined.", dialog.messageText.text);
				dialog.OnClickOK();
				Run();
			}
			Enter(join, "222222");
			Handshake(near, new DeckMessage { deck = 2, seed = 1234 });
			var (_, param, _) = PickDeck(near);
			Assert.Equal((Fight.Mode.NETWORK_F2, 2, 1, 1234), (param.mode, param.deck1.id, param.deck2.id, param.seed));
		}

		[Fact]
		public void WhenTheOtherPlayerLeavesBeforeItsDeckCameTheGameSaysSoAndGoesBack()
		{
			var peer = StartAsF1(null);
			Until(() => Find<DeckSelectItem>() != null);
			Find<DeckSelectItem>().OnClick();
			Next(peer, Packet.Op.Message);
			peer.Disconnect();
			Until(() => Find<OKDialog>() != null);
			Assert.Equal("Your opponent left.", Find<OKDialog>().messageText.text);
			Find<OKDialog>().OnClickOK();
			Run();
			Assert.NotNull(Find<MenuBattle>());
			Assert.Equal(PhotonManager.State.DISCONNECTED, PhotonManager.Instance.state);
		}

		static readonly Dictionary<string, string> answers = new Dictionary<string, string>
		{
			["StateChargeAndDrawNetwork"] = "{\"uniqueID\":-1}",
			["StatePlayTimingNetwork"] = "{\"action\":0}",
			["StateSelectAttackNetwork"] = "{\"action\":0}",
			["StateYesNoDialogNetwork"] = "{\"flag\":1}",
		};

		/// <summary>Runs the battle until done: the peer answers each wait for it once (charge nothing, pass, end), the player passes.</summary>
		static int Play(Fight fight, PhotonClient peer, Func<int, string, bool> done)
		{
			int answered = 0;
			string waiting = null;
			for (int frame = 0; !done(answered, Step(fight)); frame++)
			{
				Assert.True(frame < 3000, "the battle stopped at " + Step(fight));
				FrameLoop.RunFrame();
				Thread.Sleep(1);
				string step = Step(fight);
				waiting = step == waiting ? waiting : null;
				if (waiting == null && answers.TryGetValue(step, out var answer))
				{
					peer.Send(new Packet { op = Packet.Op.Send, data = answer });
					waiting = step;
					answered++;
				}
				else if (frame % 10 == 9)
				{
					Find<YesNoDialog>()?.OnClick(true);
					if (step == "StatePlayTimingSelectCard" || step == "StateChargeAndDrawSelect") Find<SelectHandCards>().OnClickCancel();
				}
			}
			return answered;
		}

		/// <summary>
		/// The peer's janken hand and decisions are played by the network states; when the peer leaves,
		/// the COM takes its side, and the battle is kept with the rival as a friend.
		/// </summary>
		[Fact]
		public void TheOtherPlayersDecisionsArePlayedAndWhenItLeavesTheComTakesItsSide()
		{
			var peer = StartAsF1(new DeckMessage { deck = 2 });
			var (_, _, fight) = PickDeck(peer);
			Until(() => Find<JankenSelectHand>() != null);
			Find<JankenSelectHand>().OnClickButton(0);
			Assert.Equal("{\"hand\":0}", Next(peer, Packet.Op.Message).data);
			// Pa beats Gu: the peer, F2, plays first.
			peer.Send(new Packet { op = Packet.Op.Send, data = "{\"hand\":2}" });
			Play(fight, peer, (answered, step) => answered == 4 && !answers.ContainsKey(step));
			peer.Disconnect();
			Play(fight, peer, (answered, step) => step.StartsWith("StateWaitForAI"));
			fight.RequestExit();
			Run();
			Assert.Equal("rival-guid", Assert.Single(SaveManager.Instance.GetFriendsInfo()).guid);
		}
	}
}
