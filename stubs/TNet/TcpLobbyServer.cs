// Stand-in for the TNet lobby server (TcpLobbyServer), a program of its own in the library.
// Keeps the game servers registered with it (name, address, port) for as long as each keeps its
// registration and connection, and answers list requests on its TCP port (127.0.0.1); a client
// that asked for the list gets it again whenever it changes. One thread of its own (select loop).
// Start it as a program with TcpLobbyServer.Run(port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TNet
{
	public class TcpLobbyServer
	{
		private class Peer
		{
			public Socket socket;
			public readonly FrameBuffer input = new FrameBuffer();
			public bool subscribed;
			public string name;       // registered server name, null if not registered
			public string address;
			public int port;
		}

		/// <summary>Where the server reports registrations (null: silent).</summary>
		internal Action<string> log;

		private Socket listener;
		private Thread thread;
		private volatile bool stopRequested;
		private volatile bool mActive;
		private int mPort;
		private readonly System.Collections.Generic.List<Peer> peers = new System.Collections.Generic.List<Peer>();
		private readonly byte[] recvBuf = new byte[65536];

		public bool isActive { get { return mActive; } }
		public int port { get { return mPort; } }

		/// <summary>Starts listening on 127.0.0.1:port; false if the port can't be bound.</summary>
		public bool Start(int port)
		{
			Stop();
			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				s.Bind(new IPEndPoint(IPAddress.Loopback, port));
				s.Listen(16);
			}
			catch (SocketException e)
			{
				Log("unable to listen on TCP port " + port + ": " + e.Message);
				s.Close();
				return false;
			}
			listener = s;
			mPort = ((IPEndPoint)s.LocalEndPoint).Port;
			stopRequested = false;
			mActive = true;
			thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Name = "TNet lobby server " + mPort;
			thread.Start();
			return true;
		}

		/// <summary>Stops the server and closes every connection.</summary>
		public void Stop()
		{
			if (thread == null) return;
			stopRequested = true;
			if (Thread.CurrentThread != thread) thread.Join(3000);
			thread = null;
			mActive = false;
		}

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

		private void Run()
		{
			try
			{
				while (!stopRequested)
				{
					System.Collections.Generic.List<Socket> readable = new System.Collections.Generic.List<Socket>();
					readable.Add(listener);
					foreach (Peer p in peers) readable.Add(p.socket);
					Socket.Select(readable, null, null, 50000);
					foreach (Socket s in readable)
					{
						if (s == listener) Accept();
						else
						{
							Peer p = peers.Find(delegate (Peer q) { return q.socket == s; });
							if (p != null) Receive(p);
						}
					}
				}
			}
			catch (Exception e)
			{
				Log("failed: " + e.Message);
			}
			try { listener.Close(); } catch (Exception) { }
			foreach (Peer p in peers.ToArray()) Close(p);
			peers.Clear();
			mActive = false;
		}

		private void Accept()
		{
			Socket s;
			try { s = listener.Accept(); }
			catch (SocketException) { return; }
			s.NoDelay = true;
			Peer p = new Peer();
			p.socket = s;
			peers.Add(p);
		}

		private void Receive(Peer p)
		{
			int n;
			try { n = p.socket.Receive(recvBuf); }
			catch (Exception) { n = 0; }
			if (n <= 0)
			{
				Drop(p);
				return;
			}
			p.input.Append(recvBuf, n);
			try
			{
				byte[] payload;
				while (p.socket != null && (payload = p.input.Next()) != null) Handle(p, payload);
			}
			catch (Exception e)
			{
				if (e is EndOfStreamException || e is InvalidDataException || e is IOException) Drop(p);
				else throw;
			}
		}

		private void Handle(Peer p, byte[] payload)
		{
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

		private void Unregister(Peer p)
		{
			if (p.name == null) return;
			Log("unregistered \"" + Printable(p.name) + "\" at " + p.address + ":" + p.port);
			p.name = null;
			ListChanged();
		}

		private byte[] ListFrame()
		{
			System.Collections.Generic.List<Peer> servers = peers.FindAll(delegate (Peer q) { return q.name != null && q.socket != null; });
			return Wire.Frame(Packet.ServerList, delegate (BinaryWriter w)
			{
				w.Write(servers.Count);
				foreach (Peer q in servers)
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
			foreach (Peer q in peers.ToArray())
			{
				if (!q.subscribed || q.socket == null) continue;
				if (frame == null) frame = ListFrame();
				Send(q, frame);
			}
		}

		private void Send(Peer p, byte[] frame)
		{
			if (p.socket == null) return;
			try { Wire.SendAll(p.socket, frame); }
			catch (Exception) { }
		}

		private void Drop(Peer p)
		{
			bool wasRegistered = p.name != null;
			if (wasRegistered) Log("lost \"" + Printable(p.name) + "\" at " + p.address + ":" + p.port);
			p.name = null;
			Close(p);
			if (wasRegistered) ListChanged();
		}

		private void Close(Peer p)
		{
			Socket s = p.socket;
			if (s == null) return;
			p.socket = null;
			peers.Remove(p);
			try { s.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			try { s.Close(); } catch (Exception) { }
		}
	}
}
