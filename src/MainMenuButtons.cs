/// <summary>
/// Main menu entries; the values are MainMenuActivity's button indices.
/// </summary>
public enum MainMenuButtons
{
    play,
    options,
    help,
    credits,
    quit
}
