// Stand-in for the Photon cloud: a relay over TCP, one JSON Photon.Packet a line. It keeps a lobby
// with the list of open rooms (code and position), rooms of at most two players, and passes each
// room message to the other player only, in order. A player who leaves or whose connection drops
// is reported to the other as a lower player count. A closed or full room leaves the list and
// refuses joins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Photon;

namespace Relay
{
	public class Server
	{
		class Peer
		{
			public TcpClient tcp;
			public StreamWriter writer;
			public Room room;
		}

		class Room
		{
			public string id;
			public float lat;
			public float lon;
			public string key;
			public bool open = true;
			public List<Peer> players = new List<Peer>();
		}

		readonly TcpListener listener;
		// Every peer and room; held while a packet is handled, so each is handled whole and in order.
		readonly List<Peer> peers = new List<Peer>();
		readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

		public Server(IPAddress address, int port) { listener = new TcpListener(address, port); }

		/// <summary>The port listened on (the one given, or the free one taken for port 0).</summary>
		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public void Start()
		{
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		/// <summary>Stops listening and drops every connection.</summary>
		public void Stop()
		{
			listener.Stop();
			lock (peers) foreach (var peer in peers.ToArray()) peer.tcp.Close();
		}

		// A thread for each connection, as each blocks on its reads.
		void Accept()
		{
			try
			{
				while (true)
				{
					var tcp = listener.AcceptTcpClient();
					new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
				}
			}
			catch (Exception) { }
		}

		void Serve(TcpClient tcp)
		{
			var stream = tcp.GetStream();
			var peer = new Peer { tcp = tcp, writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" } };
			lock (peers)
			{
				peers.Add(peer);
				Write(peer, RoomList());
			}
			try
			{
				var reader = new StreamReader(stream);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var packet = Packet.FromLine(line);
					lock (peers) Handle(peer, packet);
				}
			}
			catch (Exception) { }
			lock (peers)
			{
				peers.Remove(peer);
				Leave(peer);
			}
			tcp.Close();
		}

		void Handle(Peer peer, Packet packet)
		{
			Room room;
			switch (packet.op)
			{
				case Packet.Op.Create:
					if (peer.room != null || packet.room == null || rooms.ContainsKey(packet.room))
					{
						Write(peer, new Packet { op = Packet.Op.Failed });
						return;
					}
					room = new Room { id = packet.room, lat = packet.lat, lon = packet.lon, key = packet.key };
					rooms[room.id] = room;
					Enter(peer, room);
					break;
				case Packet.Op.Join:
					if (peer.room != null || packet.room == null || !rooms.TryGetValue(packet.room, out room)
						|| !room.open || room.players.Count >= 2 || room.key != packet.key)
					{
						Write(peer, new Packet { op = Packet.Op.Failed });
						return;
					}
					Enter(peer, room);
					break;
				case Packet.Op.Close:
					if (peer.room != null)
					{
						peer.room.open = false;
						SendRoomList();
					}
					break;
				case Packet.Op.Send:
					if (peer.room != null)
					{
						foreach (var other in peer.room.players)
						{
							if (other != peer) Write(other, new Packet { op = Packet.Op.Message, type = packet.type, data = packet.data });
						}
					}
					break;
			}
		}

		void Enter(Peer peer, Room room)
		{
			room.players.Add(peer);
			peer.room = room;
			Write(peer, new Packet { op = Packet.Op.Joined, count = room.players.Count });
			SendPlayerCount(room, peer);
			SendRoomList();
		}

		void Leave(Peer peer)
		{
			var room = peer.room;
			if (room == null) return;
			room.players.Remove(peer);
			peer.room = null;
			if (room.players.Count == 0) rooms.Remove(room.id);
			SendPlayerCount(room, peer);
			SendRoomList();
		}

		void SendPlayerCount(Room room, Peer except)
		{
			foreach (var other in room.players)
			{
				if (other != except) Write(other, new Packet { op = Packet.Op.Players, count = room.players.Count });
			}
		}

		Packet RoomList()
		{
			return new Packet
			{
				op = Packet.Op.Rooms,
				rooms = rooms.Values.Where(r => r.open && r.players.Count < 2)
					.Select(r => new Packet { room = r.id, lat = r.lat, lon = r.lon }).ToList(),
			};
		}

		/// <summary>Sends the room list to every peer in the lobby.</summary>
		void SendRoomList()
		{
			var list = RoomList();
			foreach (var peer in peers)
			{
				if (peer.room == null) Write(peer, list);
			}
		}

		static void Write(Peer peer, Packet packet)
		{
			try { peer.writer.WriteLine(packet.ToLine()); }
			catch (Exception) { }
		}
	}
}
