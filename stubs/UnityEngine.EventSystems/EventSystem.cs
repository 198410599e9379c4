// Stand-in for the engine (Unity): UnityEngine.EventSystems — UIBehaviour (base of the UI
// components), EventSystem (the latest enabled one is `current`; in this host the pointer is never
// over the UI, so board clicks always reach the board), and the click / submit event data and
// handler interfaces the UI components answer to.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        /// <summary>Enabled, on an object that is active in the hierarchy.</summary>
        public virtual bool IsActive()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public bool IsDestroyed()
        {
            return this == null;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        /// <summary>The most recently enabled event system that is still enabled, or null.</summary>
        public static EventSystem current
        {
            get
            {
                for (int i = enabledSystems.Count - 1; i >= 0; i--)
                {
                    if (enabledSystems[i] == null) enabledSystems.RemoveAt(i);
                    else return enabledSystems[i];
                }
                return null;
            }
            set
            {
                enabledSystems.Remove(value);
                if (value != null) enabledSystems.Add(value);
            }
        }

        private GameObject selected;

        public GameObject currentSelectedGameObject { get { return selected; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            this.selected = selected;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }

        /// <summary>False: in this host the mouse on the board is never over a UI element.</summary>
        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual void Use() { m_Used = true; }
        public virtual void Reset() { m_Used = false; }
        public virtual bool used { get { return m_Used; } }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            button = InputButton.Left;
            clickCount = 1;
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public int clickCount { get; set; }
        public int pointerId { get; set; }
    }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }
}
