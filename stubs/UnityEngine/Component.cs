// Stand-in for the engine (Unity): Component (attached to a GameObject) and Behaviour (a component
// that can be enabled/disabled, which sends OnEnable/OnDisable while its object is active).
using System;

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

        // Old (4.x) shortcut properties.
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public Animator animator { get { return GetComponent<Animator>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        public T GetComponent<T>() { return ownerObject == null ? default(T) : ownerObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return ownerObject == null ? null : ownerObject.GetComponent(type); }
        public Component GetComponent(string type) { return ownerObject == null ? null : ownerObject.GetComponent(type); }
        public T[] GetComponents<T>() { return ownerObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return ownerObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return ownerObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return ownerObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return ownerObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return ownerObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return ownerObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return ownerObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { ownerObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { ownerObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { ownerObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { ownerObject.BroadcastMessage(methodName, value, options); }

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
