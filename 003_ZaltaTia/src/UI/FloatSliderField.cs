/*
 * A field whose float value is the Unity Slider's own value; the slider's bounds are exposed as
 * minValue, maxValue and a FloatRange pair.
 */
using Swing;
using UnityEngine;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    public abstract class FloatSliderField : BaseField<float, float>
    {
        [SerializeField] Slider m_field;
        protected override Selectable field { get { return m_field; } }
        public override float value
        {
            get { return m_field.value; }
            set { m_field.value = value; }
        }
        protected override UnityEngine.Events.UnityEvent<float> rawOnValueChanged { get { return m_field.onValueChanged; } }
        public float minValue { get { return m_field.minValue; } set { m_field.minValue = value; } }
        public float maxValue { get { return m_field.maxValue; } set { m_field.maxValue = value; } }
        public FloatRange range
        {
            get
            {
                return new FloatRange(m_field.minValue, m_field.maxValue);
            }
            set
            {
                m_field.minValue = value.min;
                m_field.maxValue = value.max;
            }
        }
        /// <summary>
        /// Numeric format used by getRawValue; "n3" gives three decimals with the culture's group
        /// separators.
        /// </summary>
        public string rawValueFormat = "n3";
        public FloatSliderField()
        {
            // The lambda reads value and rawValueFormat each time it is called, so later changes
            // to either appear in the raw text.
            getRawValue = () => value.ToString(rawValueFormat);
        }
    }

}
