using UnityEngine;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    /// <summary>
    /// Shows what each game action does, one text per action; the texts are set once when the
    /// control is built.
    /// </summary>
    public abstract class ControlsDisplayField : BaseField
    {
        [SerializeField] Selectable m_field;
        [SerializeField] Text m_move, m_seasons, m_yap, m_jump;
        protected override Selectable field { get { return m_field; } }
        public void setControlsText(string _move, string _seasons, string _yap, string _jump)
        {
            m_move.text = _move;
            m_seasons.text = _seasons;
            m_yap.text = _yap;
            m_jump.text = _jump;
        }
        public override void sync()
        {
        }
    }
}
