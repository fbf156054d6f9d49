namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Container de slots de dialogues associés à un GPE
    /// </summary>
    public abstract class DialogBank : BaseScriptableObject
    {
        /// <summary>
        /// Serializable so Unity stores the struct's dialog array inside the bank asset.
        /// </summary>
        [System.Serializable]
        public struct    Windstone
        {
            public Dialog[] releases;
        }
        public Windstone   windstone;
    }
}
