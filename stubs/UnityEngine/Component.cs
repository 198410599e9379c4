// Stand-in for the engine (Unity): Component (attached to a GameObject) and Behaviour (a component
// that can be enabled/disabled, which sends OnEnable/OnDisable while its object is active).
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject ownerObject;
        // Lifecycle bookkeeping kept by the engine core.
        internal bool awoken;
        internal bool enabledNotified;
        internal bool started;

        public GameObject gameObject { get { return ownerObject; } }
        public Transform transform { get { return ownerObject == null ? null : ownerObject.transform; } }
        public override string name
        {
            get { return ownerObject == null ? base.name : ownerObject.name; }
            set { if (ownerObject != null) ownerObject.name = value; else base.name = value; }
        }
        public string tag
        {
            get { return ownerObject == null ? "Untagged" : ownerObject.tag; }
            set { ownerObject.tag = value; }
        }
        public bool CompareTag(string tag) { return ownerObject != null && ownerObject.CompareTag(tag); }

        // Old (4.x) shortcut property.
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        // The GetComponent family, as the object's.
        public T GetComponent<T>() { return ownerObject == null ? default(T) : ownerObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return ownerObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return ownerObject.GetComponentInChildren<T>(); }

        /// <summary>Whether the engine treats this component as switched on (Behaviour.enabled and the like).</summary>
        internal virtual bool IsEnabledForLifecycle { get { return true; } }

        // Hooks for the engine's own components (AudioSource, ParticleSystem...).
        internal virtual void EngineOnEnable() { }
        internal virtual void EngineOnDisable() { }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (ownerObject != null && !isDestroyed && awoken) EngineCore.Refresh(ownerObject, false);
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && ownerObject != null && ownerObject.activeInHierarchy; } }

        internal override bool IsEnabledForLifecycle { get { return enabledFlag; } }
    }
}
