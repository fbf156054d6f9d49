using UnityEngine.UI;



namespace ZaltaTia.UI
{
    /// <summary>
    /// A plain text line of a Form; it is not a field, so it is never selected or synced.
    /// </summary>
    public abstract class LabelControl : BaseMonoBehaviour
    {
        public Text label;
    }
}
