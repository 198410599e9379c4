// Stand-in for the engine (Unity): UnityEngine.EventSystems — UIBehaviour (base of the UI
// components), EventSystem (the latest enabled one is `current`; in this host the pointer is never
// over the UI, so board clicks always reach the board).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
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
    }
}
