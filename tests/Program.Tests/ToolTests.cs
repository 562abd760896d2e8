namespace Program.Tests;

// Tools and crafts (issue 13): each job from the start, in wizard mode (GameOverTests.WizardKnight), its items wished
// for with Insert as the game's wizard mode has it.
public class ToolTests
{
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // Insert (the wizard's wish), Return on the text field (the touch keyboard opens), the wish typed, Return (the
    // keyboard's Done), Return (Wish!): "You receive ..."
    static string Wish(string item) => Keys("Insert") + "wait 10\n" + Keys("Return", "type " + item, "Return", "Return") + "wait 10\n";

    static string Start(params string[] items) => GameOverTests.WizardKnight + string.Concat(items.Select(Wish));

    static dynamic Pet(GameRun run)
    {
        dynamic player = run.Static("Player", "creature");
        foreach (dynamic c in run.Call("Creature", "AllInRange", player.transform.position, 100f))
            if ((string)c.monsterType.name == "little dog") return c;
        return null;
    }

    [Fact]
    public void J60_BlowingATinWhistleCallsThePet()
    {
        GameRun run = GameRun.Run(Start("tin whistle") + Keys("B") + "wait 10\n");
        Assert.Contains("You play the tin whistle.", run.Output);
        Assert.Contains("It makes a high pitched sound.", run.Output);
        Assert.Same(run.Static("Player", "creature"), Pet(run).targetCreature);
    }

    // I, the item's row by its number (the rows count the category headings too), then its verb in the popup (Space takes it)
    static string Use(int row, int verb) => Keys("I") + "wait 10\n" + Keys("Alpha" + row) + "wait 5\n" +
        string.Concat(Enumerable.Repeat("DownArrow\nwait 2\n", verb)) + "wait 10\n" + Keys("Space") + "wait 10\n";

    [Fact]
    public void J60_PlayingAMagicHarpByItsVerbBringsThePetToThePlayersRoom()
    {
        // Rows: Armour, ring mail, Food, food rations, Tools, the harp; verbs: Knowledge, Drop, Throw, Equip, Play
        GameRun run = GameRun.Run(Start("magic harp") + Use(6, 4));
        Assert.Contains("You play the magic harp.", run.Output);
        Assert.Same(run.Static("Player", "creature").CurrentRoom(), Pet(run).CurrentRoom());
    }

    [Fact]
    public void J60_WithoutAnInstrumentThereIsNothingToPlay()
    {
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + Keys("B") + "wait 10\n");
        Assert.Contains("You have no musical instrument.", run.Output);
    }
}
