using System.Text.RegularExpressions;

namespace Program.Tests;

public class SaveTests
{
    // The knight kills the newt to its right (Esc closes the tutorial that follows), then steps back left.
    const string Played = NewGameTests.NewKnight + "RightArrow\nwait 5\nRightArrow\nwait 5\nRightArrow\nwait 70\nEscape\nwait 10\n"
        + "LeftArrow\nLeftArrow\nLeftArrow\nLeftArrow\nLeftArrow\nLeftArrow\nwait 10\n";
    const string SaveAndQuit = "Escape\nwait 10\nDownArrow\nwait 3\nReturn\nwait 30\n";
    const string Continue = "wait 5\nDownArrow\nwait 3\nReturn\nwait 60\n";
    // NewKnight from the given menu keys on; with saved games the focus goes past Continue to New Game.
    static string NewKnightAfter(string menuKeys) => menuKeys + NewGameTests.NewKnight[NewGameTests.NewKnight.IndexOf("wait 120")..];
    static readonly string NewKnightBesideSaves = NewKnightAfter("wait 5\nDownArrow\nwait 3\nDownArrow\nwait 3\nReturn\n");

    // The player's place and kit, and every creature of the dungeon with its place and hit points.
    static string State(GameRun run)
    {
        dynamic pc = run.Static("Player", "creature");
        var lines = new List<string> { $"player {pc.transform.position} {pc.CurrentRoom().index}" };
        foreach (dynamic item in pc.inventory.items) lines.Add($"kit {item.type.identifiedName} {item.count} {item.equipped}");
        foreach (dynamic c in run.Call("Creature", "AllInRange", pc.transform.position, 1000f))
            lines.Add($"{c.monsterType.name} {c.transform.position} {c.hp}");
        // Sorting makes the text independent of the order that the inventory and AllInRange give,
        // so two runs compare line by line.
        lines.Sort();
        return string.Join("\n", lines);
    }

    [Fact]
    public void J36_EscOpensTheInGameMenuAndResumeGameClosesIt()
    {
        GameRun run = GameRun.Run(NewGameTests.NewKnight + "Escape\nwait 10\nDownArrow\nwait 3\nUpArrow\nwait 3\nReturn\nwait 10\n");
        Assert.Contains("[Save & Quit]  [I found a bug...]  [Options]  [Help]  [Give Up]", run.Output);
        Assert.DoesNotContain("[Resume Game]", run.LastScreen);
        // Resume Game leaves the UI with no mode open.
        Assert.Equal("None", run.Static("UI", "mode").ToString());
    }

    [Fact]
    public void J37_SaveAndQuitSavesTheGameAndTheMainMenuOffersContinue()
    {
        GameRun run = GameRun.Run(Played + SaveAndQuit);
        Assert.Contains("[Continue Berk the Cruel]\n[level 1 knight, 100 feet]\n", run.LastScreen);
        Assert.Single(run.Call("Dungeon", "SavedGames"));
        Assert.Contains("\n   kills 1\n", (string)run.Call("Dungeon", "LastGameSaveData")); // saved after the kill, not only at the start
    }

    [Fact]
    public void J03_ContinueBringsBackThePlayerTheKitAndTheLevelAsTheyWere()
    {
        GameRun played = GameRun.Run(Played);
        // The save is made in one run and loaded in another from its DataDir. played is a third
        // run of the same keys, so equal states need the game to play the same way for the same
        // keys.
        GameRun loaded = GameRun.Run(Continue, GameRun.Run(Played + SaveAndQuit).DataDir);
        Assert.Contains("Loading...", loaded.Output);
        Assert.DoesNotContain("[Continue", loaded.LastScreen);
        Assert.Equal(State(played), State(loaded));
        // The dead newt has 0 hit points. Its place is written in the position's default text
        // form.
        Assert.Contains("newt (3.8, 0.0, 0.2) 0", State(loaded)); // the newt lies dead where it fell
    }

    [Fact]
    public void SavingTheLoadedGameWritesWhatWasLoaded()
    {
        GameRun saved = GameRun.Run(Played + SaveAndQuit);
        GameRun loaded = GameRun.Run(Continue, saved.DataDir);
        // all but the save's time, the map picture (drawn as the camera sees the rooms) and the dead newt's ragdoll waking
        string Stable(string save) => Regex.Replace(save, @"\n *(timeStamp .*|\d+ iVBOR.*|awake)(?=\n)", "");
        Assert.Equal(Stable(saved.Call("Dungeon", "LastGameSaveData")), Stable(loaded.Static("Dungeon", "instance").CurrentGameSaveData()));
    }

    [Fact]
    public void J04_DeleteGameRemovesTheChosenSaveOnly()
    {
        // Each new knight leaves a saved game in dir, so there are two after these runs.
        string dir = GameRun.Run(NewGameTests.NewKnight).DataDir;
        GameRun.Run(NewKnightBesideSaves, dir);
        // Continue Game..., Delete Game..., up to the first game (the latest), delete it
        GameRun run = GameRun.Run("wait 5\nDownArrow\nwait 3\nReturn\nwait 10\nDownArrow\nwait 3\nDownArrow\nwait 3\nReturn\nwait 10\n"
            + "UpArrow\nwait 3\nUpArrow\nwait 3\nReturn\nwait 10\n", dir);
        Assert.Contains("[Delete Berk the Cruel]", run.Output);
        Assert.Contains("Choose Game to Load", run.LastScreen);
        Assert.Single(Regex.Matches(run.LastScreen, "Berk the Cruel"));
        dynamic[] games = run.Call("Dungeon", "SavedGames");
        Assert.Single(games);
        Assert.Equal(1, (int)games[0].id); // the second game (slot 2) went; the first is still there
        Assert.Equal("Berk the Cruel", (string)games[0].name);
    }

    [Fact]
    public void J04_AFourthGameFirstDeletesOneOfTheThree()
    {
        string dir = GameRun.Run(NewGameTests.NewKnight).DataDir;
        GameRun.Run(NewKnightBesideSaves, dir);
        GameRun.Run(NewKnightBesideSaves, dir);
        // New Game, then down to the last (the oldest) game and delete it
        GameRun run = GameRun.Run(NewKnightAfter("wait 5\nDownArrow\nwait 3\nDownArrow\nwait 3\nReturn\nwait 10\nDownArrow\nwait 3\nReturn\n"), dir);
        Assert.Contains("You can only have a maximum of 3 saved games.", run.Output);
        Assert.Contains("Hail, Berk the Cruel!", run.Output);
        // There are still three: one was deleted and the new one added.
        Assert.Equal(3, run.Call("Dungeon", "SavedGames").Length);
    }
}
