// Stand-in for the TNet lobby server (TcpLobbyServer), a program of its own in the library.
// Keeps the game servers registered with it (name, address, port) for as long as each keeps its
// registration and connection, and answers list requests on its TCP port (127.0.0.1); a client
// that asked for the list gets it again whenever it changes. One thread of its own (select loop).
// Start it as a program with TcpLobbyServer.Run(port).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace TNet
{
	public class TcpLobbyServer : TcpServer
	{
		private class Client : Peer
		{
			public bool subscribed;
			public string name;       // registered server name, null if not registered
			public string address;
			public int port;
		}

		/// <summary>Where the server reports registrations (null: silent).</summary>
		internal Action<string> log;

		/// <summary>Starts listening on 127.0.0.1:port; false if the port can't be bound.</summary>
		internal bool Start(int port) { return Start(port, "TNet lobby server "); }

		/// <summary>Runs a lobby server on port until standard input ends (or a "quit" line), Ctrl+C or
		/// the end of the process. Returns the exit code (1: the port can't be bound).</summary>
		public static int Run(int port)
		{
			return Run(port, true);
		}

		/// <summary>As Run(port); with untilInputEnds false standard input is not read (runs until
		/// Ctrl+C or the end of the process).</summary>
		public static int Run(int port, bool untilInputEnds)
		{
			TcpLobbyServer server = new TcpLobbyServer();
			server.log = delegate (string s) { Console.WriteLine("lobby: " + s); };
			if (!server.Start(port)) return 1;
			Console.WriteLine("lobby: lobby server (stand-in) listening on 127.0.0.1:" + server.port);
			ManualResetEvent done = new ManualResetEvent(false);
			ConsoleCancelEventHandler onCancel = delegate (object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				done.Set();
			};
			Console.CancelKeyPress += onCancel;
			if (untilInputEnds)
			{
				Thread input = new Thread(delegate ()
				{
					try
					{
						string line;
						while ((line = Console.In.ReadLine()) != null)
						{
							line = line.Trim();
							if (line == "quit" || line == "exit") break;
						}
					}
					catch (Exception) { }
					done.Set();
				});
				input.IsBackground = true;
				input.Start();
			}
			done.WaitOne();
			Console.CancelKeyPress -= onCancel;
			server.Stop();
			Console.WriteLine("lobby: stopped");
			return 0;
		}

		private void Log(string s)
		{
			Action<string> l = log;
			if (l != null) l(s);
		}

		private static string Printable(string name)
		{
			return (name ?? "").Replace('\x1E', '|');
		}

		private protected override Peer NewPeer() { return new Client(); }

		private protected override void ListenFailed(int port, SocketException e)
		{
			Log("unable to listen on TCP port " + port + ": " + e.Message);
		}

		private protected override void Failed(Exception e)
		{
			Log("failed: " + e.Message);
		}

		private protected override void Handle(Peer peer, byte[] payload)
		{
			Client p = (Client)peer;
			Packet type;
			BinaryReader r = Wire.Open(payload, out type);
			switch (type)
			{
				case Packet.Register:
				{
					p.name = r.ReadString();
					p.address = r.ReadString();
					p.port = r.ReadInt32();
					Log("registered \"" + Printable(p.name) + "\" at " + p.address + ":" + p.port);
					Send(p, Wire.Frame(Packet.RegisterAck, null));
					ListChanged();
					break;
				}
				case Packet.Unregister:
					Unregister(p);
					break;
				case Packet.ListRequest:
					p.subscribed = true;
					Send(p, ListFrame());
					break;
				default:
					Drop(p);
					break;
			}
		}

		private void Unregister(Client p)
		{
			if (p.name == null) return;
			Log("unregistered \"" + Printable(p.name) + "\" at " + p.address + ":" + p.port);
			p.name = null;
			ListChanged();
		}

		private byte[] ListFrame()
		{
			System.Collections.Generic.List<Client> servers = new System.Collections.Generic.List<Client>();
			foreach (Client q in peers) if (q.name != null && q.socket != null) servers.Add(q);
			return Wire.Frame(Packet.ServerList, delegate (BinaryWriter w)
			{
				w.Write(servers.Count);
				foreach (Client q in servers)
				{
					w.Write(q.name);
					w.Write(q.address);
					w.Write(q.port);
					w.Write(q.address);
					w.Write(q.port);
				}
			});
		}

		private void ListChanged()
		{
			byte[] frame = null;
			foreach (Client q in peers.ToArray())
			{
				if (!q.subscribed || q.socket == null) continue;
				if (frame == null) frame = ListFrame();
				Send(q, frame);
			}
		}

		private protected override void Drop(Peer peer)
		{
			Client p = (Client)peer;
			bool wasRegistered = p.name != null;
			if (wasRegistered) Log("lost \"" + Printable(p.name) + "\" at " + p.address + ":" + p.port);
			p.name = null;
			Close(p);
			if (wasRegistered) ListChanged();
		}
	}
}
