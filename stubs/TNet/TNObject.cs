// Stand-in for the TNet networking library: TNObject, the network identity of a GameObject.
// RFCs sent through it are delivered, on the receiving program's main thread, to the [RFC(id)]
// methods of the MonoBehaviours on the receiving program's TNObject's GameObject.
using System;
using System.Reflection;
using UnityEngine;

namespace TNet
{
	public class TNObject : MonoBehaviour
	{
		/// <summary>Sends an RFC to one player, relayed by the game server.</summary>
		public void Send(byte rfcId, Player target, params object[] objs)
		{
			TNManager.SendRFC(target, rfcId, objs ?? new object[0]);
		}

		/// <summary>Sends an RFC as a UDP datagram to 127.0.0.1:port (loopback stands in for the LAN broadcast).</summary>
		public void BroadcastToLAN(int port, byte rfcId, params object[] objs)
		{
			TNManager.BroadcastToLAN(port, rfcId, objs ?? new object[0]);
		}

		/// <summary>Calls the [RFC(rfcId)] methods of this object's behaviours; true if one was found.</summary>
		internal bool Execute(byte rfcId, object[] args)
		{
			bool found = false;
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
			{
				if (mb == null) continue;
				MethodInfo mi = Dispatch.FindRFC(mb.GetType(), rfcId);
				if (mi == null) continue;
				found = true;
				object[] converted;
				if (!Dispatch.ConvertArgs(mi.GetParameters(), args, out converted))
				{
					Debug.LogError("TNet: RFC " + rfcId + " (" + mb.GetType().Name + "." + mi.Name + ") can't take the " +
						args.Length + " received argument(s)");
					continue;
				}
				EngineCore.Call(mb, mi, converted);
			}
			return found;
		}
	}
}
