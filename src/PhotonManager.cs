using UnityEngine;
using System.Collections.Generic;
using Photon;

/// <summary>
/// The game's link to the Photon cloud for versus play: the lobby's room list, one room of two
/// players, and the messages between them. What the server sends is taken in Update, on the main
/// thread.
/// </summary>
public class PhotonManager : MonoBehaviour
{
	public enum State
	{
		DISCONNECTED,
		CONNECTING,
		LOBBY,
		JOINING_ROOM,
		ROOM,
	}

	public class Room
	{
		public string roomID;
		public float latitude;
		public float longitude;
	}

	public class Player
	{
	}

	public class Message
	{
		public enum Type
		{
			Sequence,
			/// <summary>The other player leaves the room on purpose.</summary>
			Disconnect,
		}

		public Type type;
		public string message;
	}

	public static PhotonManager Instance
	{
		get;
		private set;
	}

	public State state { get; private set; }

	/// <summary>True once the lobby's room list has arrived.</summary>
	public bool roomListUpdated { get; private set; }

	/// <summary>Messages from the other player, oldest first; readers remove what they take.</summary>
	public List<Message> messages = new List<Message>();

	PhotonClient client;
	List<Room> roomList = new List<Room>();
	List<Player> playerList = new List<Player>();

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Disconnect();
	}

	/// <summary>Starts connecting to the lobby; false when already connected.</summary>
	public bool ConnectToLobby()
	{
		if (state != State.DISCONNECTED)
		{
			return false;
		}
		roomListUpdated = false;
		roomList.Clear();
		messages.Clear();
		client = new PhotonClient();
		client.ConnectUsingSettings();
		state = State.CONNECTING;
		return true;
	}

	public List<Room> GetRoomList()
	{
		return roomList;
	}

	/// <summary>Creates the room and enters it; extra is a key the joiner must give too.</summary>
	public bool CreateRoom(string roomID, float latitude, float longitude, string extra)
	{
		if (state != State.LOBBY)
		{
			return false;
		}
		client.Send(new Packet { op = Packet.Op.Create, room = roomID, lat = latitude, lon = longitude, key = extra });
		state = State.JOINING_ROOM;
		return true;
	}

	public bool JoinRoom(string roomID, string extra)
	{
		if (state != State.LOBBY)
		{
			return false;
		}
		client.Send(new Packet { op = Packet.Op.Join, room = roomID, key = extra });
		state = State.JOINING_ROOM;
		return true;
	}

	public List<Player> GetRoomPlayerList()
	{
		return playerList;
	}

	/// <summary>The room leaves the lobby's list and takes no more players.</summary>
	public void CloseRoom()
	{
		if (state == State.ROOM)
		{
			client.Send(new Packet { op = Packet.Op.Close });
		}
	}

	/// <summary>Sends a message to the other player in the room.</summary>
	public void SendRoomMessage(Message.Type type, string json)
	{
		if (state == State.ROOM)
		{
			client.Send(new Packet { op = Packet.Op.Send, type = (int)type, data = json });
		}
	}

	public void Disconnect()
	{
		if (client != null)
		{
			client.Disconnect();
			client = null;
		}
		state = State.DISCONNECTED;
		playerList.Clear();
	}

	void Update()
	{
		Packet packet;
		while (client != null && client.TryReceive(out packet))
		{
			switch (packet.op)
			{
			case Packet.Op.Rooms:
				roomList = packet.rooms.ConvertAll(r => new Room { roomID = r.room, latitude = r.lat, longitude = r.lon });
				roomListUpdated = true;
				if (state == State.CONNECTING)
				{
					state = State.LOBBY;
				}
				break;
			case Packet.Op.Joined:
				state = State.ROOM;
				SetPlayerCount(packet.count);
				break;
			case Packet.Op.Players:
				SetPlayerCount(packet.count);
				break;
			case Packet.Op.Failed:
				state = State.LOBBY;
				break;
			case Packet.Op.Message:
				messages.Add(new Message { type = (Message.Type)packet.type, message = packet.data });
				break;
			case Packet.Op.Disconnected:
				Dbg.Log("PhotonManager: disconnected");
				Disconnect();
				break;
			}
		}
	}

	void SetPlayerCount(int count)
	{
		playerList.Clear();
		for (int i = 0; i < count; i++)
		{
			playerList.Add(new Player());
		}
	}
}
