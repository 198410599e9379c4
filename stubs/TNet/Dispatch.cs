// Stand-in for the TNet networking library: main-thread delivery. Socket threads queue events;
// a hidden persistent GameObject's behaviour runs them in its Update. Callbacks and RFCs are
// found by reflection (any access level, inherited too) and arguments are converted by position.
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
		private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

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

		/// <summary>The most derived method of that name whose parameters can take the arguments.</summary>
		private static MethodInfo FindMethod(Type type, string name, object[] args)
		{
			string key = type.AssemblyQualifiedName + "|" + name + "|" + args.Length;
			MethodInfo cached;
			lock (methodCache)
			{
				if (methodCache.TryGetValue(key, out cached)) return cached;
			}
			MethodInfo result = null;
			for (Type t = type; t != null && result == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(Flags))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = mi.GetParameters();
					if (ps.Length != args.Length) continue;
					object[] tmp;
					if (!ConvertArgs(ps, args, out tmp)) continue;
					result = mi;
					break;
				}
			}
			// Only cache by shape when no argument can be null (a null fits more signatures).
			if (Array.IndexOf(args, null) < 0)
			{
				lock (methodCache) methodCache[key] = result;
			}
			return result;
		}

		/// <summary>Calls the named method on every behaviour of every active object that has it.</summary>
		public static void Broadcast(string name, params object[] args)
		{
			foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (mb == null) continue;
				MethodInfo mi = FindMethod(mb.GetType(), name, args);
				if (mi == null) continue;
				object[] converted;
				ConvertArgs(mi.GetParameters(), args, out converted);
				Call(mi, mb, converted);
			}
		}

		/// <summary>Calls one receiver; an exception it throws is logged (as the engine does) and the
		/// other receivers and events still run.</summary>
		public static void Call(MethodInfo mi, object target, object[] args)
		{
			try
			{
				mi.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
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

	/// <summary>The hidden persistent behaviour whose Update delivers the queued network events.
	/// It is only destroyed when the whole engine is reset: then the program's networking ends too
	/// (connection, UDP, game server dropped silently; nothing left queued for the next run).</summary>
	internal sealed class TNManagerPump : MonoBehaviour
	{
		private void Update()
		{
			Dispatch.Run();
		}

		private void OnDestroy()
		{
			TNManager.Shutdown();
		}
	}
}
