namespace Program.Tests;

public class OptionsTests
{
    // Main menu: the first arrow shows the focus on Play, two more reach Options, which opens with Graphics focused.
    const string Options = "wait 5\nDownArrow\nwait 2\nDownArrow\nwait 2\nDownArrow\nwait 2\nReturn\nwait 5\n";

    // Each key (or "type TEXT") followed by two frames.
    static string Keys(params string[] keys) => string.Concat(keys.Select(k => k + "\nwait 2\n"));

    // Changes settings in one run, then starts the game again on the same data and returns that second run.
    static GameRun Restart(string change, string after)
    {
        GameRun first = GameRun.Run(change);
        // The second run shares the first run's data folder, so only what was saved there carries
        // over.
        return GameRun.Run(after, first.DataDir);
    }

    [Fact]
    public void J05_GraphicsOptionsAreKeptForTheNextStart()
    {
        string graphics = Options + Keys("UpArrow", "DownArrow", "Return");
        // Two rights raise the brightness to 1.1 (+2). Seven downs reach Show FPS, Return ticks
        // it, and Escape leaves.
        GameRun run = Restart(graphics + Keys("UpArrow", "UpArrow", "RightArrow", "RightArrow",
            "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return", "Escape"), graphics);
        Assert.Contains("Brightness:  <1.1>  +2", run.LastScreen);
        Assert.Contains("[x] Show FPS", run.LastScreen);
        Assert.Equal(1.1f, (float)run.Static("UI", "brightness"), 3);
    }

    [Fact]
    public void J06_SoundOptionsAreKeptForTheNextStart()
    {
        string sound = Options + Keys("DownArrow", "Return");
        // Two lefts lower the volume to 0.7.
        GameRun run = Restart(sound + Keys("UpArrow", "UpArrow", "UpArrow", "LeftArrow", "LeftArrow", "Escape"), sound);
        Assert.Contains("Volume  <0.7>", run.LastScreen);
        Assert.Equal(0.7f, (float)run.Static("UI", "volume"), 3);
    }

    [Fact]
    public void J07_GameOptionsAreKeptAndNameTheNextCharacterAndItsDog()
    {
        // This names the character Sir Bob and the dog Rex. One press on the post threshold moves
        // it from 10000 to 25000.
        GameRun run = Restart(Options + Keys("UpArrow", "UpArrow", "Return", "DownArrow", "UpArrow", "Return", "type Sir Bob",
            "Return", "DownArrow", "DownArrow", "Return", "type Rex", "Return", "DownArrow", "Return", "Escape"), NewGameTests.NewKnight);
        Assert.Contains("Hail, Sir Bob!", run.Output);
        Assert.Equal(25000, (int)run.Static("UI", "postScoreThreshold"));
        dynamic player = run.Static("Player", "creature");
        bool rex = false;
        foreach (dynamic c in run.Call("Creature", "AllInRange", player.transform.position, 20f))
            rex |= (bool)c.tame.On() && (string)c.characterName == "Rex";
        Assert.True(rex, "the knight's dog is called Rex");
    }

    [Fact]
    public void J08_AReboundKeyWalksAfterARestart()
    {
        // Controls: the first key of "Left" (A) becomes K.
        GameRun bound = GameRun.Run(Options + Keys("UpArrow", "Return", "DownArrow", "UpArrow", "Return", "K", "Escape"));
        Assert.Contains("Left  >[ ] K", bound.Output);
        // Six presses with no wait between them, the same as NewGameTests.Left.
        string six(string key) => string.Concat(Enumerable.Repeat(key + "\n", 6));
        dynamic a = GameRun.Run(NewGameTests.NewKnight + six("A"), bound.DataDir).Static("Player", "creature").transform.position;
        dynamic k = GameRun.Run(NewGameTests.NewKnight + six("K"), bound.DataDir).Static("Player", "creature").transform.position;
        // K must leave the knight at least half a unit further left than A does, so the rebound
        // key is the one that walks.
        Assert.True((float)k.x < (float)a.x - 0.5f, $"K moved left from {a} to {k}");
    }

    [Fact]
    public void J11_BackKeyOnTheMainMenuThenQuitEndsTheProgram()
    {
        // Were the program still running, the last Escape would go back to the main menu.
        string screen = GameRun.Run("wait 5\nEscape\nwait 5\n" + Keys("DownArrow", "Return", "Escape")).LastScreen;
        Assert.Contains("Quit?", screen);
        Assert.Contains(">[Quit]<", screen);
    }

    // Guild Hall, then Your High Scores. On the mobile path the game takes, the Guild Hall is offered only once the full
    // version is bought: the billing stand-in reports that purchase for the test.
    const string YourHighScores = "wait 5\nDownArrow\nwait 2\nDownArrow\nwait 2\nDownArrow\nwait 2\nReturn\nwait 10\nDownArrow\nwait 2\nReturn\nwait 5\n";

    [Fact]
    public void J12_YourHighScoresListsTheGameThatEnded()
    {
        GameRun first = GameRun.Run(YourHighScores, paidFor: "fulldungeon");
        Assert.Contains("No games played.", first.LastScreen);
        // Esc, Give Up (after the Guild Hall and News, there when bought), Quit: the game ends, then the program starts again.
        GameRun.Run(NewGameTests.NewKnight + Keys("Escape", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow",
            "DownArrow", "DownArrow", "Return", "RightArrow", "RightArrow", "Return") + "wait 100\n", first.DataDir, "fulldungeon");
        // The third run on the same folder reads the table the second run left.
        string screen = GameRun.Run(YourHighScores, first.DataDir, "fulldungeon").LastScreen;
        // The name is drawn at random, and the start with the purchase draws more (its validation fails): the class tells it.
        Assert.Contains(", level 1 knight", screen);
        Assert.DoesNotContain("No games played.", screen);
    }
}
