namespace Program.Tests;

public class TitleTests
{
    [Fact]
    public void J01_StartShowsTheMainMenu()
    {
        string screen = GameRun.LastScreen(GameRun.Run("wait 5\n"));
        Assert.Contains("[Play]", screen);
        Assert.Contains("[Multiplayer]", screen);
        Assert.Contains("[Options]", screen);
        Assert.Contains("[Help]", screen);
    }
}
