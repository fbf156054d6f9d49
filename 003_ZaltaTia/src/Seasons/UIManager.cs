/*
 * Holds the shared UI pieces; on init it registers itself as Manager.ui and applies the serialized
 * cursor-visibility setting.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class UIManager : BaseManager
    {
        public UIFadeAnimated   fade;
        public UIBlackBand      blackBand;

        public UISubtitle       subtitle;
        public UISaveNotification saveNotification;
        public UILoadingScreen  loadingScreen;

        public GameObject       vignette;

        public Canvas           hintCanvas;

        [SerializeField]
        BoolAvailability    mouseCursorVisibility = BoolAvailability.Editor;
        bool                m_mouseCursorVisible;

        public bool     mouseCursorVisible
        {
            get { return m_mouseCursorVisible; }
            // Assigning reapplies Cursor.visible immediately.
            set { m_mouseCursorVisible = value; updateMouseCursorVisibility(); }
        }

        public void     updateMouseCursorVisibility()
        {
            // The cursor is also shown while in the debug menu, though isInDebugMenu is always
            // false here.
            Cursor.visible = mouseCursorVisible || isInDebugMenu;
        }

        public bool             isInDebugMenu { get { return false; } }

        #region BaseManager Inheritance

        protected override void             initInternal()
        {
            Manager.ui = this;

            mouseCursorVisible = mouseCursorVisibility.isTrue();

            // Activated on init so its child UI becomes live.
            gameObject.SetActive(true);
        }

        #endregion

        UIRegionName    m_regionName;

        public UIRegionName regionName
        {
            get
            {
                // Looked up on first read and cached; if nothing is found it stays null and the
                // search repeats on each read.
                if (!m_regionName) m_regionName = GetComponentInChildren<UIRegionName>();
                return m_regionName;
            }
        }
    }
}
