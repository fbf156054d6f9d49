/*
 * A field that exposes a Unity Slider as an int; reads cast the slider's float, and the bounds are
 * exposed as ints and as an IntRange.
 */
using Swing;
using UnityEngine;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    public abstract class IntSliderField : BaseField<int, float>
    {
        [SerializeField] Slider m_field;
        protected override Selectable field { get { return m_field; } }
        public override int value
        {
            // The cast truncates toward zero, so 2.7 reads as 2 and -2.7 reads as -2.
            get { return (int)m_field.value; }
            set { m_field.value = value; }
        }
        protected override UnityEngine.Events.UnityEvent<float> rawOnValueChanged { get { return m_field.onValueChanged; } }
        public int minValue { get { return (int)m_field.minValue; } set { m_field.minValue = value; } }
        public int maxValue { get { return (int)m_field.maxValue; } set { m_field.maxValue = value; } }
        public IntRange range
        {
            get
            {
                return new IntRange((int)m_field.minValue, (int)m_field.maxValue);
            }
            set
            {
                m_field.minValue = value.min;
                m_field.maxValue = value.max;
            }
        }
        /// <summary>
        /// The "0" format prints the int with no decimals and no grouping, so 1234 prints as 1234.
        /// </summary>
        public string rawValueFormat = "0";
        public IntSliderField()
        {
            getRawValue = () => value.ToString(rawValueFormat);
        }
    }

}
