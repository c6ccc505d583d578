// Stand-in for the Photon client library: one connection to the Photon cloud, whose stand-in is the
// relay in stubs/Relay. The server comes from the settings PHOTON_HOST (default 127.0.0.1) and
// PHOTON_PORT (default 5055), as the Photon server settings would give it. What the relay sends is
// read on a thread of its own and queued; the game takes it on its main thread with TryReceive.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace Photon
{
	/// <summary>One line of the protocol between a client and the relay (newline-delimited JSON).</summary>
	public class Packet
	{
		public enum Op
		{
			Rooms,			// relay: the lobby's open rooms (sent on connect and on every change)
			Create,			// client: room, lat, lon, key
			Join,			// client: room, key
			Joined,			// relay: the room was entered; count
			Failed,			// relay: create or join refused
			Close,			// client: the room leaves the list and takes no one more
			Send,			// client: type, data for the other player
			Message,		// relay: type, data from the other player
			Players,		// relay: the room's player count changed
			Disconnected,	// the client's own: the connection failed or dropped
		}

		public Op op;
		public string room;
		public float lat;
		public float lon;
		public string key;
		public int count;
		public int type;
		public string data;
		public List<Packet> rooms;

		static readonly JsonSerializerOptions options = new JsonSerializerOptions
		{
			IncludeFields = true,
			DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
		};

		public string ToLine() { return JsonSerializer.Serialize(this, options); }
		public static Packet FromLine(string line) { return JsonSerializer.Deserialize<Packet>(line, options); }
	}

	public class PhotonClient
	{
		public const int DefaultPort = 5055;

		readonly ConcurrentQueue<Packet> received = new ConcurrentQueue<Packet>();
		readonly TcpClient tcp = new TcpClient();
		StreamWriter writer;

		public static string Host { get { return Environment.GetEnvironmentVariable("PHOTON_HOST") ?? "127.0.0.1"; } }

		public static int Port
		{
			get
			{
				int port;
				return int.TryParse(Environment.GetEnvironmentVariable("PHOTON_PORT"), out port) ? port : DefaultPort;
			}
		}

		/// <summary>Starts connecting to the server of the settings; the relay answers with the room list.</summary>
		public void ConnectUsingSettings()
		{
			string host = Host;
			int port = Port;
			new Thread(() => Run(host, port)) { IsBackground = true }.Start();
		}

		void Run(string host, int port)
		{
			try
			{
				tcp.Connect(host, port);
				var stream = tcp.GetStream();
				lock (tcp) writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
				var reader = new StreamReader(stream);
				string line;
				while ((line = reader.ReadLine()) != null) received.Enqueue(Packet.FromLine(line));
			}
			catch (Exception) { }
			received.Enqueue(new Packet { op = Packet.Op.Disconnected });
		}

		public bool TryReceive(out Packet packet) { return received.TryDequeue(out packet); }

		public void Send(Packet packet)
		{
			lock (tcp)
			{
				try { writer?.WriteLine(packet.ToLine()); }
				catch (Exception) { }
			}
		}

		public void Disconnect() { tcp.Close(); }
	}
}
