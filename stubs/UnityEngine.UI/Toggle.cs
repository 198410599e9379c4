// Stand-in for the engine (Unity): UnityEngine.UI Toggle (isOn; a change sends onValueChanged with
// the new state) and ToggleGroup (turning a member on turns the others off; the member that is on
// can't be switched off).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.toggles.Remove(this);
                m_Group = value;
                if (m_Group != null) m_Group.toggles.Add(this);
            }
        }

        /// <summary>Setting a different value sends onValueChanged(value).</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value || (!value && m_Group != null)) return;
                m_IsOn = value;
                if (value && m_Group != null)
                {
                    foreach (Toggle other in m_Group.toggles.ToArray())
                    {
                        if (other != this && other.m_IsOn)
                        {
                            other.m_IsOn = false;
                            other.onValueChanged.Invoke(false);
                        }
                    }
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }
}
