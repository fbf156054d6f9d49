/*
 * A slider-backed field that picks one entry from a list of int values and shows the label at the
 * same index, with prev and next buttons that cycle through the list. The slider holds an index
 * into m_availableValues, not the value itself, and value maps between the two. setAvailableValues
 * widens the slider range to -1..Length so that onRawValueChanged can turn a step past either end
 * into a wrap-around.
 */
using Swing;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    public abstract class EnumField : BaseField<int, float>
    {
        [SerializeField] Slider m_field;
        [SerializeField] Text m_fieldLabel;
        [SerializeField] Button prev, next;
        [SerializeField] int[] m_availableValues;
        [SerializeField] string[] m_availableLabels;
        protected override Selectable field { get { return m_field; } }
        /// <summary>
        /// Reading casts the slider's float to an index and returns the value stored there; writing
        /// finds the value's index, moves the slider to it and refreshes the label.
        /// </summary>
        public override int value
        {
            get
            {
                var i = (int)m_field.value;
                return m_availableValues[i];
            }
            set
            {
                var i = m_availableValues.indexOf(value);
                m_field.value = i;
                updateFieldLabel(i);
            }
        }
        protected override UnityEvent<float> rawOnValueChanged { get { return m_field.onValueChanged; } }
        protected override void onRawValueChanged()
        {
            // Wraps the one extra step at each end: with 3 values, a slider at -1 becomes 2 and a
            // slider at 3 becomes 0.
            if (m_field.value < 0f)
            {
                m_field.value = m_availableValues.Length - 1;
            }
            else
            if (m_field.value >= m_availableValues.Length)
            {
                m_field.value = 0f;
            }
            updateFieldLabel((int)m_field.value);
            base.onRawValueChanged();
        }
        void updateFieldLabel(int _selectedIndex)
        {
            m_fieldLabel.text = m_availableLabels[_selectedIndex];
        }
        public void setAvailableValues(int[] _values, string[] _labels)
        {
            // Values and labels are paired by index, so their lengths must match.
            DebugExt.AssertException(_values.Length == _labels.Length, "_values.Length == _labels.Length");
            m_availableValues = _values;
            m_availableLabels = _labels;
            // Range -1..Length leaves one step past each end, which onRawValueChanged turns into a
            // wrap.
            m_field.maxValue = m_availableValues.Length;
            m_field.minValue = -1;
        }
        public void setAvailableValues(Type _enumType)
        {

            LabelAttribute.getEnumValuesAndLabels(_enumType, out m_availableValues, out m_availableLabels);
            m_field.maxValue = m_availableValues.Length;
            m_field.minValue = -1;
        }
        protected override void Awake()
        {
            base.Awake();
            // Shows the first entry at start; the buttons are wired only when there are at least
            // two entries, and are disabled otherwise.
            if (m_availableValues.Length > 0)
            {
                value = m_availableValues[0];
            }
            if (m_availableValues.Length > 1)
            {
                prev.onClick.AddListener(() =>
                {
                    cycle(-1);
                });
                next.onClick.AddListener(() =>
                {
                    cycle(+1);
                });
            }
            else
            {
                prev.interactable = false;
                next.interactable = false;
            }
        }
        /// <summary>
        /// Moves the index by _offset and wraps it: with 4 values, index 0 minus 1 becomes 3, and
        /// index 3 plus 1 becomes 0.
        /// </summary>
        void cycle(int _offset)
        {
            if (m_availableValues.Length < 2) { return; }
            var i = m_availableValues.indexOf(value);
            i += _offset;
            if (i < 0)
            {
                i = m_availableValues.Length - 1;
            }
            else
            if (i >= m_availableValues.Length)
            {
                i = 0;
            }
            value = m_availableValues[i];
        }
        void onClick()
        {
            cycle(1);
        }
    }

}
