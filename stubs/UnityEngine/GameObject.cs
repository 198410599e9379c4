// Stand-in for the engine (Unity): GameObject — name, tag, layer, activation, its component list
// (AddComponent / GetComponent family), Find by name or path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool persistent;
        private Transform transformComponent;
        private string tagName = "Untagged";
        private int layerIndex;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transformComponent = new Transform();
            AttachComponent(transformComponent);
            EngineCore.RegisterObject(this);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here, and null or empty becomes "Untagged"; Unity
        /// instead raises an error for a tag that is not defined in its tag manager.
        /// </summary>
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

        // Old (4.x) shortcut property.
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public void SetActive(bool value)
        {
            if (isDestroyed) return;
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            EngineCore.Refresh(this);
        }

        /// <summary>
        /// A plain string comparison, so a tag that is not defined simply gives false, whereas
        /// Unity logs an error for an undefined tag.
        /// </summary>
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

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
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
    }
}
