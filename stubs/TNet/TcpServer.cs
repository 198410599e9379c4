// Stand-in for the TNet networking library: TcpServer, what its game server and lobby server
// (stand-ins) share — a TCP listener on 127.0.0.1:port served by one thread of its own (a select
// loop) that accepts connections, cuts what each sends into frames and closes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TNet
{
	public abstract class TcpServer
	{
		/// <summary>One accepted connection; null socket once closed.</summary>
		internal class Peer
		{
			public Socket socket;
			public readonly FrameBuffer input = new FrameBuffer();
		}

		private Socket listener;
		private Thread thread;
		private volatile bool stopRequested;
		private int mPort;
		private protected readonly System.Collections.Generic.List<Peer> peers = new System.Collections.Generic.List<Peer>();
		private readonly Dictionary<Socket, Peer> bySocket = new Dictionary<Socket, Peer>();
		private readonly byte[] recvBuf = new byte[65536];

		internal TcpServer() { }

		internal int port { get { return mPort; } }

		/// <summary>A new connection's peer.</summary>
		private protected virtual Peer NewPeer() { return new Peer(); }

		/// <summary>Handles one complete frame from the peer.</summary>
		private protected abstract void Handle(Peer p, byte[] payload);

		/// <summary>A peer whose connection ended or sent something malformed.</summary>
		private protected abstract void Drop(Peer p);

		private protected abstract void ListenFailed(int port, SocketException e);

		private protected abstract void Failed(Exception e);

		/// <summary>Runs on the server's thread after each wait for input (at least every 50 ms).</summary>
		private protected virtual void Tick() { }

		/// <summary>Runs on the server's thread once it stops, before every connection is closed.</summary>
		private protected virtual void Stopping() { }

		/// <summary>Starts listening on 127.0.0.1:port; false if the port can't be bound.</summary>
		internal bool Start(int port, string threadName)
		{
			Stop();
			// No ReuseAddress: .NET on Linux already allows rebinding over TIME_WAIT, and its
			// ReuseAddress adds SO_REUSEPORT, which would let a second server bind the same port.
			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				s.Bind(new IPEndPoint(IPAddress.Loopback, port));
				s.Listen(16);
			}
			catch (SocketException e)
			{
				ListenFailed(port, e);
				s.Close();
				return false;
			}
			listener = s;
			mPort = ((IPEndPoint)s.LocalEndPoint).Port;
			stopRequested = false;
			thread = Wire.StartThread(threadName + mPort, Run);
			return true;
		}

		/// <summary>Stops the server and closes every connection.</summary>
		internal void Stop()
		{
			if (thread == null) return;
			stopRequested = true;
			if (Thread.CurrentThread != thread) thread.Join(3000);
			thread = null;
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
							Peer p;
							if (bySocket.TryGetValue(s, out p)) Receive(p);
						}
					}
					Tick();
				}
			}
			catch (Exception e)
			{
				Failed(e);
			}
			try { listener.Close(); } catch (Exception) { }
			Stopping();
			foreach (Peer p in peers.ToArray()) Close(p);
			peers.Clear();
			bySocket.Clear();
		}

		private void Accept()
		{
			Socket s;
			try { s = listener.Accept(); }
			catch (SocketException) { return; }
			s.NoDelay = true;
			Peer p = NewPeer();
			p.socket = s;
			peers.Add(p);
			bySocket[s] = p;
		}

		/// <summary>Reads what the peer sent and handles each complete frame; false once it is gone.</summary>
		private protected bool Receive(Peer p)
		{
			int n;
			try { n = p.socket.Receive(recvBuf); }
			catch (Exception) { n = 0; }
			if (n <= 0)
			{
				Drop(p);
				return false;
			}
			p.input.Append(recvBuf, n);
			try
			{
				byte[] payload;
				while (p.socket != null && (payload = p.input.Next()) != null) Handle(p, payload);
			}
			catch (Exception e)
			{
				if (e is EndOfStreamException || e is InvalidDataException || e is IOException)
				{
					Drop(p);
					return false;
				}
				throw;
			}
			return p.socket != null;
		}

		private protected void Send(Peer p, byte[] frame)
		{
			if (p.socket == null) return;
			try { Wire.SendAll(p.socket, frame); }
			catch (Exception) { }
		}

		private protected void Close(Peer p)
		{
			Socket s = p.socket;
			if (s == null) return;
			p.socket = null;
			peers.Remove(p);
			bySocket.Remove(s);
			Wire.Close(s);
		}
	}
}
