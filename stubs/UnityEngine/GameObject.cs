// Stand-in for the engine (Unity): GameObject — name, tag, layer, activation, its component list
// (AddComponent / GetComponent family), Find by name or path, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool persistent;
        private Transform transformComponent;
        private string tagName = "Untagged";
        private int layerIndex;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            transformComponent = new Transform();
            AttachComponent(transformComponent);
            EngineCore.RegisterObject(this);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get { return tagName; } set { tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; } }
        public int layer
        {
            get { return layerIndex; }
            set
            {
                if (value < 0 || value > 31) { Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); return; }
                layerIndex = value;
            }
        }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeSelfFlag) return false;
                Transform p = transformComponent.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }
        [Obsolete("use activeSelf / activeInHierarchy / SetActive")]
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool isStatic { get; set; }

        // Old (4.x) shortcut properties.
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public Animator animator { get { return GetComponent<Animator>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        public void SetActive(bool value)
        {
            if (isDestroyed) return;
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            EngineCore.Refresh(this);
        }

        public bool CompareTag(string tag) { return tagName == tag; }

        // ---------------- components ----------------
        internal void AttachComponent(Component c)
        {
            c.ownerObject = this;
            components.Add(c);
            EngineCore.RegisterComponent(c);
        }

        internal void ReplaceTransform(Transform t)
        {
            Transform old = transformComponent;
            t.ownerObject = this;
            t.CopyPlacementFrom(old);
            int idx = components.IndexOf(old);
            components[idx] = t;
            old.isDestroyed = true;
            EngineCore.needsCompaction = true;
            transformComponent = t;
            EngineCore.RegisterComponent(t);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (isDestroyed) { Debug.LogError("AddComponent on a destroyed GameObject"); return null; }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == transformComponent.GetType()) return null;
                Transform t = (Transform)Activator.CreateInstance(componentType, true);
                ReplaceTransform(t);
                return t;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r != null && GetComponent(r) == null && !r.IsAbstract) AddComponent(r);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            if (activeInHierarchy) EngineCore.Refresh(this);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            if (isDestroyed) return null;
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && c.GetType().Name == type) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() { return EngineCore.Cast<T>(GetComponents(typeof(T))); }
        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            Transform t = transform;
            for (int i = 0; i < t.childCount; i++)
            {
                c = t.GetChild(i).gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return EngineCore.Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }
        private void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(GetComponents(type));
            Transform t = transform;
            for (int i = 0; i < t.childCount; i++) t.GetChild(i).gameObject.CollectInChildren(type, includeInactive, list);
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        // ---------------- messages ----------------
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.isDestroyed) continue;
                    if (EngineCore.SendUserMessage(mb, methodName, value)) received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            Transform t = transform;
            for (int i = 0; i < t.childCount; i++) t.GetChild(i).gameObject.BroadcastMessage(methodName, value, options);
        }

        // ---------------- finding ----------------
        /// <summary>An active object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineCore.LiveObjectsInOrder())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.parent;
                    if (t == null || t.name != parts[i]) { ok = false; break; }
                }
                if (ok && fromRoot && t.parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineCore.LiveObjectsInOrder())
            {
                if (go.activeInHierarchy && go.tagName == tag) return go;
            }
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in EngineCore.LiveObjectsInOrder())
            {
                if (go.activeInHierarchy && go.tagName == tag) list.Add(go);
            }
            return list.ToArray();
        }
    }
}
