namespace Program.Tests;

// Using items: each verb from the start, in wizard mode, on items wished for with Insert.
public class ItemTests
{
    /// <summary>
    /// One spelling of the key script for every test file.
    /// </summary>
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // Insert (the wizard's wish): Space opens the touch keyboard on the text field, the text, Return closes the
    // keyboard, Return is "Wish!".
    static string Wish(string what) => Keys("Insert") + "wait 20\n" + Answer(what);
    /// <summary>
    /// Also used for the later questions of a wish, a scroll of wishing and Create Monster. Each
    /// answer needs the touch keyboard opened with Space and closed with Return before the dialog's
    /// Return.
    /// </summary>
    static string Answer(string what) => Keys("Space", "type " + what, "Return", "Return") + "wait 20\n";

    // The wizard knight walks right into the newt next to it until it is dead
    static readonly string Start = GameOverTests.WizardKnight + string.Concat(Enumerable.Repeat("RightArrow\nwait 8\n", 16)) + "wait 20\n";

    // A verb key, then the n-th item of the list (the number keys pick the rows)
    static string Use(string key, int n = 1) => Keys(key) + "wait 10\n" + Keys("Alpha" + n) + "wait 20\n";

    // A tap on the button bar's Confirm (GUI 1107..1245 x 1010..1060 on a 1386 x 1040 GUI of the 1024 x 768 screen;
    // taps are in screen pixels from the bottom left)
    const string Confirm = "Mouse0 868 11\n";

    // The wizard's Create Monster (PageDown): a newt next to the knight
    static readonly string Newt = Keys("PageDown") + "wait 20\n" + Answer("newt");

    // A verb key, the first item of the list, then the direction: the arrow held for a few frames, and Confirm
    internal static string Aim(string key, string arrow = "RightArrow") => Use(key) + "wait 20\nhold " + arrow + " 5\nwait 5\n" + Confirm + "wait 60\n";

    // A tap at a GUI point (the GUI is 1386.67 x 1040 points on the 1024 x 768 screen; taps are in screen pixels from
    // the bottom left)
    static string Tap(float x, float y) => $"Mouse0 {x * 1024 / 1386.667f:0} {768 - y * 768 / 1040f:0}\n";

    // U (Equip), the rows ticked or unticked by their number keys, and the list's OK (below its n rows)
    static string Equip(int rows, params int[] toggle) =>
        Keys("U") + "wait 20\n" + Keys(toggle.Select(n => "Alpha" + n).ToArray()) + Tap(128, 20 + 54 * rows + 16) + "wait 60\n";

    /// <summary>
    /// Leftward steps, away from where Start left the dead newt. Eight frames a step, as in Start.
    /// </summary>
    static string Walk(int n) => string.Concat(Enumerable.Repeat("LeftArrow\nwait 8\n", n));

    /// <summary>
    /// The player's creature as the game holds it after the run, read through reflection.
    /// </summary>
    static dynamic Player(GameRun run) => run.Static("Player", "creature");

    static dynamic Find(GameRun run, string name)
    {
        // The first carried item whose identified name matches. The name matches even while the
        // type is unknown to the player.
        foreach (dynamic it in Player(run).inventory.items)
            if ((string)it.type.identifiedName == name) return it;
        // Null when nothing carried has that name. Tests use this to show an item was used up or
        // thrown.
        return null;
    }

    // The items lying within reach of the player
    static IEnumerable<dynamic> Near(GameRun run, float range = 3f)
    {
        object player = Player(run);
        // Asks the game itself which items are in range, so items on the floor count and carried
        // ones need not.
        dynamic inv = player.GetType().Assembly.GetType("Inventory").GetMethod("AllInRange").Invoke(null, new object[] { player, range, false, null });
        foreach (dynamic it in inv.items) yield return it;
    }

    /// <summary>
    /// Both the name and the category must match, because "healing" is both a potion and a spell.
    /// </summary>
    static dynamic Type(GameRun run, string name, string category)
    {
        foreach (dynamic t in run.Static("Dungeon", "instance").itemTypes)
            if ((string)t.identifiedName == name && t.category.ToString() == category) return t;
        // Null when no type of that name is in that category.
        return null;
    }

    [Fact]
    public void J50_QuaffingAPotionOfHealingHealsAndMakesItKnown()
    {
        // No walk to the newt first, so the potion is quaffed at the very start.
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + Wish("ruby") + Use("Q"));
        Assert.Contains("You receive a ruby potion.", run.Output);
        Assert.Contains("You feel better.", run.Output);
        Assert.Contains("That was a potion of healing!", run.LastScreen);
        // The only potion was quaffed, so none is left carried.
        Assert.Null(Find(run, "healing"));
        Assert.True((bool)Type(run, "healing", "Potion").identified);
    }

    [Fact]
    public void J50_APotionOfConfusionConfusesForAWhile()
    {
        string quaff = Start + Wish("murky") + Use("Q") + Keys("Escape");
        GameRun run = GameRun.Run(quaff);
        Assert.Contains("You feel strange.", run.Output);
        Assert.True((bool)Player(run).confusion.On());
        // A run cannot be continued, so the same script is run again with forty more steps. It is
        // the same game up to that point.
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
        // Starts at +3, so one scroll gives +4 or +5.
        Assert.InRange((float)Find(run, "ring mail").enchantment, 4f, 5f);
    }

    [Fact]
    public void J51_AScrollOfRemoveCurseUncursesTheCursedItems()
    {
        // Blessed, so it reaches the cursed dagger in the pack and not only the worn items.
        GameRun run = GameRun.Run(Start + Wish("cursed dagger") + Wish("blessed ELBIB YLOH") + Use("R"));
        Assert.Contains("glows briefly.", run.Output);
        Assert.Equal("Uncursed", Find(run, "dagger").buc.ToString());
        // Identified because something visibly changed, unlike the test below where nothing was
        // cursed.
        Assert.True((bool)Type(run, "remove curse", "Scroll").identified); // its effect seen
    }

    [Fact]
    public void J51_ASpellbookIsReadOverTimeAndTeachesItsSpell()
    {
        GameRun run = GameRun.Run(Start + Wish("blessed force bolt") + Use("R") + "wait 60\n");
        Assert.Contains("You begin reading the red spellbook.", run.Output);
        Assert.Contains("Reading a red spellbook.", run.Output);
        dynamic spells = Player(run).spells;
        Assert.Equal(1, (int)spells.Length);
        Assert.Equal("force bolt", (string)spells[0].type.identifiedName);
    }

    [Fact]
    public void J51_ReadingIsCancelledAndResumedACursedBookConfusesAndConfusedReadingMispronounces()
    {
        // Escape stops the study; R again resumes it; the cursed book fails (its message after the tutorials on spell
        // schools and past messages, each closed with Escape) and confuses; a scroll read confused.
        GameRun run = GameRun.Run(Start + Wish("cursed force bolt") + Wish("ZELGO MER") + Keys("R") + "wait 10\n" + Keys("Alpha2", "Escape") + "wait 20\n" +
            Use("R", 2) + "wait 40\n" + Keys("Escape") + "wait 20\n" + Keys("Escape") + "wait 20\n" + Keys("Escape") + "wait 20\n" + Use("R"));
        Assert.Contains("You stop reading.", run.Output);
        Assert.Contains("You resume your study of the red spellbook.", run.Output);
        Assert.Contains("Ouch, that book was too difficult to comprehend!", run.Output);
        // The cursed book failed, so nothing was learned.
        Assert.Empty(Player(run).spells);
        Assert.Contains("Being confused, you mispronounce the magic words...", run.Output);
    }

    [Fact]
    public void J67_AScrollOfWishingGrantsAWishButNotTooMuchNorWhatNobodyHeardOf()
    {
        // The answers, in order: blessed wishing (too much), an unknown wand, a bare number, then
        // a ruby potion that is granted.
        GameRun run = GameRun.Run(Start + Wish("THARR") + Use("R") + Answer("blessed wishing") + Answer("wand of wonder") + Answer("5") + Answer("ruby") + "wait 20\n");
        Assert.Contains("What do you wish for?", run.Output);
        Assert.Contains("That is too much to ask.", run.Output);
        Assert.Contains("Never heard of a wand of wonder...", run.Output);
        Assert.Contains("Never heard of a ...", run.Output); // a number alone
        Assert.Contains("A ruby potion appears!", run.Output);
        Assert.Null(Find(run, "wishing"));
        Assert.Null(Find(run, "healing"));
        // The wished-for potion appears on the floor near the knight, not in the pack.
        Assert.Contains(Near(run), it => (string)it.type.identifiedName == "healing");
    }

    [Fact]
    public void J67_AWishByTheNameAsTheGameWritesIt()
    {
        // Insert: the README's "potion of healing", then two blessed ones; Delete (a wish of the player's own, which
        // knows holy water): "holy water", a blessed potion of water, near the knight
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + Wish("potion of healing") + Wish("2 blessed potions of healing") +
            Keys("Delete") + "wait 20\n" + Answer("holy water"));
        Assert.DoesNotContain("Never heard of", run.Output);
        // One from the first wish plus two from the second, counted over every stack of that type.
        Assert.Equal(3, ((IEnumerable<dynamic>)Player(run).inventory.items).Where(it => (string)it.type.identifiedName == "healing").Sum(it => (int)it.count));
        Assert.Contains(Near(run), it => (string)it.type.identifiedName == "water" && it.buc.ToString() == "Blessed");
    }

    [Fact]
    public void J68_MagicMappingRevealsTheMapAndAmnesiaForgetsIt()
    {
        GameRun run = GameRun.Run(Start + Wish("KERNOD WEL") + Use("R") + Keys("Escape") + Wish("DUAM XNAHT") + Use("R"));
        Assert.Contains("A map coalesces in your mind!", run.Output);
        Assert.Contains("The map fades from your mind!", run.Output);
        Assert.True((bool)Type(run, "magic mapping", "Scroll").identified);
    }

    [Fact]
    public void J68_ControlledTeleportGoesWhereTheCursorIsConfirmed()
    {
        // Confirm is "Mouse0 868 11". The button's GUI x of 1107..1245 is 818..920 screen pixels
        // (x times 1024 / 1386). Its y of 1010..1060 is 768 - y times 768 / 1040, which runs from
        // about 22 down below 0.
        GameRun run = GameRun.Run(Start + Wish("VENZAR BORGAVVE") + Use("R") + Keys("wait 20") + "hold RightArrow 30\nwait 5\n" + Confirm + "wait 40\n");
        Assert.Contains("Choose your destination.", run.Output);
        Assert.Contains("You feel a wrenching sensation.", run.Output);
        Assert.True((float)Player(run).transform.position.x > 20, "the knight is far to the right");
    }

    [Fact]
    public void J68_ChargingRaisesTheChargesOfTheWandChosen()
    {
        GameRun run = GameRun.Run(Start + Wish("+1 oak") + Wish("HACKEM MUCHE") + Use("R") + Keys("Alpha1") + "wait 20\n");
        Assert.Contains("Choose something to charge...", run.Output);
        Assert.Contains("The oak wand shudders with magical energy.", run.Output); // its one recharge
        // A +1 wand with its one recharge ends at 3 or more.
        Assert.True((float)Find(run, "striking").enchantment >= 3);
    }

    [Fact]
    public void J54_AWandOfStrikingZappedToTheRightHitsTheNewtThereAndUsesACharge()
    {
        GameRun run = GameRun.Run(Start + Newt + Wish("+3 oak") + Aim("Z"));
        Assert.Contains("Choose a direction.", run.Output);
        Assert.Contains("The newt wakes up!\nYou zap her.", run.Output);
        // Wished at +3, one zap leaves 2.
        Assert.Equal(2f, (float)Find(run, "striking").enchantment);
    }

    [Fact]
    public void J54_AWandWithoutChargesDoesNothingThenIsKnownToBeOutOfCharges()
    {
        // A +0 wand has no charges. The second Z shows it is known to be empty, and no direction
        // is asked either time.
        GameRun run = GameRun.Run(Start + Wish("+0 oak") + Use("Z") + Keys("Escape") + "wait 10\n" + Use("Z"));
        Assert.Contains("Nothing happens.", run.Output);
        Assert.Contains("The uncursed oak wand is out of charges.", run.Output);
        Assert.DoesNotContain("Choose a direction.", run.Output);
    }

    [Fact]
    public void J54_AWandOfCreateMonsterSummonsANewt()
    {
        GameRun run = GameRun.Run(Start + Wish("+2 balsa") + Aim("Z", "LeftArrow"));
        Assert.Contains("You summon a newt", run.Output);
        Assert.True((bool)Type(run, "create monster", "Wand").identified);
        // Wished at +2, one zap leaves 1.
        Assert.Equal(1f, (float)Find(run, "create monster").enchantment);
    }

    [Fact]
    public void J52_EatingTheNewtOnTheFloorGivesItsCorpseEffect()
    {
        GameRun run = GameRun.Run(Start + Use("E"));
        Assert.Contains("Eat nearby food", run.Output);
        Assert.Contains("You eat a fresh newt meat.", run.Output);
        Assert.Contains("You feel a mild buzz.", run.Output);
        dynamic knight = Player(run);
        // Compared with a separate run of Start alone, since that run's state is gone once this
        // one starts.
        Assert.True((float)knight.mana > (float)Player(GameRun.Run(Start)).mana, "a newt's meat gives mana");
    }

    [Fact]
    public void J52_RottenFoodIsYuckAndEatingMovesTheHungerState()
    {
        // The newt on the floor first; then the list: the fresh food rations, the rotten one (made 6200 turns before)
        GameRun run = GameRun.Run(Start + Use("E") + Wish("-6200 food ration") + Use("E", 2));
        Assert.Contains("You eat a smelly food ration.", run.Output);
        Assert.Contains("Yuck! Rotten food!", run.Output);
        Assert.Contains("You are full.", run.LastScreen);
        Assert.Equal("Satiated", Player(run).HungerStatus().ToString());
    }

    [Fact]
    public void J57_ARingOfGainStrengthRaisesStrengthWhileWornAndAnotherWeaponIsWielded()
    {
        // The rows: the ring mail, the ring, the longsword, the dagger; the ring's tutorial, its identification and the
        // weapon skill tutorial closed with Escape; the longsword unticked as the dagger is ticked (else it goes in the free hand)
        string wear = Start + Wish("+2 granite") + Wish("dagger") + Equip(4, 2) + Keys("Escape") + "wait 20\n" + Keys("Escape") + "wait 20\n" + Equip(4, 3, 4) + Keys("Escape") + "wait 20\n";
        // Equip(4, ...) taps the OK at GUI (128, 20 + 54 x 4 + 16 = 252), which is screen pixel 95
        // 582.
        GameRun run = GameRun.Run(wear);
        Assert.Contains("You feel strong!", run.Output);
        dynamic knight = Player(run);
        int strength = (int)knight.STR.Value();
        Assert.True((bool)Find(run, "gain strength").equipped);
        Assert.True((bool)Find(run, "dagger").equipped);
        Assert.False((bool)Find(run, "longsword").equipped);
        // This runs again from the start, with the ring taken off at the end.
        run = GameRun.Run(wear + Equip(4, 2));
        Assert.False((bool)Find(run, "gain strength").equipped);
        Assert.Equal(strength - 3, (int)Player(run).STR.Value());
    }

    [Fact]
    public void J57_ACursedAmuletCannotBeTakenOff()
    {
        // The rows: the amulet, the ring mail, the longsword
        GameRun run = GameRun.Run(Start + Wish("cursed oval") + Equip(3, 1) + Equip(3, 1));
        Assert.True((bool)Find(run, "versus poison").equipped);
        Assert.True((bool)Find(run, "versus poison").gameObject.activeInHierarchy); // shown around the neck
        Assert.True((bool)Player(run).poisonResistance.On());
        Assert.Contains("cursed!", run.Output);
    }

    [Fact]
    public void J58_TheInventoryOffersAPotionsVerbsAndKnowledgeOpensItsNote()
    {
        // I, then I again on the bar's Inventory; the rows count the category headings: the potion is the sixth; its
        // first verb, Knowledge, taken with Return
        GameRun run = GameRun.Run(Start + Wish("murky") + Keys("I") + "wait 10\n" + Keys("I") + "wait 20\n" + Keys("Alpha6") + "wait 20\n" +
            Keys("Return") + "wait 40\n" + Keys("Space") + "wait 10\n");
        Assert.Contains(">[Knowledge]<\n[Drop]\n[Throw]\n[Quaff]\n[Pour]\n[Cancel]", run.Output);
        Assert.Contains("A murky potion\nPotions can be quaffed, or thrown at a foe.\nKnowledge of murky potion:", run.Output);
    }

    [Fact]
    public void J53_ADaggerThrownAtTheNewtFliesToItAndLiesWhereItLands()
    {
        // T, the dagger (the second row; throwing wields it, and its weapon skill tutorial is closed with Escape), then
        // the direction: right and a little down, at the newt made with Create Monster, and Confirm
        GameRun run = GameRun.Run(Start + Newt + Wish("dagger") + Use("T", 2) + "wait 20\n" + Keys("Escape") + "wait 20\n" +
            "hold RightArrow 5\nhold DownArrow 1\nwait 5\n" + Confirm + "wait 80\n");
        Assert.Contains("Choose a direction.", run.Output);
        Assert.Contains("The newt wakes up!\nYou miss her.", run.Output); // the thrown dagger's attack
        Assert.Null(Find(run, "dagger"));
        dynamic dagger = null;
        foreach (dynamic it in Near(run, 10f)) if ((string)it.type.identifiedName == "dagger") dagger = it;
        Assert.NotNull(dagger);
        // Checked against GUI-independent world units. The dagger must have landed right of the
        // knight, near the newt.
        Assert.InRange((float)dagger.transform.position.x, 5f, 8f);
        Assert.InRange((float)dagger.transform.position.y, 0f, 0.5f); // on the floor
    }

    // The newt eaten (a little more mana), the ring mail and the longsword taken off unless kept (metal hinders casting),
    // the book read (its tutorials and the spell learned closed with Escape), what comes before, then C (its tutorials
    // closed with Escape) and the spell of the list
    static string Cast(string book, string before, int tutorials, bool armour = false) =>
        Start + Use("E") + (armour ? "" : Equip(2, 1, 2)) + Wish("blessed " + book) + Use("R") + "wait 60\n" + Keys("Escape", "Escape", "Escape") + "wait 20\n" +
        before + Keys("C") + "wait 20\n" + string.Concat(Enumerable.Repeat(Keys("Escape") + "wait 20\n", tutorials)) + Keys("Alpha1") + "wait 30\n";

    // 75 more mana (the wizard's wish), and "Try Again" (type 1) taken after each failure: one cast in sixteen tries
    static readonly string Mana = string.Concat(Enumerable.Repeat(Wish("25 mana"), 3));
    /// <summary>
    /// Each "type 1" answers Try Again after a failed cast. Sixteen tries give a low-chance cast
    /// (28%, 7%) a good chance to succeed at least once.
    /// </summary>
    static readonly string TryAgain = string.Concat(Enumerable.Repeat("type 1\nwait 30\n", 16));

    [Fact]
    public void J55_ForceBoltCastToTheRightStrikesTheNewtSpendsManaAndExercisesLightSpells()
    {
        // A newt made before C; the direction (right) and Confirm
        GameRun run = GameRun.Run(Cast("force bolt", Mana + Newt, 1) + TryAgain + "hold RightArrow 5\nwait 5\n" + Confirm + "wait 60\n");
        // 28% is the success chance shown in the list after the armour came off.
        Assert.Contains("Cast a spell\n28% force bolt", run.Output);
        Assert.Contains("Choose a direction.", run.Output);
        Assert.Contains("You bolt the newt.", run.Output);
        dynamic knight = Player(run);
        Assert.True((float)knight.mana <= (float)knight.manaMax - 10, "mana spent");
        Assert.Equal(75, (int)run.Static("Player", "skills")[3].exercise); // light spells: 3 a cast of a basic spell, 25 each
    }

    [Fact]
    public void J55_AFailedCastOffersTryAgainAndCostsHalfTheMana()
    {
        // In ring mail (7%): failed, "Try Again" (type 1), failed again with too little mana left to try; then 1 lacks mana
        GameRun run = GameRun.Run(Cast("white", "", 2, armour: true) + "type 1\nwait 30\n" + Keys("Alpha1") + "wait 30\n");
        Assert.Contains("Cast a spell\n7% healing", run.Output);
        Assert.Contains("Healing\nYou fail to cast the spell correctly.\n>[Try Again]<  [Cancel]", run.Output);
        Assert.Contains("You do not have enough mana to cast that spell.", run.Output);
        Assert.InRange((float)Player(run).mana, 7f, 7.5f); // 17, less 5 a failure
        Assert.Equal(0, (int)run.Static("Player", "skills")[1].exercise);
    }

    [Fact]
    public void J55_TheHealingSpellHealsTheKnightHurtByRottenFood()
    {
        // A rotten food ration eaten ("You are full" closed); the target: the cursor moved up from the knight's feet to
        // him (not to the dead newt beside him), Confirm
        GameRun run = GameRun.Run(Cast("white", Mana + Wish("-6200 food ration") + Use("E", 2) + Keys("Escape") + "wait 20\n", 1) + TryAgain +
            "hold UpArrow 5\nwait 5\n" + Confirm + "wait 40\n");
        Assert.Contains("Yuck! Rotten food!", run.Output);
        Assert.Contains("Choose a target.", run.Output);
        Assert.Contains("You feel better.", run.Output);
        Assert.DoesNotContain("The newt recovers!", run.Output);
        Assert.Equal(75, (int)run.Static("Player", "skills")[1].exercise); // life spells
    }

    [Fact]
    public void J56_WithFiveSpellsArrangeMovesASpellUpAndAnotherDown()
    {
        // Five books wished for and read (the list sorts the known ones first; the tutorials and each "You learn" closed
        // with Escape); C, its tutorial closed, Arrange... tapped; 2 and Move Up (the popup's focus moved down and back
        // up, Space takes it); 3, Move Down; OK tapped
        string books = string.Concat(new[] { "force bolt", "white", "yellow", "clairvoyance", "extra healing" }.Select(b => Wish("blessed " + b)));
        string read = Use("R") + "wait 60\n" + Keys("Escape", "Escape", "Escape", "Escape") + "wait 20\n" +
            string.Concat(new[] { 1, 3, 3, 3 }.Select(n => Use("R", n) + "wait 60\n" + Keys("Escape") + "wait 20\n"));
        // Arrange... at GUI (136, 306) is screen pixel 100 542. Its y, 20 + 54 x 5 + 16, is below
        // five rows, and the OK tapped at x 8 has the same y.
        GameRun run = GameRun.Run(Start + books + read + Keys("C") + "wait 20\n" + Keys("Escape") + "wait 20\n" + Tap(136, 306) + "wait 20\n" +
            Keys("Alpha2") + "wait 20\n" + Keys("DownArrow", "UpArrow", "Space") + "wait 20\n" + Keys("Alpha3") + "wait 20\n" + Keys("DownArrow", "Space") + "wait 20\n" +
            Tap(8, 306) + "wait 20\n");
        Assert.Contains("[Read...]  [Arrange...]  [Cancel]", run.Output);
        Assert.Contains("Arrange Spells", run.Output);
        Assert.Contains(">[Move Up]<\n[Move Down]\n[OK]", run.Output);
        // The second spell moved up and the third moved down. Assumes the order in which the list
        // sorted them as they were read.
        Assert.Equal(new[] { "healing", "extra healing", "force bolt", "clairvoyance", "magic missile" },
            ((IEnumerable<dynamic>)Player(run).spells).Select(s => (string)s.type.identifiedName).ToArray());
        Assert.DoesNotContain("Arrange Spells", run.LastScreen);
    }

    [Fact]
    public void J56_ASpellReadAsANewtIsForgottenAndArrangeDeletesIt()
    {
        // The five books of the test above, four read by the knight (they stay 2250 s); then the wizard's Polymorph
        // (PageUp) into a newt (its hints and "Burdened" closed), whose little wisdom keeps a spell at most 140 s
        // (4000 x WIS x WIS / 256, Creature.LearnSpell), and the fifth read; the newt meat and the food rations eaten
        // ("Gluttony" closed); Tab pressed in short holds lets the time pass (under the half second that starts a rest,
        // so the creatures passing by do not stop it); C, Arrange..., the fifth row, Delete (the popup's focus moved
        // down), OK
        string books = string.Concat(new[] { "force bolt", "white", "yellow", "clairvoyance", "extra healing" }.Select(b => Wish("blessed " + b)));
        string read = Use("R") + "wait 60\n" + Keys("Escape", "Escape", "Escape", "Escape") + "wait 20\n" +
            string.Concat(new[] { 1, 3, 3 }.Select(n => Use("R", n) + "wait 60\n" + Keys("Escape") + "wait 20\n"));
        string newt = Keys("PageUp") + "wait 20\n" + Answer("newt") + string.Concat(Enumerable.Repeat("wait 60\n" + Keys("Return"), 4)) + "wait 40\n" +
            Keys("type 1") + "wait 20\n" + Use("R", 3) + "wait 60\n" + Keys("Escape") + "wait 20\n" + Use("E") + "wait 20\n" + Use("E") + "wait 20\n" + Keys("type 1") + "wait 20\n";
        // 400 holds of six frames let the 140 s newt memory run out. The Arrange OK is then at y
        // 252, one row higher because the fifth row was deleted.
        GameRun run = GameRun.Run(Start + books + read + newt + string.Concat(Enumerable.Repeat("hold Tab 6\nwait 1\n", 400)) + "wait 20\n" +
            Keys("C") + "wait 20\n" + Keys("Escape") + "wait 20\n" + Tap(136, 306) + "wait 20\n" + Keys("Alpha5") + "wait 20\n" + Keys("DownArrow", "Space") + "wait 20\n" +
            Tap(8, 252) + "wait 20\n");
        Assert.Contains("You don't remember the spell well enough!\n[Move Up]\n>[Delete]<\n[OK]", run.Output);
        Assert.Contains("8% force bolt\n\n[Spellbook]\nLevel 1 light spell\n[OK]", run.Output); // the list after, the last row gone
        // Only four remain: the spell the newt read is gone, while the knight's four are still
        // known.
        Assert.Equal(new[] { "extra healing", "healing", "clairvoyance", "force bolt" },
            ((IEnumerable<dynamic>)Player(run).spells).Select(s => (string)s.type.identifiedName).ToArray());
        Assert.DoesNotContain("Arrange Spells", run.LastScreen);
    }

    [Fact]
    public void J59_ANoteTypedInKnowledgeIsKeptOnTheTypeAndShownNextTime()
    {
        // The potion's Knowledge (I, I, the sixth row, Return moves the popup's focus once, Space takes the verb); Space
        // opens the touch keyboard on the note's field, the note, Return closes the keyboard, Return is OK; then
        // Knowledge again
        string knowledge = Keys("I") + "wait 10\n" + Keys("I") + "wait 20\n" + Keys("Alpha6") + "wait 20\n" + Keys("Return") + "wait 40\n" + Keys("Space") + "wait 10\n";
        GameRun run = GameRun.Run(Start + Wish("murky") + knowledge + Keys("Space", "type bubbly and sour", "Return", "Return") + "wait 20\n" + knowledge);
        // The note is stored on the item type, not the item, so it shows for every murky potion.
        Assert.Equal("bubbly and sour", (string)Type(run, "confusion", "Potion").knowledge);
        Assert.Contains("a murky potion\n\n[Potion]\n(bubbly and sour)", run.Output); // the inventory shows it
        Assert.Contains("Knowledge of murky potion:\n>[bubbly and sour]<\n[OK]  [Cancel]", run.LastScreen);
    }

    [Fact]
    public void J53_APotionThrownAtTheNewtSplashesAndConfusesItThenShattersWhereItFalls()
    {
        // T, the potion (the first row), right and a little down at the newt made with Create Monster, Confirm
        GameRun run = GameRun.Run(Start + Newt + Wish("murky") + Use("T") + "hold RightArrow 5\nhold DownArrow 1\nwait 5\n" + Confirm + "wait 80\n");
        Assert.Contains("You splash her.\nThe newt looks worried!", run.Output); // its vapours where it hits
        Assert.Contains("The potion of confusion shatters.\nYou splash the newt.", run.Output); // and around where it falls
        Assert.True((bool)Type(run, "confusion", "Potion").identified);
        Assert.Null(Find(run, "confusion"));
        // Neither carried nor lying within ten units: it shattered.
        Assert.DoesNotContain(Near(run, 10f), it => (string)it.type.identifiedName == "confusion");
    }

    [Fact]
    public void J51_BlindTheKnightCanReadNeitherAScrollNorASpellbook()
    {
        // A potion of blindness quaffed (its identification closed with Escape); R, the scroll; R, the book
        GameRun run = GameRun.Run(Start + Wish("milky") + Wish("ZELGO MER") + Wish("blessed force bolt") + Use("Q") + Keys("Escape") + "wait 20\n" +
            Use("R") + Use("R", 2));
        Assert.Contains("You cannot see properly!", run.Output);
        Assert.Contains("Your vision is too poor to read the scroll...", run.Output);
        Assert.Contains("Your vision is too poor to read the book...", run.Output);
        // The scroll was not used up, since it could not be read.
        Assert.NotNull(Find(run, "enchant armour"));
        Assert.Empty(Player(run).spells);
    }

    // Rules

    [Fact]
    public void AScrollWhoseUseShowsNothingIsUsedUpButStaysUnknownWithANote()
    {
        // Remove curse read with nothing cursed
        GameRun run = GameRun.Run(Start + Wish("ELBIB YLOH") + Use("R"));
        // The scroll's unidentified name is printed before the result.
        Assert.Contains("ELBIB YLOH scroll\nNothing happens.", run.Output);
        Assert.Null(Find(run, "remove curse"));
        dynamic type = Type(run, "remove curse", "Scroll");
        Assert.False((bool)type.identified);
        // The note is written by the game, since the scroll's use showed nothing that could
        // identify it.
        Assert.Equal("nothing happened", (string)type.knowledge);
    }

    [Fact]
    public void AWandChargedMoreTimesThanItTakesExplodes()
    {
        // Two scrolls of charging read on the wand of striking (it takes one recharge); BOOM! then the tutorial closed
        GameRun run = GameRun.Run(Start + Wish("+1 oak") + Wish("2 HACKEM MUCHE") + Use("R") + Keys("Alpha1") + "wait 20\n" + Use("R") + Keys("Alpha1") + "wait 20\n" +
            Keys("Escape") + "wait 20\n"); // the tutorial on past messages closed
        Assert.Contains("The oak wand shudders with magical energy.", run.Output);
        Assert.Contains("The oak wand shakes violently then explodes!", run.Output);
        // The wand is destroyed, not just left empty, when charged past the one recharge it takes.
        Assert.Null(Find(run, "striking"));
    }
}
