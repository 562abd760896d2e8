namespace Program.Tests;

// Issue 15: the dungeon's places (features, the demo depth limit, the win).
public class PlacesTests
{
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);
    static string Hold(string key, int frames) => string.Concat(Enumerable.Repeat(key + "\n", frames));

    // Wizard mode's wish (Insert): an empty first try asks again ("You want nothing?"), then the item's name and Wish!
    static string Wish(string item) => Keys("Insert") + "wait 20\n" + Keys("Return", "type " + item, "Return", "Return") + "wait 20\n";

    // Up the ladder from the first room into the start room (closing the dark rooms' tutorial on the way): the way out
    static string ClimbOut => Hold("UpArrow", 100) + "wait 5\nReturn\nwait 10\n";

    // Wizard mode's teleport (J): the cursor goes down (and across) with the held arrows, a tap on the bar's Confirm
    // button; the tutorials that follow closed with Return
    const string Confirm = "Mouse0 868 15\n"; // the Confirm button of the mobile button bar
    static string Teleport(string moves) => "J\nwait 5\n" + moves + "wait 5\n" + Confirm + "wait 40\n" + Keys("Return", "Return", "Return");

    // From the first room (at x 2) down to depth 8 by three teleports (the farthest each goes is 30 feet down, and no
    // teleport goes past the free dungeon), onto the top of the ladder down nearest the start (found in a first run of
    // the same dungeon), and down the ladder towards depth 9.
    static int LadderDown(string start, string paidFor)
    {
        dynamic layer = GameRun.Run(start, paidFor: paidFor).Call("Dungeon", "GetMapLayer", 8);
        int hole = int.MaxValue;
        foreach (dynamic r in layer.rooms)
            foreach (dynamic h in r.down)
                if (h != null && Math.Abs((int)h.holePos - 2) < Math.Abs(hole - 2)) hole = (int)h.holePos;
        return hole;
    }

    internal static string DownToTheFourthTier(bool paid = false)
    {
        // With the full dungeon the main menu has two buttons more (Guild Hall, News) before Options, and Options one more
        // after Game: the same start, up to Options > Game
        string toGame = "wait 5\n" + Keys("DownArrow", "DownArrow", "DownArrow", "Return", "UpArrow", "UpArrow", "Return");
        string start = paid ? "wait 5\n" + Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "Return")
            + GameOverTests.WizardKnight[toGame.Length..] : GameOverTests.WizardKnight;
        // (the dungeon of that same start: with a purchase, its failed validation draws random numbers before it is made)
        int hole = LadderDown(start, paid ? "fulldungeon" : null);
        int middle = hole + 2; // Room.holePosOffset
        int steps = (int)Math.Round((Math.Abs(middle - 2) - 1.3) / 1.25); // at the cursor's speed
        string across = steps > 0 ? $"hold {(middle > 2 ? "RightArrow" : "LeftArrow")} {steps}\n" : "";
        return start + Teleport("hold DownArrow 60\n") + Teleport("hold DownArrow 60\n") +
            Teleport("hold DownArrow 15\n" + across) + "LeftArrow\nhold DownArrow 80\nwait 30\n"; // a step to take hold of the ladder

    }

    [Fact]
    public void J27_GoingPastTheFreeDungeonPutsThePlayerBackUpAndAsksToUpgrade()
    {
        // Down the ladder from depth 8 (the third tier, free) towards depth 9; the tutorial closed, then Back
        GameRun run = GameRun.Run(DownToTheFourthTier() + Keys("Return") + "wait 20\n" + Keys("DownArrow", "Return") + "wait 20\n");
        Assert.Contains("End of Free Dungeon  \"Hi, I'm Miteren.\nI hope you've enjoyed getting this far!", run.Output);
        Assert.DoesNotContain("End of Free Dungeon", run.LastScreen);
        Assert.Equal("None", run.Static("UI", "mode").ToString());
        // back up at the top of the ladder, on depth 8
        dynamic position = run.Static("Player", "creature").transform.position;
        Assert.Equal(-80.08f, (float)position.y, 0.01f);
        Assert.Equal(8, (int)run.Static("Dungeon", "instance").RoomAt(position).depth);
    }

    [Fact]
    public void J27_WithTheFullDungeonBoughtTheWayDownStaysOpenAndItsSaveNeedsItToo()
    {
        GameRun run = GameRun.Run(DownToTheFourthTier(true) + Keys("Return") + "wait 20\n" + SaveAndQuit, paidFor: "fulldungeon");
        Assert.DoesNotContain("End of Free Dungeon", run.Output);
        dynamic games = run.Call("Dungeon", "SavedGames");
        Assert.Equal(9, (int)games[0].depth);
        // The same save where the purchase is gone (its "WHO..." flag taken out of the player's settings): Continue opens
        // "End of Free Dungeon" instead of the game
        string prefs = Path.Combine(run.DataDir, "PlayerPrefs.txt");
        File.WriteAllLines(prefs, File.ReadAllLines(prefs).Where(line => !line.Split('\t')[1].StartsWith("WHO")));
        GameRun loaded = GameRun.Run("wait 5\nDownArrow\nwait 3\nReturn\nwait 60\n", run.DataDir);
        Assert.Contains("End of Free Dungeon", loaded.LastScreen);
        Assert.Equal("PayToProceed", loaded.Static("UI", "menu").ToString());
        Assert.Equal(9, (int)loaded.Call("Dungeon", "SavedGames")[0].depth); // kept, for when it is bought again
    }

    const string SaveAndQuit = "Escape\nwait 10\nDownArrow\nwait 3\nReturn\nwait 30\n";

    [Fact]
    public void J40_ClimbingOutWithTheAmuletOfZawWins()
    {
        // The knight climbs to the start room, wishes for the amulet, climbs out; the win text is clicked away; Score
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + ClimbOut + Wish("Amulet of Zaw") + Hold("UpArrow", 60) +
            "wait 250\nMouse0\nwait 100\n" + Keys("type 3") + "wait 20\n");
        Assert.Contains("Waz the Cheater has escaped the dungeon with the Amulet of Zaw!", run.Output);
        Assert.Contains("Do you want your possessions identified?", run.Output);
        Assert.Contains("You scored", run.LastScreen);
        Assert.Contains("+ 10000 for escaping", (string)run.Static("Player", "scoreText"));
        Assert.True((bool)run.Call("Player", "Won"));
        Assert.Empty(run.Call("Dungeon", "SavedGames"));
        dynamic scores = run.Call("Player", "HighScores");
        Assert.Equal("won!", (string)scores[0].end);
        Assert.True((int)scores[0].score >= 10000);
        // The amulet's own place: a room at the bottom of the main branch
        dynamic bottom = run.Call("Dungeon", "GetMapLayer", (int)run.Static("Dungeon", "instance").mainBranch.height - 1);
        Assert.Contains(((IEnumerable<dynamic>)bottom.rooms).Where(r => r.extras.Length > 0), r => (string)r.extras[0].initialItems.items[0].items == "Amulet of Zaw");
    }
}
