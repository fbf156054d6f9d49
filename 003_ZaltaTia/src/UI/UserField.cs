/*
 * Displays a user obtained from getValue, copying its name and picture into the text and image on
 * each sync; nothing is written back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ZaltaTia.Seasons;



namespace ZaltaTia.UI
{
    /// <summary>
    /// Shows the name and picture of a platform user.
    /// </summary>
    public abstract class UserField : BaseField
    {
        [SerializeField] Selectable m_field;
        [SerializeField] Text m_name;
        [SerializeField] RawImage m_picture;
        public Func<PlatformManager.User> getValue;
        protected override Selectable field { get { return m_field; } }
        public override void sync()
        {
            // getValue must be set before sync is called.
            var user = getValue();
            m_name.text = user.name;
            m_picture.texture = user.picture;
        }
    }
}
