// Stand-in for the TNet networking library: main-thread delivery. Socket threads queue events;
// a hidden persistent GameObject's behaviour runs them in its Update. Callbacks go out as the
// engine's messages; RFCs are found by reflection (any access level, inherited too) and their
// arguments are converted by position.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TNet
{
	internal static class Dispatch
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		private static TNManagerPump pump;
		private static readonly Dictionary<Type, Dictionary<byte, MethodInfo>> rfcCache = new Dictionary<Type, Dictionary<byte, MethodInfo>>();

		/// <summary>Queues work for the main thread (callable from any thread).</summary>
		public static void Post(Action a)
		{
			queue.Enqueue(a);
		}

		/// <summary>Makes sure the hidden pumping object exists (main thread only).</summary>
		public static void EnsurePump()
		{
			if (pump != null) return;
			GameObject go = new GameObject("_TNManager");
			go.hideFlags = HideFlags.HideAndDontSave;
			pump = go.AddComponent<TNManagerPump>();
			UnityEngine.Object.DontDestroyOnLoad(go);
		}

		/// <summary>Runs the queued events (those queued before this call).</summary>
		public static void Run()
		{
			int n = queue.Count;
			for (int i = 0; i < n; i++)
			{
				Action a;
				if (!queue.TryDequeue(out a)) break;
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		/// <summary>Drops every queued event.</summary>
		public static void Clear()
		{
			Action a;
			while (queue.TryDequeue(out a)) { }
		}

		public static MethodInfo FindRFC(Type type, byte id)
		{
			Dictionary<byte, MethodInfo> map;
			lock (rfcCache)
			{
				if (!rfcCache.TryGetValue(type, out map))
				{
					map = new Dictionary<byte, MethodInfo>();
					for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					{
						foreach (MethodInfo mi in t.GetMethods(Flags))
						{
							RFC attr = mi.GetCustomAttribute<RFC>(true);
							if (attr != null && !map.ContainsKey(attr.id)) map[attr.id] = mi;
						}
					}
					rfcCache[type] = map;
				}
			}
			MethodInfo found;
			return map.TryGetValue(id, out found) ? found : null;
		}

		/// <summary>Calls the named method on every behaviour of every active object that has it.</summary>
		public static void Broadcast(string name, params object[] args)
		{
			EngineCore.BroadcastToActive(name, args);
		}

		/// <summary>Converts received arguments to the parameter types, by position.</summary>
		public static bool ConvertArgs(ParameterInfo[] ps, object[] args, out object[] converted)
		{
			converted = null;
			if (ps.Length != args.Length) return false;
			object[] result = new object[args.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				Type pt = ps[i].ParameterType;
				object a = args[i];
				if (a == null)
				{
					if (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null) return false;
					result[i] = null;
				}
				else if (pt.IsInstanceOfType(a))
				{
					result[i] = a;
				}
				else
				{
					try
					{
						Type target = Nullable.GetUnderlyingType(pt) ?? pt;
						if (target.IsEnum) result[i] = Enum.ToObject(target, Convert.ToInt64(a, System.Globalization.CultureInfo.InvariantCulture));
						else if (target.IsPrimitive || target == typeof(string) || target == typeof(decimal))
							result[i] = Convert.ChangeType(a, target, System.Globalization.CultureInfo.InvariantCulture);
						else return false;
					}
					catch (Exception)
					{
						return false;
					}
				}
			}
			converted = result;
			return true;
		}
	}

	/// <summary>The hidden persistent behaviour whose Update keeps the connection alive and delivers the queued network events.
	/// It is only destroyed when the whole engine is reset: then the program's networking ends too
	/// (connection, UDP, game server dropped silently; nothing left queued for the next run).</summary>
	internal sealed class TNManagerPump : MonoBehaviour
	{
		private void Update()
		{
			TNManager.KeepAlive();
			Dispatch.Run();
		}

		private void OnDestroy()
		{
			TNManager.Shutdown();
		}
	}
}
