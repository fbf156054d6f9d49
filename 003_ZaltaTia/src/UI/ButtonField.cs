using UnityEngine;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    /// <summary>
    /// A button; it has no setting, so sync leaves it as it is.
    /// </summary>
    public abstract class ButtonField : BaseField
    {
        [SerializeField] Button m_field;
        protected override Selectable field { get { return m_field; } }
        public Button.ButtonClickedEvent onClick { get { return m_field.onClick; } }
        public override void sync()
        {
        }
    }
}
