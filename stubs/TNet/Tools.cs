// Stand-in for the TNet networking library: Tools, address helpers. Loopback (127.0.0.1) stands
// in for the LAN: it is the "local address" every program announces.
using System;
using System.Net;
using System.Net.Sockets;

namespace TNet
{
	public static class Tools
	{
		public delegate void OnResolvedIPs(IPAddress local, IPAddress ext);

		/// <summary>This machine's address on the "LAN": 127.0.0.1 here.</summary>
		public static IPAddress localAddress { get { return IPAddress.Loopback; } }

		/// <summary>Finds the local and external addresses (both loopback here); the callback, if
		/// any, gets them at once.</summary>
		public static void ResolveIPs(OnResolvedIPs callback)
		{
			if (callback != null) callback(localAddress, localAddress);
		}

		/// <summary>An end point for an address (IP or host name) and port; null if it can't be resolved.</summary>
		public static IPEndPoint ResolveEndPoint(string address, int port)
		{
			if (string.IsNullOrEmpty(address)) return null;
			address = address.Trim();
			IPAddress ip;
			if (IPAddress.TryParse(address, out ip)) return new IPEndPoint(ip, port);
			try
			{
				IPAddress[] ips = Dns.GetHostAddresses(address);
				foreach (IPAddress a in ips) if (a.AddressFamily == AddressFamily.InterNetwork) return new IPEndPoint(a, port);
				if (ips.Length > 0) return new IPEndPoint(ips[0], port);
			}
			catch (Exception) { }
			return null;
		}
	}
}
