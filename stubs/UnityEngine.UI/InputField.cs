// Stand-in for the engine (Unity): UnityEngine.UI InputField — the text typed (optionally limited
// to characterLimit characters); a change of text sends onValueChange (also reachable as
// onValueChanged); ending an edit (DeactivateInputField after ActivateInputField) sends onEndEdit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = string.Empty;
        private int m_CharacterLimit;
        private SubmitEvent m_EndEdit = new SubmitEvent();
        private OnChangeEvent m_OnValueChange = new OnChangeEvent();
        [NonSerialized] private bool m_Focused;

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
                if (m_Text == v) return;
                m_Text = v;
                m_OnValueChange.Invoke(m_Text);
            }
        }

        /// <summary>0 means no limit; a new limit shortens the current text.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                text = m_Text;
            }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_EndEdit; }
            set { m_EndEdit = value; }
        }

        public OnChangeEvent onValueChange
        {
            get { return m_OnValueChange; }
            set { m_OnValueChange = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChange; }
            set { m_OnValueChange = value; }
        }

        public bool isFocused { get { return m_Focused; } }

        /// <summary>Starts editing (when active and interactable).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
        }

        /// <summary>Ends editing: sends onEndEdit(text) if an edit was in progress.</summary>
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_EndEdit.Invoke(m_Text);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
