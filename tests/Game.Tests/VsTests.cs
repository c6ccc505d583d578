using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Photon;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The versus start through the game's screens; the other player is a bare Photon client.</summary>
	public class VsTests : GameTest, IDisposable
	{
		readonly Relay.Server relay = new Relay.Server(IPAddress.Loopback, 0);

		[Serializable]
		class Hello
		{
			public string version;
			public string name;
			public string nameOriginal;
			public string guid;
		}

		public VsTests()
		{
			relay.Start();
			Environment.SetEnvironmentVariable("PHOTON_PORT", relay.Port.ToString());
		}

		public new void Dispose()
		{
			base.Dispose();
			relay.Stop();
		}

		static void Until(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
				FrameLoop.RunFrame();
				Thread.Sleep(1);
			}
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

		/// <summary>Reads the game's version message and answers with the peer's, then a message for the next reader.</summary>
		static void Handshake(PhotonClient peer)
		{
			var mine = JsonUtility.FromJson<Hello>(Next(peer, Packet.Op.Message).data);
			Assert.Equal((BF.Data.Instance.version, SaveManager.Instance.userName, SaveManager.Instance.userGuid), (mine.version, mine.name, mine.guid));
			var hello = new Hello { version = mine.version, name = "Rival", nameOriginal = "Rival*", guid = "rival-guid" };
			peer.Send(new Packet { op = Packet.Op.Send, data = JsonUtility.ToJson(hello) });
			peer.Send(new Packet { op = Packet.Op.Send, data = "next" });
			// Both reach the game before its next frame, so one read sees them together.
			Thread.Sleep(50);
		}

		static void AssertVersus(MenuTop top, Fight.Mode mode)
		{
			Until(() => top.versus.enemyName != null && PhotonManager.Instance.messages.Count > 0);
			Assert.Equal((mode, "Rival", "Rival*", "rival-guid"), (top.versus.mode, top.versus.enemyName, top.versus.enemyNameOriginal, top.versus.enemyGUID));
			Assert.Equal("next", Assert.Single(PhotonManager.Instance.messages).message);
			Run();
			Assert.True(Find<VsTop>() == null);
			Assert.NotNull(Find<MenuBattle>());
		}

		[Fact]
		public void TheRoomMakerShowsItsCodeAndAfterTheHandshakeGoesToDeckSelectAsF1()
		{
			var top = StartGame();
			OpenVs().OnClickCreate();
			var create = Find<VsCreate>();
			Until(() => create.roomIDText.text.Length == 6);

			var peer = Peer(new Packet { op = Packet.Op.Join, room = create.roomIDText.text, key = "" });
			Handshake(peer);
			AssertVersus(top, Fight.Mode.NETWORK_F1);
		}

		[Fact]
		public void TheJoinerIsRefusedAWrongCodeAndAFarRoomAndJoinsANearOneAsF2()
		{
			Peer(new Packet { op = Packet.Op.Create, room = "111111", lat = 0.1f, key = "" });
			var near = Peer(new Packet { op = Packet.Op.Create, room = "222222", key = "" });
			var top = StartGame();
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
			Handshake(near);
			AssertVersus(top, Fight.Mode.NETWORK_F2);
		}
	}
}
