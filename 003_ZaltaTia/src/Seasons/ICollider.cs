namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Owner of a solid fixture: the objects stuck on it and the material of each edge.
    /// </summary>
    public interface ICollider
    {
        ColliderUserList users { get; }
        GameMaterial getGameMaterial(int _edgeIndex);
    }
}
