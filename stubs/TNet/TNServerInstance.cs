// Stand-in for the TNet networking library: TNServerInstance, the game server run inside this
// program. A TCP listener on 127.0.0.1:tcpPort served by one thread of its own (a select loop):
// it greets players, keeps channels (password set by the first joiner, player limit), relays RFCs
// to their target player, tells the players of a channel when another joins or leaves, drops a
// player silent for longer than its timeout, and registers itself with a lobby server (stand-in)
// when given one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace TNet
{
	public static class TNServerInstance
	{
		public enum Type
		{
			Lan,
			Tcp,
		}

		/// <summary>Name the server registers under with the lobby.</summary>
		public static string serverName = "Game Server";

		private static GameServer mGame = new GameServer();

		/// <summary>The game server (the last one started; never null).</summary>
		public static GameServer game { get { return mGame; } }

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
					new IPEndPoint(IPAddress.Loopback, g.port));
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
	public class GameServer : TcpServer
	{
		private class Client : Peer
		{
			public int id;
			public string name = "Guest";
			public bool greeted;
			public Channel channel;
			public long heard = Environment.TickCount64;
			public int timeout = 10;
		}

		private class Channel
		{
			public int id;
			public string password = "";
			public int playerLimit;
			public bool persistent;
			public readonly System.Collections.Generic.List<Client> peers = new System.Collections.Generic.List<Client>();
		}

		/// <summary>The link to the lobby server; null when the server has no lobby.</summary>
		public LobbyServerLink lobbyLink;

		private int nextPlayerId = 1;
		private readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();

		internal bool Start(int port) { return Start(port, "TNet game server "); }

		private protected override Peer NewPeer() { return new Client { id = nextPlayerId++ }; }

		private protected override void ListenFailed(int port, SocketException e)
		{
			Debug.LogWarning("TNet: unable to start the game server on TCP port " + port + ": " + e.Message);
		}

		private protected override void Failed(Exception e)
		{
			Debug.LogError("TNet: game server failed: " + e);
		}

		/// <summary>Final pass: handles whatever already arrived (e.g. a last RFC from a player that
		/// is leaving) before everything is closed.</summary>
		private protected override void Stopping()
		{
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
			channels.Clear();
		}

		private protected override void Handle(Peer peer, byte[] payload)
		{
			Client p = (Client)peer;
			Packet type;
			BinaryReader r = Wire.Open(payload, out type);
			p.heard = Environment.TickCount64;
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
						Send(p, Wire.Frame(Packet.Error, delegate (BinaryWriter w) { w.Write("Version mismatch"); }));
						Drop(p);
						return;
					}
					p.name = string.IsNullOrEmpty(name) ? "Guest" : name;
					p.greeted = true;
					int id = p.id;
					Send(p, Wire.Frame(Packet.Welcome, delegate (BinaryWriter w) { w.Write(id); }));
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
						Send(p, Wire.Frame(Packet.LeftChannel, null));
					}
					break;
				case Packet.KeepAlive:
					break;
				case Packet.SetTimeout:
					p.timeout = r.ReadInt32();
					break;
				case Packet.ForwardRFC:
				{
					int target = r.ReadInt32();
					byte rfcId = r.ReadByte();
					object[] args = Wire.ReadArgs(r); // checked, then passed on as received
					Client to = null;
					if (p.channel != null)
					{
						foreach (Client q in p.channel.peers) if (q.id == target) to = q;
					}
					if (to == null)
					{
						Send(p, Wire.Frame(Packet.Error, delegate (BinaryWriter w)
						{
							w.Write("RFC " + rfcId + ": player " + target + " is not in your channel");
						}));
						break;
					}
					int from = p.id;
					Send(to, Wire.Frame(Packet.RFC, delegate (BinaryWriter w)
					{
						w.Write(from);
						w.Write(rfcId);
						Wire.WriteArgs(w, args);
					}));
					break;
				}
				default:
				{
					Send(p, Wire.Frame(Packet.Error, delegate (BinaryWriter w) { w.Write("Unknown packet " + (int)type); }));
					break;
				}
			}
		}

		/// <summary>Drops each player heard nothing from for longer than its timeout.</summary>
		private protected override void Tick()
		{
			long now = Environment.TickCount64;
			foreach (Peer peer in peers.ToArray())
			{
				Client p = (Client)peer;
				if (now - p.heard > p.timeout * 1000L) Drop(p);
			}
		}

		private void Join(Client p, int channelId, string password, int limit, bool persistent)
		{
			if (p.channel != null)
			{
				if (p.channel.id == channelId)
				{
					SendJoinResult(p, true, "", p.channel);
					return;
				}
				LeaveChannel(p);
				Send(p, Wire.Frame(Packet.LeftChannel, null));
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
			foreach (Client q in ch.peers) if (q != p) Send(q, joined);
		}

		private void SendJoinResult(Client p, bool ok, string message, Channel ch)
		{
			System.Collections.Generic.List<Client> others = new System.Collections.Generic.List<Client>();
			if (ok && ch != null) foreach (Client q in ch.peers) if (q != p) others.Add(q);
			int channelId = ch != null ? ch.id : 0;
			Send(p, Wire.Frame(Packet.JoinResult, delegate (BinaryWriter w)
			{
				w.Write(ok);
				Wire.WriteNString(w, message);
				w.Write(channelId);
				w.Write(others.Count);
				foreach (Client q in others) { w.Write(q.id); w.Write(q.name); }
			}));
		}

		private void LeaveChannel(Client p)
		{
			Channel ch = p.channel;
			if (ch == null) return;
			ch.peers.Remove(p);
			p.channel = null;
			int id = p.id;
			string name = p.name;
			byte[] left = Wire.Frame(Packet.PlayerLeft, delegate (BinaryWriter w) { w.Write(id); w.Write(name); });
			foreach (Client q in ch.peers) Send(q, left);
			if (ch.peers.Count == 0 && !ch.persistent) channels.Remove(ch.id);
		}

		/// <summary>A player whose connection ended: leaves its channel, then is forgotten.</summary>
		private protected override void Drop(Peer p)
		{
			if (p.socket == null) return;
			LeaveChannel((Client)p);
			Close(p);
		}
	}
}
