// Stand-in for the TNet networking library: TNServerInstance, the game server run inside this
// program. A TCP listener on 127.0.0.1:tcpPort served by one thread of its own (a select loop):
// it greets players, keeps channels (password set by the first joiner, player limit), relays RFCs
// to their target player, tells the players of a channel when another joins or leaves, and
// registers itself with a lobby server (stand-in) when given one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace TNet
{
	public static class TNServerInstance
	{
		public enum Type
		{
			Lan,
			Udp,
			Tcp,
		}

		/// <summary>Name the server registers under with the lobby.</summary>
		public static string serverName = "Game Server";

		private static GameServer mGame = new GameServer();

		/// <summary>The game server (the last one started; never null).</summary>
		public static GameServer game { get { return mGame; } }

		/// <summary>Is the game server running?</summary>
		public static bool isActive { get { return mGame.isActive; } }

		/// <summary>Starts a game server without a remote lobby (tcpPort: its TCP port). The UDP port,
		/// a local lobby port and the save file are not supported by this stand-in (pass 0, 0, null).</summary>
		public static bool Start(int tcpPort, int udpPort, int lobbyPort, string fileName, Type type)
		{
			if (udpPort != 0 || lobbyPort != 0)
				Debug.LogWarning("TNet: the server's UDP port and a local lobby are not supported by this stand-in");
			return StartServer(tcpPort, null, false);
		}

		/// <summary>Starts a game server that registers with the lobby server at remoteLobby
		/// (if that is null or can't be reached, game.lobbyLink never becomes active).</summary>
		public static bool Start(int tcpPort, int udpPort, string fileName, Type type, IPEndPoint remoteLobby)
		{
			if (udpPort != 0) Debug.LogWarning("TNet: the server's UDP port is not supported by this stand-in");
			return StartServer(tcpPort, remoteLobby, type != Type.Lan || remoteLobby != null);
		}

		private static bool StartServer(int tcpPort, IPEndPoint remoteLobby, bool useLobby)
		{
			Stop();
			Dispatch.EnsurePump();
			GameServer g = new GameServer();
			if (!g.Start(tcpPort)) return false;
			if (useLobby)
			{
				g.lobbyLink = new LobbyServerLink(remoteLobby, serverName ?? "",
					new IPEndPoint(IPAddress.Loopback, g.tcpPort));
				g.lobbyLink.Start();
			}
			mGame = g;
			return true;
		}

		/// <summary>Stops the server: unregisters from the lobby and closes every connection.</summary>
		public static void Stop()
		{
			GameServer g = mGame;
			if (g.lobbyLink != null) g.lobbyLink.Stop();
			g.Stop();
		}
	}

	/// <summary>The game server: players, channels and RFC relaying, on a thread of its own.</summary>
	public class GameServer
	{
		private class Peer
		{
			public Socket socket;
			public readonly FrameBuffer input = new FrameBuffer();
			public int id;
			public string name = "Guest";
			public bool greeted;
			public Channel channel;
		}

		private class Channel
		{
			public int id;
			public string password = "";
			public int playerLimit;
			public bool persistent;
			public readonly System.Collections.Generic.List<Peer> peers = new System.Collections.Generic.List<Peer>();
		}

		/// <summary>The link to the lobby server; null when the server has no lobby.</summary>
		public LobbyServerLink lobbyLink;

		private Socket listener;
		private Thread thread;
		private volatile bool stopRequested;
		private volatile bool mActive;
		private int mPort;
		private int nextPlayerId = 1;
		private readonly System.Collections.Generic.List<Peer> peers = new System.Collections.Generic.List<Peer>();
		private readonly Dictionary<Socket, Peer> bySocket = new Dictionary<Socket, Peer>();
		private readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
		private readonly byte[] recvBuf = new byte[65536];

		public bool isActive { get { return mActive; } }
		public int tcpPort { get { return mPort; } }

		internal bool Start(int port)
		{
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
				Debug.LogWarning("TNet: unable to start the game server on TCP port " + port + ": " + e.Message);
				s.Close();
				return false;
			}
			listener = s;
			mPort = ((IPEndPoint)s.LocalEndPoint).Port;
			mActive = true;
			thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Name = "TNet game server " + mPort;
			thread.Start();
			return true;
		}

		/// <summary>Stops the server; what its players sent before this is still handled.</summary>
		internal void Stop()
		{
			if (thread == null) return;
			stopRequested = true;
			if (Thread.CurrentThread != thread) thread.Join(3000);
			thread = null;
			mActive = false;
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
				}
			}
			catch (Exception e)
			{
				Debug.LogError("TNet: game server failed: " + e);
			}
			// Final pass: handle whatever already arrived (e.g. a last RFC from a player that is
			// leaving), then close everything.
			try { listener.Close(); } catch (Exception) { }
			foreach (Peer p in peers.ToArray())
			{
				try
				{
					while (p.socket != null && p.socket.Poll(0, SelectMode.SelectRead))
					{
						if (!Receive(p)) break;
					}
				}
				catch (Exception) { }
			}
			foreach (Peer p in peers.ToArray()) Close(p);
			peers.Clear();
			bySocket.Clear();
			channels.Clear();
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
			p.id = nextPlayerId++;
			peers.Add(p);
			bySocket[s] = p;
		}

		/// <summary>Reads what the peer sent and handles each complete frame; false once it is gone.</summary>
		private bool Receive(Peer p)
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

		private void SendTo(Peer p, byte[] frame)
		{
			if (p.socket == null) return;
			try { Wire.SendAll(p.socket, frame); }
			catch (Exception) { }
		}

		private void Handle(Peer p, byte[] payload)
		{
			Packet type;
			BinaryReader r = Wire.Open(payload, out type);
			if (!p.greeted && type != Packet.Hello)
			{
				Drop(p);
				return;
			}
			switch (type)
			{
				case Packet.Hello:
				{
					int version = r.ReadInt32();
					string name = r.ReadString();
					if (version != Wire.Version)
					{
						SendTo(p, Wire.Frame(Packet.Error, delegate (BinaryWriter w) { w.Write("Version mismatch"); }));
						Drop(p);
						return;
					}
					p.name = string.IsNullOrEmpty(name) ? "Guest" : name;
					p.greeted = true;
					int id = p.id;
					SendTo(p, Wire.Frame(Packet.Welcome, delegate (BinaryWriter w) { w.Write(id); }));
					break;
				}
				case Packet.JoinChannel:
				{
					int channelId = r.ReadInt32();
					string password = Wire.ReadNString(r) ?? "";
					int limit = r.ReadInt32();
					bool persistent = r.ReadBoolean();
					Wire.ReadNString(r); // level name: not loaded by this stand-in
					Join(p, channelId, password, limit, persistent);
					break;
				}
				case Packet.LeaveChannel:
					if (p.channel != null)
					{
						LeaveChannel(p);
						SendTo(p, Wire.Frame(Packet.LeftChannel, null));
					}
					break;
				case Packet.ForwardRFC:
				{
					int target = r.ReadInt32();
					byte rfcId = r.ReadByte();
					object[] args = Wire.ReadArgs(r); // checked, then passed on as received
					Peer to = null;
					if (p.channel != null)
					{
						foreach (Peer q in p.channel.peers) if (q.id == target) to = q;
					}
					if (to == null)
					{
						SendTo(p, Wire.Frame(Packet.Error, delegate (BinaryWriter w)
						{
							w.Write("RFC " + rfcId + ": player " + target + " is not in your channel");
						}));
						break;
					}
					int from = p.id;
					SendTo(to, Wire.Frame(Packet.RFC, delegate (BinaryWriter w)
					{
						w.Write(from);
						w.Write(rfcId);
						Wire.WriteArgs(w, args);
					}));
					break;
				}
				default:
				{
					SendTo(p, Wire.Frame(Packet.Error, delegate (BinaryWriter w) { w.Write("Unknown packet " + (int)type); }));
					break;
				}
			}
		}

		private void Join(Peer p, int channelId, string password, int limit, bool persistent)
		{
			if (p.channel != null)
			{
				if (p.channel.id == channelId)
				{
					SendJoinResult(p, true, "", p.channel);
					return;
				}
				LeaveChannel(p);
				SendTo(p, Wire.Frame(Packet.LeftChannel, null));
			}
			Channel ch;
			if (!channels.TryGetValue(channelId, out ch))
			{
				ch = new Channel();
				ch.id = channelId;
				ch.password = password;
				ch.playerLimit = limit;
				ch.persistent = persistent;
				channels[channelId] = ch;
			}
			else
			{
				if (!string.IsNullOrEmpty(ch.password) && ch.password != password)
				{
					SendJoinResult(p, false, "Wrong password", null);
					return;
				}
				if (ch.playerLimit > 0 && ch.peers.Count >= ch.playerLimit)
				{
					SendJoinResult(p, false, "The channel is full", null);
					return;
				}
			}
			ch.peers.Add(p);
			p.channel = ch;
			// The joiner learns the channel's players before anyone can send to it.
			SendJoinResult(p, true, "", ch);
			int id = p.id;
			string name = p.name;
			byte[] joined = Wire.Frame(Packet.PlayerJoined, delegate (BinaryWriter w) { w.Write(id); w.Write(name); });
			foreach (Peer q in ch.peers) if (q != p) SendTo(q, joined);
		}

		private void SendJoinResult(Peer p, bool ok, string message, Channel ch)
		{
			System.Collections.Generic.List<Peer> others = new System.Collections.Generic.List<Peer>();
			if (ok && ch != null) foreach (Peer q in ch.peers) if (q != p) others.Add(q);
			int channelId = ch != null ? ch.id : 0;
			SendTo(p, Wire.Frame(Packet.JoinResult, delegate (BinaryWriter w)
			{
				w.Write(ok);
				Wire.WriteNString(w, message);
				w.Write(channelId);
				w.Write(others.Count);
				foreach (Peer q in others) { w.Write(q.id); w.Write(q.name); }
			}));
		}

		private void LeaveChannel(Peer p)
		{
			Channel ch = p.channel;
			if (ch == null) return;
			ch.peers.Remove(p);
			p.channel = null;
			int id = p.id;
			string name = p.name;
			byte[] left = Wire.Frame(Packet.PlayerLeft, delegate (BinaryWriter w) { w.Write(id); w.Write(name); });
			foreach (Peer q in ch.peers) SendTo(q, left);
			if (ch.peers.Count == 0 && !ch.persistent) channels.Remove(ch.id);
		}

		/// <summary>A player whose connection ended: leaves its channel, then is forgotten.</summary>
		private void Drop(Peer p)
		{
			if (p.socket == null) return;
			LeaveChannel(p);
			Close(p);
		}

		private void Close(Peer p)
		{
			Socket s = p.socket;
			if (s == null) return;
			p.socket = null;
			peers.Remove(p);
			bySocket.Remove(s);
			try { s.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			try { s.Close(); } catch (Exception) { }
		}
	}
}
