// Stand-in for the TNet networking library: the game server's link to a TCP lobby server
// (stand-in). It registers the game server (name, external address) over TCP and keeps the
// registration while connected; isActive is true once the lobby acknowledged it. If the lobby
// can't be reached it keeps trying and isActive stays false. Stop() withdraws the registration.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TNet
{
	public class LobbyServerLink
	{
		private readonly IPEndPoint lobby;
		private readonly string serverName;
		private readonly IPEndPoint external;
		private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
		private readonly object sockLock = new object();
		private Socket socket;
		private volatile bool stopped;
		private volatile bool mActive;

		/// <summary>Has the lobby server acknowledged the registration (and is the link up)?</summary>
		public bool isActive { get { return mActive; } }

		internal LobbyServerLink(IPEndPoint lobby, string serverName, IPEndPoint external)
		{
			this.lobby = lobby;
			this.serverName = serverName;
			this.external = external;
		}

		internal void Start()
		{
			if (lobby == null) return; // nothing to reach: never active
			Wire.StartThread("TNet lobby link", Run);
		}

		/// <summary>Withdraws the registration and closes the link.</summary>
		public void Stop()
		{
			if (stopped) return;
			stopped = true;
			mActive = false;
			stopEvent.Set();
			lock (sockLock)
			{
				if (socket == null) return;
				try { Wire.SendAll(socket, Wire.Frame(Packet.Unregister, null)); } catch (Exception) { }
				Wire.Close(socket);
				socket = null;
			}
		}

		private void Run()
		{
			while (!stopped)
			{
				Socket s = null;
				try
				{
					s = Wire.ConnectTcp(lobby, 3000);
					lock (sockLock)
					{
						if (stopped) { s.Close(); return; }
						socket = s;
						Wire.SendAll(s, Wire.Frame(Packet.Register, delegate (BinaryWriter w)
						{
							w.Write(serverName);
							w.Write(external.Address.ToString());
							w.Write(external.Port);
						}));
					}
					NetworkStream stream = new NetworkStream(s, false);
					while (!stopped)
					{
						byte[] payload = Wire.ReadFrame(stream);
						if (payload == null) break;
						Packet type;
						Wire.Open(payload, out type);
						if (type == Packet.RegisterAck && !stopped) mActive = true;
					}
				}
				catch (Exception) { }
				mActive = false;
				lock (sockLock)
				{
					if (s != null)
					{
						try { s.Close(); } catch (Exception) { }
					}
					if (socket == s) socket = null;
				}
				// Try again a little later, unless stopped.
				if (stopEvent.WaitOne(1000)) return;
			}
		}
	}
}
