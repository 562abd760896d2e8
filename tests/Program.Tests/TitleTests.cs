/*
 * Checks that a run given only a short wait and no keys ends on the main menu.
 */
namespace Program.Tests;

public class TitleTests
{
    [Fact]
    public void J01_StartShowsTheMainMenu()
    {
        string screen = GameRun.Run("wait 5\n").LastScreen;
        Assert.Contains("[Play]", screen);
        Assert.Contains("[Multiplayer]", screen);
        // Options and Help share one line of the last screen, two spaces apart.
        Assert.Contains("[Options]  [Help]", screen);
    }
}
