// Stand-in for the engine (Unity): the engine's inner loop, not public API — the registry of live
// objects, activation (Awake/OnEnable/OnDisable), message dispatch by reflection, the frame
// (Start, Update, Invokes, LateUpdate, end-of-frame destroys) and scene loading.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineCore
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> components = new List<Component>();
        internal static bool needsCompaction;

        // ---------------- registry ----------------
        internal static void RegisterObject(GameObject go) { objects.Add(go); }
        internal static void RegisterComponent(Component c) { components.Add(c); }

        internal static IEnumerable<GameObject> LiveObjectsInOrder()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.isDestroyed) yield return go;
            }
        }

        /// <summary>Live objects of a type (GameObjects or components) on active objects.</summary>
        internal static IEnumerable<Object> FindLive(Type type)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.isDestroyed && go.activeInHierarchy) yield return go;
                }
                yield break;
            }
            foreach (Component c in components.ToArray())
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) yield return c;
            }
        }

        internal static T[] Cast<T>(Component[] items)
        {
            T[] result = new T[items.Length];
            for (int i = 0; i < items.Length; i++) result[i] = (T)(object)items[i];
            return result;
        }

        // ---------------- messages ----------------
        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>A method by name with the given parameter count, declared on the type or a base, any access.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            MethodInfo found;
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out found)) return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(AnyInstance))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            lock (methodCache) { methodCache[key] = found; }
            return found;
        }

        /// <summary>Calls the script's method of that name taking as many arguments, if it has one.</summary>
        internal static void Send(Component c, string message, params object[] args)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
            if (m != null) Call(mb, m, args);
        }

        /// <summary>Calls a script's method; what it throws is logged and the caller goes on.</summary>
        internal static void Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---------------- activation ----------------
        /// <summary>Brings the components of go (and, if recursive, its children) in line with their active/enabled state.</summary>
        internal static void Refresh(GameObject go, bool recursive = true)
        {
            if (go == null || go.isDestroyed) return;
            if (go.activeInHierarchy)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (go.isDestroyed || !go.activeInHierarchy) break;   // an Awake switched it off
                    if (c.isDestroyed) continue;
                    if (!c.awoken)
                    {
                        c.awoken = true;
                        Send(c, "Awake");
                    }
                    if (!c.isDestroyed && !c.enabledNotified && c.IsEnabledForLifecycle && go.activeInHierarchy)
                    {
                        c.enabledNotified = true;
                        c.EngineOnEnable();
                        Send(c, "OnEnable");
                    }
                    else if (!c.IsEnabledForLifecycle) NotifyDisable(c);
                }
            }
            else
            {
                foreach (Component c in go.components.ToArray()) NotifyDisable(c);
            }
            if (!recursive || go.isDestroyed) return;
            Transform t = go.transform;
            Transform[] kids = new Transform[t.childCount];
            for (int i = 0; i < kids.Length; i++) kids[i] = t.GetChild(i);
            foreach (Transform k in kids) Refresh(k.gameObject, true);
        }

        /// <summary>OnDisable for a live component that was told it is enabled.</summary>
        private static void NotifyDisable(Component c)
        {
            if (c.isDestroyed || !c.enabledNotified) return;
            c.enabledNotified = false;
            c.EngineOnDisable();
            Send(c, "OnDisable");
        }

        // ---------------- destruction ----------------
        private struct PendingDestroy { public Object target; public float due; }
        private static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new PendingDestroy { target = obj, due = delay > 0f ? Time.time + delay : float.NegativeInfinity });
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyObject(go); return; }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                return;
            }
            obj.isDestroyed = true;
        }

        private static void DestroyObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray()) NotifyDisable(c);
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (!c.isDestroyed && c.awoken) Send(c, "OnDestroy");
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components)
                {
                    c.isDestroyed = true;
                }
                g.isDestroyed = true;
            }
            go.transform.SetParentInternal(null);
            needsCompaction = true;
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i).gameObject, into);
        }

        private static void DestroyComponent(Component c)
        {
            NotifyDisable(c);
            if (c.awoken) Send(c, "OnDestroy");
            c.isDestroyed = true;
            if (c.gameObject != null) c.gameObject.components.Remove(c);
            needsCompaction = true;
        }

        private static void RunDueDestroys(bool endOfFrame)
        {
            if (pendingDestroys.Count == 0) return;
            List<PendingDestroy> due = new List<PendingDestroy>();
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                if (pendingDestroys[i].due <= Time.time || (endOfFrame && float.IsNegativeInfinity(pendingDestroys[i].due)))
                {
                    due.Add(pendingDestroys[i]);
                    pendingDestroys.RemoveAt(i);
                    i--;
                }
            }
            foreach (PendingDestroy p in due) DestroyNow(p.target);
        }

        private static void Compact()
        {
            if (!needsCompaction) return;
            needsCompaction = false;
            objects.RemoveAll(o => o.isDestroyed);
            components.RemoveAll(c => c.isDestroyed);
            invokes.RemoveAll(i => i.target.isDestroyed);
        }

        // ---------------- invokes ----------------
        private class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
            public long order;
        }
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static long invokeOrder;

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            if (FindMethod(target.GetType(), method, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            invokes.Add(new PendingInvoke { target = target, method = method, due = Time.time + Math.Max(0f, delay), repeat = repeat, order = ++invokeOrder });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.target, target) && (method == null || i.method == method));
        }

        private static void RunDueInvokes()
        {
            List<PendingInvoke> due = invokes.FindAll(i => i.due <= Time.time + 1e-6f);
            due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
            foreach (PendingInvoke inv in due)
            {
                if (!invokes.Contains(inv)) continue;           // cancelled meanwhile
                if (inv.target.isDestroyed) { invokes.Remove(inv); continue; }
                if (!inv.target.gameObject.activeInHierarchy) continue;   // waits until its object is active
                if (inv.repeat > 0f) inv.due += inv.repeat;
                else invokes.Remove(inv);
                Send(inv.target, inv.method);
            }
        }

        // ---------------- frame ----------------
        internal static void Frame()
        {
            // Unlike Unity's player loop, this frame runs only Start, Update, due Invokes,
            // LateUpdate and end-of-frame destroys: it sends no FixedUpdate, runs no physics step
            // or rendering and resumes no coroutines.
            foreach (Component c in components.ToArray())
            {
                if (c.isDestroyed || c.started || !c.awoken || !c.enabledNotified) continue;
                if (!(c is MonoBehaviour)) { c.started = true; continue; }
                if (!c.gameObject.activeInHierarchy) continue;
                c.started = true;
                Send(c, "Start");
            }
            RunPhase("Update");
            RunDueInvokes();
            RunPhase("LateUpdate");
            RunDueDestroys(true);
            Compact();
        }

        private static void RunPhase(string message)
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.isDestroyed || !mb.started || !mb.enabledFlag) continue;
                if (!mb.gameObject.activeInHierarchy) continue;
                Send(mb, message);
            }
        }

        /// <summary>Sends the message to every script on an active object.</summary>
        internal static void BroadcastToActive(string message, params object[] args)
        {
            foreach (Component c in components.ToArray())
            {
                if (c.isDestroyed || !(c is MonoBehaviour) || !c.gameObject.activeInHierarchy) continue;
                Send(c, message, args);
            }
        }

        // ---------------- scenes ----------------
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string loadedLevelName = "";

        internal static void LoadScene(string name, bool additive)
        {
            Action build;
            if (name == null || !scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.isDestroyed && go.transform.parent == null && !go.persistent) DestroyObject(go);
                }
                Compact();
                loadedLevelName = name;
            }
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---------------- reset ----------------
        internal static void ResetAll()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.isDestroyed && go.transform.parent == null) DestroyObject(go);
            }
            foreach (GameObject go in objects) go.isDestroyed = true;
            objects.Clear();
            components.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            needsCompaction = false;
            loadedLevelName = "";
        }
    }
}
