namespace Program.Tests;

// Using items (issue 12): each verb from the start, in wizard mode, on items wished for with Insert.
public class ItemTests
{
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // Insert (the wizard's wish): Space opens the touch keyboard on the text field, the text, Return closes the
    // keyboard, Return is "Wish!".
    static string Wish(string what) => Keys("Insert") + "wait 20\n" + Keys("Space", "type " + what, "Return", "Return") + "wait 20\n";

    // The wizard knight walks right into the newt next to it until it is dead, and closes the tutorial that follows
    static readonly string Start = GameOverTests.WizardKnight + string.Concat(Enumerable.Repeat("RightArrow\nwait 8\n", 16)) + "wait 10\n" + Keys("Return") + "wait 10\n";

    // A verb key, then the n-th item of the list (the number keys pick the rows)
    static string Use(string key, int n = 1) => Keys(key) + "wait 10\n" + Keys("Alpha" + n) + "wait 20\n";

    static string Walk(int n) => string.Concat(Enumerable.Repeat("LeftArrow\nwait 8\n", n));

    static dynamic Player(GameRun run) => run.Static("Player", "creature");

    static dynamic Find(GameRun run, string name)
    {
        foreach (dynamic it in Player(run).inventory.items)
            if ((string)it.type.identifiedName == name) return it;
        return null;
    }

    static dynamic Type(GameRun run, string name, string category)
    {
        foreach (dynamic t in run.Static("Dungeon", "instance").itemTypes)
            if ((string)t.identifiedName == name && t.category.ToString() == category) return t;
        return null;
    }

    [Fact]
    public void J50_QuaffingAPotionOfHealingHealsAndMakesItKnown()
    {
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + Wish("ruby") + Use("Q"));
        Assert.Contains("You receive a ruby potion.", run.Output);
        Assert.Contains("You feel better.", run.Output);
        Assert.Contains("That was a potion of healing!", run.LastScreen);
        Assert.Null(Find(run, "healing"));
        Assert.True((bool)Type(run, "healing", "Potion").identified);
    }

    [Fact]
    public void J50_APotionOfConfusionConfusesForAWhile()
    {
        string quaff = GameOverTests.WizardKnight + Wish("murky") + Use("Q") + Keys("Escape");
        GameRun run = GameRun.Run(quaff);
        Assert.Contains("You feel strange.", run.Output);
        Assert.True((bool)Player(run).confusion.On());
        run = GameRun.Run(quaff + Walk(40));
        Assert.False((bool)Player(run).confusion.On());
        Assert.Contains("You feel better.", run.Output);
    }

    [Fact]
    public void J51_AScrollOfIdentifyNamesTheItemChosen()
    {
        // The list: the ring mail, the food rations, the potion, the longsword
        GameRun run = GameRun.Run(Start + Wish("murky") + Wish("FOOBIE BLETCH") + Use("R") + Keys("Escape") + "wait 10\n" + Keys("Alpha3") + "wait 10\n");
        Assert.Contains("That was a scroll of identify!", run.Output);
        Assert.Contains("The murky potion is an uncursed potion of confusion.", run.LastScreen);
        Assert.True((bool)Type(run, "confusion", "Potion").identified);
        Assert.False((bool)Type(run, "healing", "Potion").identified);
    }

    [Fact]
    public void J51_AScrollOfEnchantArmourRaisesTheWornArmour()
    {
        GameRun run = GameRun.Run(Start + Wish("ZELGO MER") + Use("R"));
        Assert.Contains("Your +3 ring mail is surrounded by a golden glow.", run.Output);
        Assert.InRange((float)Find(run, "ring mail").enchantment, 4f, 5f);
    }

    [Fact]
    public void J51_AScrollOfRemoveCurseUncursesTheCursedItems()
    {
        GameRun run = GameRun.Run(Start + Wish("cursed dagger") + Wish("blessed ELBIB YLOH") + Use("R"));
        Assert.Contains("glows briefly.", run.Output);
        Assert.Equal("Uncursed", Find(run, "dagger").buc.ToString());
    }

    [Fact]
    public void J51_ASpellbookIsReadOverTimeAndTeachesItsSpell()
    {
        GameRun run = GameRun.Run(Start + Wish("blessed red") + Use("R") + "wait 60\n");
        Assert.Contains("You begin reading the red spellbook.", run.Output);
        Assert.Contains("Reading a red spellbook.", run.Output);
        dynamic spells = Player(run).spells;
        Assert.Equal(1, (int)spells.Length);
        Assert.Equal("force bolt", (string)spells[0].type.identifiedName);
    }
}
