/*
 * A boolean field backed by a Unity Toggle: value reads and writes isOn, and the toggle's own
 * onValueChanged event drives the base field's change handling.
 */
using Swing;
using UnityEngine;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    public abstract class ToggleField : BaseField<bool, bool>
    {
        [SerializeField] Toggle m_field;
        protected override Selectable field { get { return m_field; } }
        public override bool value
        {
            get { return m_field.isOn; }
            set { m_field.isOn = value; }
        }
        protected override UnityEngine.Events.UnityEvent<bool> rawOnValueChanged { get { return m_field.onValueChanged; } }
    }
}
