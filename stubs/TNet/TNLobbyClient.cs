// Stand-in for the TNet networking library: the lobby clients. TNLobbyClient holds what every
// lobby client shares (the known servers, whether the lobby answers, the change callback);
// TNTcpLobbyClient, while enabled, connects to the lobby server (stand-in) at
// remoteAddress:remotePort on a background thread, asks for its list and keeps it up to date.
// Results are applied on the main thread: knownServers filled, isActive set, onChange called.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace TNet
{
	public class TNLobbyClient : MonoBehaviour
	{
		public delegate void OnListChange();

		/// <summary>Lobby server address.</summary>
		public string remoteAddress;

		/// <summary>Lobby server port.</summary>
		public int remotePort = 5129;

		/// <summary>The servers the lobby knows.</summary>
		public static ServerList knownServers = new ServerList();

		/// <summary>Called on the main thread when the list changes or the lobby can't be reached.</summary>
		public static OnListChange onChange;

		/// <summary>Does the lobby answer?</summary>
		public static bool isActive { get; protected set; }

		internal static void ResetShared()
		{
			knownServers = new ServerList();
			onChange = null;
			isActive = false;
		}
	}

	public class TNTcpLobbyClient : TNLobbyClient
	{
		[NonSerialized] private Fetcher fetcher;

		private void OnEnable()
		{
			Dispatch.EnsurePump();
			if (fetcher != null) fetcher.Stop();
			fetcher = new Fetcher(this, remoteAddress, remotePort);
			fetcher.Start();
		}

		private void OnDisable()
		{
			if (fetcher != null)
			{
				fetcher.Stop();
				fetcher = null;
			}
			isActive = false;
		}

		private void Apply(Fetcher f, ServerList.Entry[] entries)
		{
			if (f != fetcher) return;
			knownServers.list.Clear();
			if (entries != null) foreach (ServerList.Entry e in entries) knownServers.list.Add(e);
			isActive = entries != null;
			if (onChange != null) onChange();
		}

		/// <summary>The background worker of one enabled period.</summary>
		private sealed class Fetcher
		{
			private readonly TNTcpLobbyClient owner;
			private readonly string address;
			private readonly int port;
			private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
			private readonly object sockLock = new object();
			private volatile bool stopped;
			private Socket socket;

			public Fetcher(TNTcpLobbyClient owner, string address, int port)
			{
				this.owner = owner;
				this.address = address;
				this.port = port;
			}

			public void Start()
			{
				Wire.StartThread("TNet lobby client", Run);
			}

			public void Stop()
			{
				stopped = true;
				stopEvent.Set();
				lock (sockLock)
				{
					if (socket == null) return;
					Wire.Close(socket);
					socket = null;
				}
			}

			private void Post(ServerList.Entry[] entries)
			{
				if (stopped) return;
				Dispatch.Post(delegate
				{
					if (stopped || owner == null) return;
					owner.Apply(this, entries);
				});
			}

			private void Run()
			{
				bool reportedDown = false;
				while (!stopped)
				{
					Socket s = null;
					try
					{
						IPEndPoint ep = Tools.ResolveEndPoint(address, port);
						if (ep == null) throw new IOException("Unable to resolve [" + address + "]");
						s = Wire.ConnectTcp(ep, 3000);
						lock (sockLock)
						{
							if (stopped) { s.Close(); return; }
							socket = s;
							Wire.SendAll(s, Wire.Frame(Packet.ListRequest, null));
						}
						NetworkStream stream = new NetworkStream(s, false);
						while (!stopped)
						{
							byte[] payload = Wire.ReadFrame(stream);
							if (payload == null) break;
							Packet type;
							BinaryReader r = Wire.Open(payload, out type);
							if (type != Packet.ServerList) continue;
							int n = r.ReadInt32();
							ServerList.Entry[] entries = new ServerList.Entry[n];
							for (int i = 0; i < n; i++)
							{
								ServerList.Entry e = new ServerList.Entry();
								e.name = r.ReadString();
								e.externalAddress = MakeEndPoint(r.ReadString(), r.ReadInt32());
								e.internalAddress = MakeEndPoint(r.ReadString(), r.ReadInt32());
								entries[i] = e;
							}
							reportedDown = false;
							Post(entries);
						}
					}
					catch (Exception) { }
					lock (sockLock)
					{
						if (s != null)
						{
							try { s.Close(); } catch (Exception) { }
						}
						if (socket == s) socket = null;
					}
					if (stopped) return;
					// Unreachable or gone: report once, then keep trying while enabled.
					if (!reportedDown)
					{
						reportedDown = true;
						Post(null);
					}
					if (stopEvent.WaitOne(2000)) return;
				}
			}

			private static IPEndPoint MakeEndPoint(string address, int port)
			{
				IPAddress ip;
				if (string.IsNullOrEmpty(address) || !IPAddress.TryParse(address, out ip)) return null;
				return new IPEndPoint(ip, port);
			}
		}
	}
}
