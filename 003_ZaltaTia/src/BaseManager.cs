namespace ZaltaTia
{
    /// <summary>
    /// Base of the managers that GameMain sets up: GameMain calls init once at boot, in its fixed
    /// order, and reset when the game goes back to a clean state. Derived managers do their own work
    /// in initInternal and resetInternal.
    /// </summary>
    public abstract class BaseManager : BaseMonoBehaviour
    {
        public void init()
        {
            initInternal();
        }

        public void reset()
        {
            resetInternal();
        }

        protected abstract void initInternal();

        protected virtual void resetInternal()
        {
        }
    }
}
