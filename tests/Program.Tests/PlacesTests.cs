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
