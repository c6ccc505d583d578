using System;
using UnityEngine;
using Xunit;
using S = PhotonManager.State;

namespace Game.Tests
{
	/// <summary>The versus rules, through the game's PhotonManager against a relay on a free port.</summary>
	public class PhotonTests : RelayTest
	{
		static PhotonManager Connect()
		{
			var photon = new GameObject("PhotonManager").AddComponent<PhotonManager>();
			Assert.True(photon.ConnectToJobby());
			Until(() => photon.state == S.LOBBY && photon.roomListUpdated);
			return photon;
		}

		static PhotonManager Create(string roomID)
		{
			var photon = Connect();
			Assert.True(photon.CreateRoom(roomID, 35.5f, 139.5f, ""));
			Assert.Equal(S.JOINING_ROOM, photon.state);
			Until(() => photon.state == S.ROOM);
			return photon;
		}

		static void Join(PhotonManager photon, string roomID, S result)
		{
			Assert.True(photon.JoinRoom(roomID, ""));
			Assert.Equal(S.JOINING_ROOM, photon.state);
			Until(() => photon.state != S.JOINING_ROOM);
			Assert.Equal(result, photon.state);
		}

		[Fact]
		public void AWrongCodeAndAFullRoomAreRefused()
		{
			var master = Create("123456");
			var joiner = Connect();
			var third = Connect();
			var room = Assert.Single(joiner.GetRoomList());
			Assert.Equal(("123456", 35.5f, 139.5f), (room.roomID, room.latitude, room.longitude));

			Join(joiner, "654321", S.LOBBY);
			Join(joiner, "123456", S.ROOM);
			Until(() => master.GetRoomPlayerList().Count == 2);
			Until(() => third.GetRoomList().Count == 0);
			Join(third, "123456", S.LOBBY);
		}

		[Fact]
		public void AClosedRoomLeavesTheListAndRefusesJoins()
		{
			var master = Create("123456");
			var joiner = Connect();
			master.CloseRoom();
			Until(() => joiner.GetRoomList().Count == 0);
			Join(joiner, "123456", S.LOBBY);
		}

		[Fact]
		public void MessagesGoToTheOtherPlayerOnlyInOrderAndALeaverIsSeen()
		{
			var master = Create("123456");
			var joiner = Connect();
			Join(joiner, "123456", S.ROOM);

			master.SendRoomMessage(PhotonManager.Message.Type.Sequence, "1");
			master.SendRoomMessage(PhotonManager.Message.Type.Sequence, "2");
			Until(() => joiner.messages.Count == 2);
			Assert.Equal(new[] { "1", "2" }, joiner.messages.ConvertAll(m => m.message));
			// An echo of 1 or 2 would reach the master before the joiner's answer.
			joiner.SendRoomMessage(PhotonManager.Message.Type.Sequence, "3");
			Until(() => master.messages.Count > 0);
			Assert.Equal("3", Assert.Single(master.messages).message);

			joiner.Disconnect();
			Until(() => master.GetRoomPlayerList().Count == 1);
			relay.Stop();
			Until(() => master.state == S.DISCONNECTED);
		}
	}
}
