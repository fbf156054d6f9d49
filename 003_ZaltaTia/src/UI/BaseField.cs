using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    /// <summary>
    /// A control of a Form that can be selected and re-read from its setting.
    /// </summary>
    public abstract class BaseField : BaseMonoBehaviour
    {
        public Text label;
        /// <summary>
        /// Shows the raw control value next to the label, for fields that have one.
        /// </summary>
        public bool showRawValue;
        protected abstract Selectable field { get; }
        public bool interactable { get { return this.field.interactable; } }
        public new RectTransform transform { get { return (RectTransform)base.transform; } }
        public abstract void sync();
    }

    /// <summary>
    /// A field bound to a setting of type T through getValue and setValue, shown by a control whose
    /// own value is of type TRaw. setValue is called when the user changes the control, never when
    /// sync writes the setting into it.
    /// </summary>
    public abstract class BaseField<T, TRaw> : BaseField
    {
        [SerializeField] Text m_rawValue;
        public Func<T> getValue;
        public Action<T> setValue;
        protected Func<string> getRawValue;
        bool syncing;

        public abstract T value { get; set; }
        protected abstract UnityEvent<TRaw> rawOnValueChanged { get; }

        protected override void Awake()
        {
            base.Awake();
            rawOnValueChanged.AddListener(onRawValueChanged);
        }
        void onRawValueChanged(TRaw _rawValue)
        {
            onRawValueChanged();
        }
        protected virtual void onRawValueChanged()
        {
            updateRawValue();
            if (!syncing && setValue != null)
            {
                setValue(value);
            }
        }
        public override void sync()
        {
            syncing = true;
            value = getValue();
            syncing = false;
            updateRawValue();
        }
        void updateRawValue()
        {
            if (!m_rawValue)
            {
                return;
            }
            m_rawValue.enabled = showRawValue;
            if (showRawValue && getRawValue != null)
            {
                m_rawValue.text = getRawValue();
            }
        }
    }
}
