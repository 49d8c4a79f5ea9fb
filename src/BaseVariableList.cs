public static class BaseVariableList
{
    /// <summary>
    /// What the main menu opens when a level load brings the game back to it (0: the menu itself).
    /// </summary>
    public enum LoadingLevel
    {
        MainMenu = 0
    }
}
