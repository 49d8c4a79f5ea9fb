// Menu jobs, driven from the start as a player would.
using Xunit;

public class MenuTests
{
    [Fact]
    public void StartShowsTheMainMenu()
    {
        Host host = TestGame.Boot();
        string screen = host.Run("wait 1", "screen");
        foreach (string button in new[] { "Play", "Options", "Help", "Credits", "Quit" })
            Assert.Contains(": " + button, screen);
    }
}
