namespace Program.Tests;

// The dungeon's people (issue 14): shops, the beggar, Waz and the monsters whose AI calls on the player.
public class PeopleTests
{
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // Wizard mode's Create Monster (PageDown) facing left: the name typed in the field, then the focus from the field
    // past Cancel to Create!. The monster stands 4 units to the left.
    static string Create(string name) =>
        Keys("LeftArrow", "PageDown") + "wait 20\n" + Keys("Return", "type " + name, "Return", "LeftArrow", "LeftArrow", "Return") + "wait 20\n";

    // Waz, made next to a knight, then a step towards him: he speaks, and the answer is typed (counted from the last).
    static GameRun MeetWaz(string answer) =>
        GameRun.Run(GameOverTests.WizardKnight + Create("Waz") + Keys("LeftArrow") + "wait 30\n" + Keys("type " + answer) + "wait 30\n");

    [Fact]
    public void J23_WazStopsTheTrespasserAndTurnsHostileOnNo()
    {
        GameRun run = MeetWaz("3");
        Assert.Contains("Only members of the Hackers Guild are allowed down here!\nWill you join the Guild?", run.Output);
        Assert.Contains("[I'm a member...]", run.Output);
        Assert.Contains("\"Then die, trespasser!\"", run.LastScreen);
        dynamic waz = run.Static("Player", "waz");
        Assert.Equal("Waz", (string)waz.monsterType.name);
        Assert.True((bool)waz.peace.Off());
    }

    [Theory]
    [InlineData("2", "Guild Email:", "EnterGuildInfoFromWazCreature")]
    [InlineData("1", "Membership is only $5", "JoinGuildFromWazCreature")]
    public void J23_WazOpensTheGuildsLoginAndJoinMenus(string answer, string shown, string menu)
    {
        GameRun run = MeetWaz(answer);
        Assert.Contains(shown, run.LastScreen);
        Assert.Equal(menu, run.Static("UI", "menu").ToString());
        Assert.True((bool)run.Static("Player", "waz").peace.On());
    }
}
