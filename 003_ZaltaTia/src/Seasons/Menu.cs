namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The two title menus, each set by its TitleMenu when enabled: the main menu and the in-game
    /// pause menu.
    /// </summary>
    public static class Menu
    {
        public static TitleMenu title;
        public static TitleMenu ingame;
    }
}
