// Stand-in for the Unity engine's UnityEngine.Assertions: the game's files only name the namespace in a using, so it holds an empty Assert; no check is made.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
