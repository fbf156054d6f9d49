namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Something a compost grows once a crawler seeded it.
    /// </summary>
    public interface ICompostSeedable
    {
        bool isSeeded { get; }
        void seed(Compost _compost);
    }
}
