// Stand-in for the TNet networking library: the wire format shared by the game server, its clients,
// the LAN datagrams and the lobby server (stand-in) of this stand-in.
//
// TCP: a stream of frames, each a little-endian Int32 length followed by that many payload bytes.
// The payload starts with a packet byte (Packet below), then the packet's fields written with
// BinaryWriter (strings length-prefixed UTF-8; a "nullable string" is a bool then the string).
// RFC arguments: Int32 count, then per argument a type tag byte (ArgTag) and the value.
// UDP (BroadcastToLAN / StartUDP): one datagram = magic "TNU1", the RFC id byte, the arguments.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TNet
{
	internal enum Packet : byte
	{
		// client -> game server
		Hello = 1,          // int version, string playerName
		JoinChannel = 2,    // int channel, nstring password, int playerLimit, bool persistent, nstring levelName
		LeaveChannel = 3,   // -
		ForwardRFC = 4,     // int targetPlayerId, byte rfcId, args
		KeepAlive = 5,      // -
		SetTimeout = 6,     // int seconds
		// game server -> client
		Welcome = 101,      // int yourPlayerId
		JoinResult = 102,   // bool success, nstring message, int channel, int n, n x (int id, string name)
		PlayerJoined = 103, // int id, string name
		PlayerLeft = 104,   // int id, string name
		RFC = 105,          // int senderId, byte rfcId, args
		Error = 106,        // string message
		LeftChannel = 107,  // -
		// game server / lobby client -> lobby server
		Register = 201,     // string name, string address, int port
		Unregister = 203,   // -
		ListRequest = 204,  // -
		// lobby server -> game server / lobby client
		RegisterAck = 202,  // -
		ServerList = 205,   // int n, n x (string name, string extAddress, int extPort, string intAddress, int intPort)
	}

	internal enum ArgTag : byte
	{
		Null = 0, Int = 1, Bool = 2, String = 3, Float = 4, Byte = 5, Double = 6, Long = 7, Short = 8,
	}

	internal static class Wire
	{
		public const int Version = 1;
		public const int MaxFrame = 16 * 1024 * 1024;
		public static readonly byte[] UdpMagic = { (byte)'T', (byte)'N', (byte)'U', (byte)'1' };

		/// <summary>Builds one length-prefixed frame.</summary>
		public static byte[] Frame(Packet type, Action<BinaryWriter> body)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
			w.Write(0);
			w.Write((byte)type);
			if (body != null) body(w);
			w.Flush();
			byte[] frame = ms.ToArray();
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), frame.Length - 4);
			if (!BitConverter.IsLittleEndian) Array.Reverse(frame, 0, 4);
			return frame;
		}

		public static void WriteNString(BinaryWriter w, string s)
		{
			w.Write(s != null);
			if (s != null) w.Write(s);
		}

		public static string ReadNString(BinaryReader r)
		{
			return r.ReadBoolean() ? r.ReadString() : null;
		}

		public static void WriteArgs(BinaryWriter w, object[] args)
		{
			if (args == null) args = new object[0];
			w.Write(args.Length);
			foreach (object a in args)
			{
				if (a == null) { w.Write((byte)ArgTag.Null); }
				else if (a is int) { w.Write((byte)ArgTag.Int); w.Write((int)a); }
				else if (a is bool) { w.Write((byte)ArgTag.Bool); w.Write((bool)a); }
				else if (a is string) { w.Write((byte)ArgTag.String); w.Write((string)a); }
				else if (a is float) { w.Write((byte)ArgTag.Float); w.Write((float)a); }
				else if (a is byte) { w.Write((byte)ArgTag.Byte); w.Write((byte)a); }
				else if (a is double) { w.Write((byte)ArgTag.Double); w.Write((double)a); }
				else if (a is long) { w.Write((byte)ArgTag.Long); w.Write((long)a); }
				else if (a is short) { w.Write((byte)ArgTag.Short); w.Write((short)a); }
				else if (a is Enum) { w.Write((byte)ArgTag.Int); w.Write(Convert.ToInt32(a)); }
				else throw new ArgumentException("TNet stand-in: can't send an argument of type " + a.GetType().FullName);
			}
		}

		public static object[] ReadArgs(BinaryReader r)
		{
			int n = r.ReadInt32();
			if (n < 0 || n > 4096) throw new InvalidDataException("bad argument count " + n);
			object[] args = new object[n];
			for (int i = 0; i < n; i++)
			{
				ArgTag tag = (ArgTag)r.ReadByte();
				switch (tag)
				{
					case ArgTag.Null: args[i] = null; break;
					case ArgTag.Int: args[i] = r.ReadInt32(); break;
					case ArgTag.Bool: args[i] = r.ReadBoolean(); break;
					case ArgTag.String: args[i] = r.ReadString(); break;
					case ArgTag.Float: args[i] = r.ReadSingle(); break;
					case ArgTag.Byte: args[i] = r.ReadByte(); break;
					case ArgTag.Double: args[i] = r.ReadDouble(); break;
					case ArgTag.Long: args[i] = r.ReadInt64(); break;
					case ArgTag.Short: args[i] = r.ReadInt16(); break;
					default: throw new InvalidDataException("unknown argument tag " + (int)tag);
				}
			}
			return args;
		}

		/// <summary>Reads one frame's payload from a blocking stream; null at the end of the stream.</summary>
		public static byte[] ReadFrame(Stream s)
		{
			byte[] head = new byte[4];
			if (!ReadExactly(s, head, 4)) return null;
			if (!BitConverter.IsLittleEndian) Array.Reverse(head);
			int len = BitConverter.ToInt32(head, 0);
			if (len < 1 || len > MaxFrame) throw new InvalidDataException("bad frame length " + len);
			byte[] payload = new byte[len];
			if (!ReadExactly(s, payload, len)) return null;
			return payload;
		}

		private static bool ReadExactly(Stream s, byte[] buf, int len)
		{
			int got = 0;
			while (got < len)
			{
				int n = s.Read(buf, got, len - got);
				if (n <= 0) return false;
				got += n;
			}
			return true;
		}

		/// <summary>Opens a payload for reading; the packet byte is returned through type.</summary>
		public static BinaryReader Open(byte[] payload, out Packet type)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(payload, false), Encoding.UTF8);
			type = (Packet)r.ReadByte();
			return r;
		}

		/// <summary>Sends all bytes of a frame on a connected socket.</summary>
		public static void SendAll(Socket s, byte[] data)
		{
			int sent = 0;
			while (sent < data.Length)
			{
				int n = s.Send(data, sent, data.Length - sent, SocketFlags.None);
				if (n <= 0) throw new SocketException((int)SocketError.ConnectionReset);
				sent += n;
			}
		}

		/// <summary>Shuts a socket down both ways and closes it, ignoring errors.</summary>
		public static void Close(Socket s)
		{
			try { s.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			try { s.Close(); } catch (Exception) { }
		}

		/// <summary>Starts a named background thread.</summary>
		public static Thread StartThread(string name, ThreadStart run)
		{
			Thread t = new Thread(run);
			t.IsBackground = true;
			t.Name = name;
			t.Start();
			return t;
		}

		/// <summary>Connects a new TCP socket with a time limit; throws SocketException on failure.</summary>
		public static Socket ConnectTcp(System.Net.IPEndPoint ep, int timeoutMs)
		{
			Socket s = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			s.NoDelay = true;
			try
			{
				IAsyncResult ar = s.BeginConnect(ep, null, null);
				if (!ar.AsyncWaitHandle.WaitOne(timeoutMs))
				{
					s.Close();
					throw new SocketException((int)SocketError.TimedOut);
				}
				s.EndConnect(ar);
				return s;
			}
			catch
			{
				s.Close();
				throw;
			}
		}
	}

	/// <summary>Collects received bytes and cuts them into frames (for the select-driven servers).</summary>
	internal class FrameBuffer
	{
		private byte[] data = new byte[4096];
		private int count;

		public void Append(byte[] buf, int n)
		{
			if (count + n > data.Length) Array.Resize(ref data, Math.Max(data.Length * 2, count + n));
			Buffer.BlockCopy(buf, 0, data, count, n);
			count += n;
		}

		/// <summary>The next complete frame's payload, or null; throws on a malformed length.</summary>
		public byte[] Next()
		{
			if (count < 4) return null;
			int len = data[0] | (data[1] << 8) | (data[2] << 16) | (data[3] << 24);
			if (len < 1 || len > Wire.MaxFrame) throw new InvalidDataException("bad frame length " + len);
			if (count < 4 + len) return null;
			byte[] payload = new byte[len];
			Buffer.BlockCopy(data, 4, payload, 0, len);
			count -= 4 + len;
			Buffer.BlockCopy(data, 4 + len, data, 0, count);
			return payload;
		}
	}
}
