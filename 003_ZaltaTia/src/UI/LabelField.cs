using System;
using UnityEngine;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    /// <summary>
    /// A read-only value shown next to its label; sync re-reads the text from getValue.
    /// </summary>
    public abstract class LabelField : BaseField
    {
        [SerializeField] Selectable m_field;
        [SerializeField] Text m_value;
        public Func<string> getValue;
        protected override Selectable field { get { return m_field; } }
        public override void sync()
        {
            m_value.text = getValue();
        }
    }
}
