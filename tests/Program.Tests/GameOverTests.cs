namespace Program.Tests;

/// <summary>
/// Every script here is text for GameRun: Keys("V", "Return") gives "V\nwait 2\nReturn\nwait 2\n".
/// The waits count frames, so a dialog has time to open before the next key.
/// </summary>
public class GameOverTests
{
    // Each key (or "type TEXT") followed by two frames. In the game's dialogs "type N" picks the N-th answer from the
    // last, whatever has the focus; Escape picks the first.
    internal static string Keys(params string[] keys) => string.Concat(keys.Select(k => k + "\nwait 2\n"));

    // The Esc menu, down to Give Up (the sixth button; the menu opens with the focus where the last menu left it), then
    // Quit in "Are you sure you want to quit?", No in Game Over (Escape) and Menu in "What now?"
    static string GiveUp(int downs) => "Escape\nwait 10\n" + string.Concat(Enumerable.Repeat("DownArrow\nwait 3\n", downs)) +
        "Return\nwait 10\n" + Keys("type 1") + "wait 20\n" + Keys("Escape") + "wait 20\n" + Keys("type 2") + "wait 20\n";

    // Options > Game > Default name "Waz the Cheater;knight" (the game's wizard mode, straight into a knight's game),
    // Play, the intro's OK, and OK to the tutorial on the items in sight (Return with none shown does nothing).
    internal static readonly string WizardKnight = "wait 5\n" + Keys("DownArrow", "DownArrow", "DownArrow", "Return", "UpArrow", "UpArrow", "Return",
        "DownArrow", "UpArrow", "Return", "type Waz the Cheater;knight", "Return", "Escape", "Escape") + "wait 10\n" +
        Keys("DownArrow", "UpArrow", "Return") + "wait 60\n" + Keys("Return") + "wait 30\n" + Keys("Return");

    // Then Create Monster (PageDown): 20 valkyries, to the left of the knight.
    static readonly string Wizard = WizardKnight + Keys("LeftArrow", "Return", "PageDown") + "wait 20\n" + Keys("Return", "type 20 valkyrie", "Return", "type 1") + "wait 20\n";

    [Fact]
    public void J38_GiveUpRecordsTheScoreDeletesTheSaveAndMenuReturnsToTheMainMenu()
    {
        // GiveUp(5) assumes the focus is where a new knight's game leaves it. The run has a fresh
        // data folder, so the one score checked below can only be this game's.
        GameRun run = GameRun.Run(NewGameTests.NewKnight + GiveUp(5));
        Assert.Contains("Are you sure you want to quit? Your efforts will be lost!", run.Output);
        Assert.Contains("Do you want your possessions identified?", run.Output);
        Assert.Contains("What now?", run.Output);
        Assert.Contains("[Play]", run.LastScreen);
        // The save is deleted on giving up, not only left unused, so the list is empty.
        Assert.Empty(run.Call("Dungeon", "SavedGames"));
        dynamic scores = run.Call("Player", "HighScores");
        Assert.Equal(1, (int)scores.Length);
        Assert.Equal("Berk the Cruel", (string)scores[0].character);
        Assert.Equal("gave up.", (string)scores[0].end);
    }

    [Fact]
    public void J38_GivingUpDeletesOnlyItsOwnSave()
    {
        // A knight saved (Save & Quit), then a new game (the second button after Continue) given up
        GameRun saved = GameRun.Run(NewGameTests.NewKnight + "Escape\nwait 10\nDownArrow\nwait 3\nReturn\nwait 30\n");
        // This run gets the first run's data folder, so it starts with that save. The one
        // DownArrow in the main menu leaves the focus a row lower, so four downs reach Give Up
        // instead of five.
        GameRun run = GameRun.Run("wait 2\nDownArrow\nwait 3\n" + NewGameTests.NewKnight + GiveUp(4), saved.DataDir);
        Assert.Contains("What now?", run.Output);
        dynamic games = run.Call("Dungeon", "SavedGames");
        Assert.Equal(1, (int)games.Length);
        // The save left is the first knight's. The game given up had a save of its own, and only
        // that one went.
        Assert.Equal(1, (int)games[0].id);
    }

    [Fact]
    public void J39_DeathShowsTheTombstoneAndTheGameOverDialogs()
    {
        // Fight (V) until the valkyries kill the knight, Return to the tutorials, "type 1" to the wizard's "Die?"; then
        // No in Game Over, and a tap on the tombstone.
        string fight = string.Concat(Enumerable.Repeat(Keys("V", "V", "V", "V", "V", "V", "V", "V", "V", "V", "Return", "type 1"), 6));
        // The fight is six rounds of ten V, then Return and "type 1". That is enough turns for
        // twenty valkyries to kill even a wizard-mode knight.
        GameRun run = GameRun.Run(Wizard + fight + "wait 10\n" + Keys("type 1") + "wait 90\n" + Keys("Escape") + "wait 100\n" + Keys("Mouse0") + "wait 30\n");
        Assert.Contains("You die.", run.Output);
        Assert.Contains("Do you want your possessions identified?", run.Output);
        Assert.Contains("What now?", run.LastScreen);
        dynamic tombstone = run.Static("UI", "instance").tombstoneMobile;
        Assert.True((bool)tombstone.activeSelf);
        // The tombstone and the high score are both checked, so the death cause has to reach both.
        Assert.StartsWith("killed by a valkyrie", (string)tombstone.transform.Find("Description").gameObject.GetComponent("TextMeshFolder").text);
        dynamic scores = run.Call("Player", "HighScores");
        Assert.StartsWith("killed by a valkyrie", (string)scores[0].end);
        Assert.Empty(run.Call("Dungeon", "SavedGames"));
    }
}
