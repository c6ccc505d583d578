// Stand-in for the Photon cloud: starts the relay on the settings PHOTON_HOST (default 127.0.0.1)
// and PHOTON_PORT (default 5055) and serves until the program is stopped.
using System;
using System.Net;
using System.Threading;
using Photon;

namespace Relay
{
	static class Program
	{
		static void Main()
		{
			var server = new Server(IPAddress.Parse(PhotonClient.Host), PhotonClient.Port);
			server.Start();
			Console.WriteLine("relay: listening on " + PhotonClient.Host + ":" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
