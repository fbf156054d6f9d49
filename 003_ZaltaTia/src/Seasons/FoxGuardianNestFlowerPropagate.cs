namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The flowers spreading from the fox guardian's nest.
    /// </summary>
    public abstract class FoxGuardianNestFlowerPropagate : BaseMonoBehaviour
    {
        public void show()
        {
            gameObject.SetActive(true);
        }

        public void hide()
        {
            gameObject.SetActive(false);
        }
    }
}
