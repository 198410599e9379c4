// Stand-in for the TNet networking library: TNManager, the program's one network client
// (in the library a MonoBehaviour singleton; here a static facade). Connects to a game server
// over TCP, joins a channel, sends RFCs (relayed by the server) and listens for LAN datagrams
// over UDP. Everything received is queued by the socket threads and delivered on the main thread
// each frame: RFCs to the TNObject's behaviours, OnNetwork* callbacks to every active behaviour.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace TNet
{
	public static class TNManager
	{
		private static ClientConnection mConn;
		private static UdpListener mUdp;
		private static bool mConnected;
		private static bool mInChannel;
		private static int mPlayerID;
		private static long mLastKeepAlive;
		private static readonly List<Player> mPlayers = new List<Player>();

		/// <summary>Connected to a game server (and greeted by it)?</summary>
		public static bool isConnected { get { return mConnected; } }

		/// <summary>This program's player id, given by the game server.</summary>
		public static int playerID { get { return mPlayerID; } }

		/// <summary>The other players in the channel this program is in.</summary>
		public static List<Player> players { get { return mPlayers; } }

		/// <summary>How long the game server waits for a word from this program before it drops it
		/// (10 seconds until set).</summary>
		public static void SetTimeout(int seconds)
		{
			if (mConn == null || !mConnected) return;
			mConn.Send(Wire.Frame(Packet.SetTimeout, delegate (BinaryWriter w) { w.Write(seconds); }));
		}

		/// <summary>Each frame: about once a second, tells the game server this program still runs.</summary>
		internal static void KeepAlive()
		{
			if (mConn == null || !mConnected || Environment.TickCount64 - mLastKeepAlive < 1000) return;
			mLastKeepAlive = Environment.TickCount64;
			mConn.Send(Wire.Frame(Packet.KeepAlive, null));
		}

		/// <summary>Connects to a game server; the result comes as OnNetworkConnect(success, message).</summary>
		public static void Connect(string address, int port)
		{
			StartConnection(delegate
			{
				IPEndPoint ep = Tools.ResolveEndPoint(address, port);
				if (ep == null) throw new IOException("Unable to resolve [" + address + "]");
				return new IPEndPoint[] { ep };
			});
		}

		/// <summary>Connects to a game server by its addresses (the internal one tried first, if given).</summary>
		public static void Connect(IPEndPoint externalAddress, IPEndPoint internalAddress)
		{
			StartConnection(delegate
			{
				System.Collections.Generic.List<IPEndPoint> eps = new System.Collections.Generic.List<IPEndPoint>();
				if (internalAddress != null) eps.Add(internalAddress);
				if (externalAddress != null && !externalAddress.Equals(internalAddress)) eps.Add(externalAddress);
				if (eps.Count == 0) throw new IOException("No address to connect to");
				return eps.ToArray();
			});
		}

		private static void StartConnection(Func<IPEndPoint[]> resolve)
		{
			Disconnect();
			Dispatch.EnsurePump();
			mConn = new ClientConnection(resolve);
			mConn.Start();
		}

		/// <summary>Leaves the server; OnNetworkDisconnect follows if the connection was up.</summary>
		public static void Disconnect()
		{
			ClientConnection c = mConn;
			if (c == null) return;
			mConn = null;
			c.Abandon();
			if (mConnected)
			{
				bool wasInChannel = mInChannel;
				ResetState();
				Dispatch.EnsurePump();
				Dispatch.Post(delegate
				{
					if (wasInChannel) Dispatch.Broadcast("OnNetworkLeaveChannel");
					Dispatch.Broadcast("OnNetworkDisconnect");
				});
			}
			else
			{
				ResetState();
			}
		}

		/// <summary>Ends all networking of this program without callbacks (engine reset).</summary>
		internal static void Shutdown()
		{
			ClientConnection c = mConn;
			mConn = null;
			if (c != null) c.Abandon();
			ResetState();
			mPlayerID = 0;
			StopUDP();
			TNServerInstance.Stop();
			TNLobbyClient.ResetShared();
			Dispatch.Clear();
		}

		private static void ResetState()
		{
			mConnected = false;
			mInChannel = false;
			mPlayers.Clear();
		}

		/// <summary>Joins a channel; the result comes as OnNetworkJoinChannel(success, message).</summary>
		public static void JoinChannel(int channelID, string levelName, bool persistent, int playerLimit, string password)
		{
			Dispatch.EnsurePump();
			if (mConn == null || !mConnected)
			{
				Dispatch.Post(delegate { Dispatch.Broadcast("OnNetworkJoinChannel", false, "Not connected"); });
				return;
			}
			mConn.Send(Wire.Frame(Packet.JoinChannel, delegate (BinaryWriter w)
			{
				w.Write(channelID);
				Wire.WriteNString(w, password);
				w.Write(playerLimit);
				w.Write(persistent);
				Wire.WriteNString(w, levelName);
			}));
		}

		/// <summary>Listens for datagrams on 127.0.0.1:udpPort; false if the port can't be bound.</summary>
		public static bool StartUDP(int udpPort)
		{
			Dispatch.EnsurePump();
			if (mUdp != null)
			{
				if (mUdp.port == udpPort) return true;
				StopUDP();
			}
			UdpListener l = new UdpListener(udpPort);
			if (!l.Start()) return false;
			mUdp = l;
			return true;
		}

		/// <summary>Stops listening for datagrams and frees the port.</summary>
		public static void StopUDP()
		{
			if (mUdp == null) return;
			mUdp.Stop();
			mUdp = null;
		}

		// ---------------- sending ----------------

		internal static void SendRFC(Player target, byte rfcId, object[] args)
		{
			if (target == null)
			{
				Debug.LogWarning("TNet: RFC " + rfcId + " sent to no player: dropped");
				return;
			}
			// Encode first so that an argument of an unsupported type fails here, at the caller.
			byte[] frame = Wire.Frame(Packet.ForwardRFC, delegate (BinaryWriter w)
			{
				w.Write(target.id);
				w.Write(rfcId);
				Wire.WriteArgs(w, args);
			});
			if (mConn == null || !mConnected)
			{
				Debug.LogWarning("TNet: RFC " + rfcId + " not sent: not connected");
				return;
			}
			if (target.id == mPlayerID)
			{
				Dispatch.Post(delegate { DeliverRFC(rfcId, args); });
				return;
			}
			mConn.Send(frame);
		}

		internal static void BroadcastToLAN(int port, byte rfcId, object[] args)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms, System.Text.Encoding.UTF8);
			w.Write(Wire.UdpMagic);
			w.Write(rfcId);
			Wire.WriteArgs(w, args);
			w.Flush();
			byte[] data = ms.ToArray();
			IPEndPoint to = new IPEndPoint(IPAddress.Loopback, port);
			try
			{
				if (mUdp != null)
				{
					mUdp.SendTo(data, to);
				}
				else
				{
					using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
					{
						s.SendTo(data, to);
					}
				}
			}
			catch (SocketException e)
			{
				Debug.LogWarning("TNet: LAN broadcast to port " + port + " failed: " + e.Message);
			}
		}

		// ---------------- main-thread delivery ----------------

		/// <summary>Calls the [RFC(rfcId)] methods on the program's TNObject(s).</summary>
		internal static void DeliverRFC(byte rfcId, object[] args)
		{
			bool found = false;
			foreach (TNObject tno in UnityEngine.Object.FindObjectsOfType<TNObject>())
			{
				if (tno == null) continue;
				if (tno.Execute(rfcId, args)) found = true;
			}
			if (!found) Debug.LogWarning("TNet: no [RFC(" + rfcId + ")] method to receive the call");
		}

		// Events from the connection's reader thread (posted; run on the main thread).

		internal static void OnWelcome(ClientConnection c, int id)
		{
			if (c != mConn) return;
			mPlayerID = id;
			mConnected = true;
			Dispatch.Broadcast("OnNetworkConnect", true, "");
		}

		internal static void OnConnectFailed(ClientConnection c, string message)
		{
			if (c != mConn) return;
			mConn = null;
			ResetState();
			Dispatch.Broadcast("OnNetworkConnect", false, message);
		}

		internal static void OnClosed(ClientConnection c)
		{
			if (c != mConn) return;
			mConn = null;
			if (!mConnected)
			{
				ResetState();
				Dispatch.Broadcast("OnNetworkConnect", false, "The server closed the connection");
				return;
			}
			bool wasInChannel = mInChannel;
			ResetState();
			if (wasInChannel) Dispatch.Broadcast("OnNetworkLeaveChannel");
			Dispatch.Broadcast("OnNetworkDisconnect");
		}

		internal static void OnJoinResult(ClientConnection c, bool success, string message, Player[] others)
		{
			if (c != mConn) return;
			if (success)
			{
				mInChannel = true;
				mPlayers.Clear();
				foreach (Player p in others) mPlayers.Add(p);
			}
			Dispatch.Broadcast("OnNetworkJoinChannel", success, message ?? "");
		}

		internal static void OnLeftChannel(ClientConnection c)
		{
			if (c != mConn) return;
			mInChannel = false;
			mPlayers.Clear();
			Dispatch.Broadcast("OnNetworkLeaveChannel");
		}

		internal static void OnPlayerJoined(ClientConnection c, int id, string name)
		{
			if (c != mConn) return;
			Player p = new Player(id, name);
			mPlayers.Add(p);
			Dispatch.Broadcast("OnNetworkPlayerJoin", p);
		}

		internal static void OnPlayerLeft(ClientConnection c, int id, string name)
		{
			if (c != mConn) return;
			Player p = null;
			for (int i = 0; i < mPlayers.size; i++)
			{
				if (mPlayers.buffer[i].id == id) { p = mPlayers.buffer[i]; break; }
			}
			if (p != null) mPlayers.Remove(p);
			else p = new Player(id, name);
			Dispatch.Broadcast("OnNetworkPlayerLeave", p);
		}

		internal static void OnRFC(ClientConnection c, byte rfcId, object[] args)
		{
			if (c != mConn) return;
			DeliverRFC(rfcId, args);
		}

		internal static void OnError(ClientConnection c, string message)
		{
			if (c != mConn) return;
			Dispatch.Broadcast("OnNetworkError", message);
		}
	}

	/// <summary>One TCP connection to a game server, read by its own thread.</summary>
	internal sealed class ClientConnection
	{
		private readonly Func<IPEndPoint[]> resolve;
		private readonly object sendLock = new object();
		private Socket socket;
		private volatile bool abandoned;

		public ClientConnection(Func<IPEndPoint[]> resolve)
		{
			this.resolve = resolve;
		}

		public void Start()
		{
			Wire.StartThread("TNet client", Run);
		}

		/// <summary>Sends a frame (main thread); a failure shows up as the connection closing.</summary>
		public void Send(byte[] frame)
		{
			lock (sendLock)
			{
				if (socket == null || abandoned) return;
				try { Wire.SendAll(socket, frame); }
				catch (Exception) { }
			}
		}

		/// <summary>Stops using the connection: what was sent still arrives, then the socket closes.</summary>
		public void Abandon()
		{
			lock (sendLock)
			{
				abandoned = true;
				if (socket == null) return;
				try
				{
					// Half-close: the server reads everything sent so far, then sees the end and
					// closes its side; the reader thread then closes the socket.
					socket.Shutdown(SocketShutdown.Send);
					socket.ReceiveTimeout = 2000;
				}
				catch (Exception)
				{
					try { socket.Close(); } catch (Exception) { }
				}
			}
		}

		private void Post(Action<ClientConnection> a)
		{
			if (abandoned) return;
			Dispatch.Post(delegate { a(this); });
		}

		private void Run()
		{
			Socket s = null;
			string error = null;
			try
			{
				foreach (IPEndPoint ep in resolve())
				{
					if (abandoned) return;
					try
					{
						s = Wire.ConnectTcp(ep, 5000);
						break;
					}
					catch (SocketException e)
					{
						error = e.Message;
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			if (s == null)
			{
				string msg = error ?? "Unable to connect";
				Post(delegate (ClientConnection c) { TNManager.OnConnectFailed(c, msg); });
				return;
			}
			lock (sendLock)
			{
				socket = s;
				if (abandoned)
				{
					try { s.Close(); } catch (Exception) { }
					return;
				}
				try
				{
					Wire.SendAll(s, Wire.Frame(Packet.Hello, delegate (BinaryWriter w)
					{
						w.Write(Wire.Version);
						w.Write("Guest");
					}));
				}
				catch (Exception) { }
			}

			NetworkStream stream = new NetworkStream(s, false);
			try
			{
				while (true)
				{
					byte[] payload = Wire.ReadFrame(stream);
					if (payload == null) break;
					if (!abandoned) Handle(payload);
				}
			}
			catch (Exception e)
			{
				if (!abandoned && !(e is IOException) && !(e is SocketException) && !(e is ObjectDisposedException))
				{
					string msg = e.Message;
					Post(delegate (ClientConnection c) { TNManager.OnError(c, msg); });
				}
			}
			finally
			{
				try { s.Close(); } catch (Exception) { }
			}
			Post(delegate (ClientConnection c) { TNManager.OnClosed(c); });
		}

		private void Handle(byte[] payload)
		{
			Packet type;
			BinaryReader r = Wire.Open(payload, out type);
			switch (type)
			{
				case Packet.Welcome:
				{
					int id = r.ReadInt32();
					Post(delegate (ClientConnection c) { TNManager.OnWelcome(c, id); });
					break;
				}
				case Packet.JoinResult:
				{
					bool ok = r.ReadBoolean();
					string msg = Wire.ReadNString(r);
					r.ReadInt32(); // channel
					int n = r.ReadInt32();
					Player[] others = new Player[n];
					for (int i = 0; i < n; i++) others[i] = new Player(r.ReadInt32(), r.ReadString());
					Post(delegate (ClientConnection c) { TNManager.OnJoinResult(c, ok, msg, others); });
					break;
				}
				case Packet.PlayerJoined:
				{
					int id = r.ReadInt32();
					string name = r.ReadString();
					Post(delegate (ClientConnection c) { TNManager.OnPlayerJoined(c, id, name); });
					break;
				}
				case Packet.PlayerLeft:
				{
					int id = r.ReadInt32();
					string name = r.ReadString();
					Post(delegate (ClientConnection c) { TNManager.OnPlayerLeft(c, id, name); });
					break;
				}
				case Packet.LeftChannel:
					Post(delegate (ClientConnection c) { TNManager.OnLeftChannel(c); });
					break;
				case Packet.RFC:
				{
					r.ReadInt32(); // sender
					byte rfcId = r.ReadByte();
					object[] args = Wire.ReadArgs(r);
					Post(delegate (ClientConnection c) { TNManager.OnRFC(c, rfcId, args); });
					break;
				}
				case Packet.Error:
				{
					string msg = r.ReadString();
					Post(delegate (ClientConnection c) { TNManager.OnError(c, msg); });
					break;
				}
				default:
				{
					string msg = "Unknown packet " + (int)type + " from the server";
					Post(delegate (ClientConnection c) { TNManager.OnError(c, msg); });
					break;
				}
			}
		}
	}

	/// <summary>A UDP socket on 127.0.0.1:port whose datagrams carry RFCs.</summary>
	internal sealed class UdpListener
	{
		public readonly int port;
		private Socket socket;
		private volatile bool stopped;

		public UdpListener(int port)
		{
			this.port = port;
		}

		public bool Start()
		{
			// No ReuseAddress: on Linux .NET's ReuseAddress also sets SO_REUSEPORT, which would let a
			// second program bind the same port and silently take the datagrams. A closed UDP socket
			// frees its port at once, so StopUDP/StartUDP need no reuse.
			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				s.Bind(new IPEndPoint(IPAddress.Loopback, port));
			}
			catch (SocketException e)
			{
				Debug.LogWarning("TNet: unable to listen on UDP port " + port + ": " + e.Message);
				s.Close();
				return false;
			}
			socket = s;
			Wire.StartThread("TNet UDP " + port, Run);
			return true;
		}

		public void SendTo(byte[] data, IPEndPoint to)
		{
			socket.SendTo(data, to);
		}

		public void Stop()
		{
			stopped = true;
			try { socket.Close(); } catch (Exception) { }
		}

		private void Run()
		{
			byte[] buf = new byte[65536];
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			while (!stopped)
			{
				int n;
				try
				{
					n = socket.ReceiveFrom(buf, ref from);
				}
				catch (SocketException e)
				{
					if (stopped) return;
					if (e.SocketErrorCode == SocketError.ConnectionReset) continue;
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				if (stopped) return;
				try
				{
					if (n < Wire.UdpMagic.Length + 1) continue;
					bool magic = true;
					for (int i = 0; i < Wire.UdpMagic.Length; i++) if (buf[i] != Wire.UdpMagic[i]) magic = false;
					if (!magic) continue;
					BinaryReader r = new BinaryReader(new MemoryStream(buf, Wire.UdpMagic.Length, n - Wire.UdpMagic.Length, false), System.Text.Encoding.UTF8);
					byte rfcId = r.ReadByte();
					object[] args = Wire.ReadArgs(r);
					Dispatch.Post(delegate
					{
						if (!stopped) TNManager.DeliverRFC(rfcId, args);
					});
				}
				catch (Exception)
				{
					// a malformed datagram: ignored
				}
			}
		}
	}
}
