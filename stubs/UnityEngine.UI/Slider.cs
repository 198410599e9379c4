// Stand-in for the engine (Unity): UnityEngine.UI Slider — value kept within 0..1; a change of
// value sends onValueChanged(newValue).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps a value clamped to a fixed 0..1, unlike Unity, which clamps to minValue..maxValue.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float m_Value;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Mathf.Clamp(value, 0f, 1f);
                if (m_Value == newValue) return;
                m_Value = newValue;
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }
}
