// Stand-in for the engine (Unity): UnityEngine.Object — identity, "destroyed counts as null",
// Destroy / DontDestroyOnLoad / Instantiate (hierarchy copy with reference remapping) and
// FindObjectOfType / FindObjectsOfType. Written from the engine's documented behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Only one flag is declared in this stub; Unity's HideFlags has several members, and its
    /// HideAndDontSave is also 61.
    /// </summary>
    public enum HideFlags { HideAndDontSave = 61 }

    public class Object
    {
        private static int nextInstanceId;
        private int instanceId = NextId();
        private static int NextId() { return System.Threading.Interlocked.Increment(ref nextInstanceId); }
        internal Object CloneMemberwise()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = NextId();
            copy.isDestroyed = false;
            return copy;
        }
        private string objectName = "";
        internal bool isDestroyed;

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        public HideFlags hideFlags { get; set; }

        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(o, null) && other != null) return false;
            return this == o;
        }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.isDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a), bAlive = IsAlive(b);
            if (!aAlive || !bAlive) return aAlive == bAlive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        // ---------------- destruction ----------------
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            EngineCore.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// For an object that is not a root, Unity logs a warning and keeps nothing, while this
        /// stub marks that object's root, so the whole hierarchy is kept.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target)) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go == null) return;
            // The whole hierarchy survives: the root carries the mark.
            go.transform.root.gameObject.persistent = true;
        }

        // ---------------- finding ----------------
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineCore.FindLive(type)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in EngineCore.FindLive(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        // ---------------- instantiation ----------------
        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, true, position, rotation);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
    }

    /// <summary>Copies objects the way the engine's Instantiate does.</summary>
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if (srcComp != null) srcGo = srcComp.gameObject;
            if (srcGo == null)
            {
                // A plain asset (Material, AudioClip, ...): a member-wise copy with its own identity.
                Object copy = (Object)CloneAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(srcGo, null, map);
            root.name = srcGo.name + "(Clone)";
            if (placed)
            {
                root.transform.localPosition = position;
                root.transform.localRotation = rotation;
            }
            foreach (KeyValuePair<object, object> pair in map)
            {
                Component from = pair.Key as Component;
                if (from != null && !(from is Transform)) CopyComponent(from, (Component)pair.Value, map);
            }
            root.activeSelfFlag = srcGo.activeSelf;
            EngineCore.Refresh(root);
            if (srcComp != null) return (Object)map[srcComp];
            return root;
        }

        private static object CloneAsset(Object original)
        {
            Material m = original as Material;
            if (m != null) return new Material(m);
            return original.CloneMemberwise();
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name);
            dst.activeSelfFlag = parent == null ? false : src.activeSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            Transform st = src.transform;
            if (st.GetType() != typeof(Transform)) dst.ReplaceTransform((Transform)Activator.CreateInstance(st.GetType(), true));
            Transform dt = dst.transform;
            map[st] = dt;
            if (parent != null) dt.SetParentInternal(parent);
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            CopyPlain(st, dt, st.GetType(), typeof(Transform), map, true, 0);
            foreach (Component c in src.components)
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.AttachComponent(nc);
                map[c] = nc;
            }
            for (int i = 0; i < st.childCount; i++) CopyTree(st.GetChild(i).gameObject, dt, map);
            return dst;
        }

        private static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            Behaviour fb = from as Behaviour;
            if (fb != null) ((Behaviour)to).enabledFlag = fb.enabledFlag;
            Collider fc = from as Collider;
            if (fc != null) ((Collider)to).enabled = fc.enabled;
            Renderer fr = from as Renderer;
            if (fr != null) ((Renderer)to).enabled = fr.enabled;
            Type stop = from is MonoBehaviour ? typeof(MonoBehaviour) : from is Behaviour ? typeof(Behaviour) : typeof(Component);
            CopyPlain(from, to, from.GetType(), stop, map, IsEngineType(from.GetType()), 0);
        }

        private static bool IsEngineType(Type t) { return t.Assembly == EngineAssembly; }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract) return false;
            if (IsSystemType(t)) return false;
            // Any struct outside System counts as serializable here, unlike Unity, which
            // serializes a custom struct only when it carries [Serializable]; a field of such a
            // struct is copied into the clone here but left at its default by Unity.
            if (t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsSystemType(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns == "System" || ns.StartsWith("System.");
        }

        /// <summary>Produces the copy of one value; false means "leave the copy's own value".</summary>
        private static bool TryCopyValue(object value, Type declared, Dictionary<object, object> map, bool engine, int depth, out object result)
        {
            result = null;
            // A null field stays null in the copy, while Unity's serializer gives a null field of
            // a serializable custom class a new instance on the clone.
            if (value == null) return true;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) { result = value; return true; }
            Object uo = value as Object;
            if (uo != null)
            {
                object mapped;
                result = map.TryGetValue(uo, out mapped) ? mapped : uo;
                return true;
            }
            if (value is Delegate) return false;
            // Nesting stops once the depth passes 7, sooner than Unity's serialization limit of 10
            // levels; values below that keep the copy's own value.
            if (depth > 7) return false;
            if (t.IsArray)
            {
                Array src = (Array)value;
                if (src.Rank != 1) { result = src.Clone(); return true; }
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    object e;
                    if (TryCopyValue(src.GetValue(i), t.GetElementType(), map, engine, depth + 1, out e)) dst.SetValue(e, i);
                }
                result = dst;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(t);
                Type et = t.GetGenericArguments()[0];
                foreach (object item in src)
                {
                    object e;
                    if (TryCopyValue(item, et, map, engine, depth + 1, out e)) dst.Add(e);
                }
                result = dst;
                return true;
            }
            if (IsSystemType(t))
            {
                if (t.IsValueType) { result = value; return true; }
                return false;
            }
            if (t.IsValueType)
            {
                // A struct: copied as a whole (a fresh box), then its reference fields fixed up.
                object copy = RuntimeHelpers.GetObjectValue(value);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string)) continue;
                    if (ft.IsValueType && IsSystemType(ft)) continue;
                    object v;
                    if (TryCopyValue(f.GetValue(value), ft, map, engine, depth + 1, out v)) f.SetValue(copy, v);
                }
                result = copy;
                return true;
            }
            if (!engine && !t.IsDefined(typeof(SerializableAttribute), false)) return false;
            object obj;
            try { obj = Activator.CreateInstance(t, true); }
            catch { obj = RuntimeHelpers.GetUninitializedObject(t); }
            CopyPlain(value, obj, t, typeof(ValueType), map, engine || IsEngineType(t), depth);
            result = obj;
            return true;
        }

        /// <summary>Copies the fields declared between type and stop (exclusive).</summary>
        private static void CopyPlain(object from, object to, Type type, Type stop, Dictionary<object, object> map, bool engine, int depth)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool eng = engine || IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!eng)
                    {
                        if (f.IsInitOnly) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!IsSerializableType(f.FieldType)) continue;
                    }
                    else if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object v;
                    if (TryCopyValue(f.GetValue(from), f.FieldType, map, eng, depth + 1, out v)) f.SetValue(to, v);
                }
            }
        }
    }
}
