// Stand-in for the TNet networking library: ServerList, the game servers a lobby knows.
using System.Net;

namespace TNet
{
	public class ServerList
	{
		public class Entry
		{
			/// <summary>The name the server registered under.</summary>
			public string name;

			/// <summary>Where to reach the server from outside.</summary>
			public IPEndPoint externalAddress;

			/// <summary>Where to reach it on its own network (may be null).</summary>
			public IPEndPoint internalAddress;
		}

		/// <summary>The known servers.</summary>
		public List<Entry> list = new List<Entry>();
	}
}
