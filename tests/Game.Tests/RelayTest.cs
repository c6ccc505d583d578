using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Each test has its own relay on a free port, which the game's settings point at.</summary>
	public abstract class RelayTest : GameTest, IDisposable
	{
		protected readonly Relay.Server relay = new Relay.Server(IPAddress.Loopback, 0);

		protected RelayTest()
		{
			relay.Start();
			Environment.SetEnvironmentVariable("PHOTON_PORT", relay.Port.ToString());
		}

		public new void Dispose()
		{
			base.Dispose();
			relay.Stop();
		}

		/// <summary>Runs frames until done, with the relay's traffic on its own threads.</summary>
		protected static void Until(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
				FrameLoop.RunFrame();
				Thread.Sleep(1);
			}
		}
	}
}
