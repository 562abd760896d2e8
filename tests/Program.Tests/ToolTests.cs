namespace Program.Tests;

// Tools and crafts: each job from the start, in wizard mode (GameOverTests.WizardKnight), its items wished
// for with Insert as the game's wizard mode has it.
public class ToolTests
{
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // Insert (the wizard's wish): Space opens the touch keyboard on the text field, the wish typed, Return (the
    // keyboard's Done), Return (Wish!): "You receive ..."
    static string Wish(string item) => Keys("Insert") + "wait 20\n" + Keys("Space", "type " + item, "Return", "Return") + "wait 20\n";

    // Wizard mode; the tutorial on the items lying near the start closed (Return); the items wished for
    static string Start(params string[] items) => GameOverTests.WizardKnight + "wait 20\n" + Keys("Return") + "wait 20\n" + string.Concat(items.Select(Wish));

    /// <summary>
    /// The nearest little dog within 100 is taken as the pet.
    /// </summary>
    static dynamic Pet(GameRun run) => PeopleTests.Nearest(run, "little dog", 100);

    [Fact]
    public void J60_BlowingATinWhistleCallsThePet()
    {
        GameRun run = GameRun.Run(Start("tin whistle") + Keys("B") + "wait 10\n");
        Assert.Contains("You play the tin whistle.", run.Output);
        Assert.Contains("It makes a high pitched sound.", run.Output);
        // The whistle sets the pet's target to the player's own creature object.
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
        // The same room object means the pet was brought over, not only called toward him.
        Assert.Same(run.Static("Player", "creature").CurrentRoom(), Pet(run).CurrentRoom());
    }

    [Fact]
    public void J60_WithoutAnInstrumentThereIsNothingToPlay()
    {
        // Start() with no items leaves only the knight's own kit, which holds no instrument.
        GameRun run = GameRun.Run(Start() + Keys("B") + "wait 10\n");
        Assert.Contains("You have no musical instrument.", run.Output);
    }

    // The knight's inventory with one potion wished for: Armour, ring mail, Food, food rations, Potions, the potion, Weapons,
    // longsword; its verbs: Knowledge, Drop, Throw, Quaff, Pour. Pour asks "Onto..." (type 1), then lists the other
    // items (ring mail, food rations, longsword: Alpha3), and asks again until Cancel (Escape, which opens the game's
    // menu too: Escape again resumes the game).
    static string PourOnTheSword(string potion) => Pour(3, potion);

    /// <summary>
    /// Row 6 is the potion and verb 4 is Pour. Onto counts among the other items, so the sword is
    /// 3; with a rusty one wished for too, the rusty sword is 4.
    /// </summary>
    static string Pour(int onto, params string[] items) => Start(items) + Use(6, 4) + Keys("type 1") + "wait 10\n" + Keys("Alpha" + onto) + "wait 10\n" +
        Keys("Escape") + "wait 10\n" + Keys("Escape") + "wait 10\n";

    static dynamic Item(GameRun run, string name)
    {
        // Returns the first item with that identified name, or null when the pack has none.
        foreach (dynamic it in run.Static("Player", "creature").inventory.items)
            if ((string)it.type.identifiedName == name) return it;
        return null;
    }

    [Fact]
    public void J61_PouringHolyWaterOnASwordBlessesIt()
    {
        GameRun run = GameRun.Run(PourOnTheSword("blessed water"));
        Assert.Contains("You pour the bottle of water.", run.Output);
        Assert.Contains("The blessed +0 longsword is surrounded by a golden glow.", run.Output);
        Assert.Equal("Blessed", Item(run, "longsword").buc.ToString());
        // The poured bottle is used up.
        Assert.Null(Item(run, "water"));
    }

    [Theory]
    [InlineData("cursed water", "Cursed", 0)] // unholy water curses
    [InlineData("oil", "Uncursed", 2)]        // oil greases
    public void J61_PouringAPotionChangesTheItemByItsKind(string potion, string buc, int greased)
    {
        GameRun run = GameRun.Run(PourOnTheSword(potion));
        dynamic sword = Item(run, "longsword");
        Assert.Equal(buc, sword.buc.ToString());
        Assert.Equal(greased, (int)sword.greased);
        // The blessing word is removed, so cursed water is looked up as water and oil stays oil.
        Assert.Null(Item(run, potion.Replace("cursed ", "")));
    }

    [Fact]
    public void J61_PouringPlainWaterDoesNothing()
    {
        GameRun run = GameRun.Run(PourOnTheSword("uncursed water"));
        Assert.Contains("Nothing happens.", run.Output);
        Assert.Equal("Uncursed", Item(run, "longsword").buc.ToString());
    }

    [Theory]
    [InlineData("uncursed healing", 0f, "The longsword looks as good as new!")]
    [InlineData("cursed healing", 1f, "Nothing happens.")]
    public void J61_PouringHealingMendsARustySwordUnlessCursed(string potion, float rust, string message)
    {
        // A rusty longsword wished for, then the potion poured on it (the fourth of the items listed)
        GameRun run = GameRun.Run(Pour(4, "rusty longsword", potion));
        Assert.Contains(message, run.Output);
        dynamic sword = null;
        foreach (dynamic it in run.Static("Player", "creature").inventory.items)
            if ((string)it.type.identifiedName == "longsword" && !(bool)it.equipped) sword = it;
        // Decay is 0 after healing mends it. The cursed potion leaves it at 1.
        Assert.Equal(rust, (float)sword.decay);
        Assert.Null(Item(run, "healing"));
    }

    static int Count(GameRun run, string name)
    {
        int n = 0;
        // Sums every stack with the name, as PlayTests' Count does.
        foreach (dynamic it in run.Static("Player", "creature").inventory.items)
            if ((string)it.type.identifiedName == name) n += (int)it.count;
        return n;
    }

    [Fact]
    public void J62_WritingOnBlankPaperCopiesAKnownScroll()
    {
        // Rows: Armour, ring mail, Food, food rations, Potions, ink, Scrolls, blank paper (its verbs: Knowledge, Drop,
        // Throw, Write); then "Copy from..." lists the scroll of light
        GameRun run = GameRun.Run(Start("magic marker", "blank paper", "light", "ink") + Use(8, 3) + "wait 10\n" + Keys("Alpha1") + "wait 10\n");
        Assert.Contains("You write a scroll of light.", run.Output);
        Assert.Equal(0, Count(run, "blank paper"));
        // The light wished for plus the copy written makes 2, and the paper is used up.
        Assert.Equal(2, Count(run, "light"));
    }

    [Fact]
    public void J62_WritingWithAMarkerWithoutInkFails()
    {
        // Rows: Armour, ring mail, Food, food rations, Scrolls, blank paper, light, Tools, the marker (Write); then
        // "Write on..." lists the blank paper, "Copy from..." the scroll of light
        GameRun run = GameRun.Run(Start("magic marker", "blank paper", "light") + Use(9, 3) + Keys("Alpha1") + "wait 10\n" + Keys("Alpha1") + "wait 10\n");
        // Row 9 is the marker. With no ink, the paper and the scroll are left as they were.
        Assert.Contains("You have no ink.", run.Output);
        Assert.Equal(1, Count(run, "blank paper"));
        Assert.Equal(1, Count(run, "light"));
    }

    // The lamp's verbs: Knowledge, Drop, Throw, Light, Rub, Fill
    [Fact]
    public void J64_FillingALampWithOilFillsIt()
    {
        // Rows: Armour, ring mail, Food, food rations, Potions, the black potion, Tools, the lamp: Fill, "Fill with..." the
        // black potion; the potion is then known ("That is a potion of oil!", OK)
        GameRun run = GameRun.Run(Start("lamp", "oil") + Use(8, 5) + Keys("Alpha1") + "wait 10\n" + Keys("Return") + "wait 10\n");
        // Verb 5 is Fill. Return then takes the OK of the notice that names the oil.
        Assert.Contains("Your lamp is fuller.", run.Output);
        Assert.Contains("That is a potion of oil!", run.Output);
        Assert.Null(Item(run, "oil"));
        // These tests read a lamp's oil as its enchantment: +0 has none, a lamp that ran out
        // reaches 0, and a filled one is at least 800.
        Assert.True((float)Item(run, "lamp").enchantment >= 800);
    }

    [Fact]
    public void J64_RubbingAnOilLampSpillsItsOil()
    {
        // Verb 4 from Knowledge is Rub, on the oil lamp in row 6.
        GameRun run = GameRun.Run(Start("lamp") + Use(6, 4));
        Assert.Contains("Oil pours out. What a mess.", run.Output);
        // The spilled oil leaves the player fumbling.
        Assert.True((bool)run.Static("Player", "creature").fumbling.On());
    }

    [Fact]
    public void J64_ALitLampBurnsItsOilWhereTheRoomIsDark()
    {
        // A cursed scroll of light read (R, the scroll) darkens the room; then the lamp is lit (Light) or not, and the
        // knight walks to and fro
        string walk = string.Concat(Enumerable.Repeat(string.Concat(Enumerable.Repeat("LeftArrow\n", 10)) + string.Concat(Enumerable.Repeat("RightArrow\n", 10)), 5));
        // R then Alpha1 reads the cursed scroll, the first in R's list, which darkens the room.
        string dark = Start("lamp", "cursed light") + Keys("R") + "wait 10\n" + Keys("Alpha1") + "wait 10\n";
        // Use(6, 3) lights the lamp. Both runs walk the same 5 * 20 = 100 steps, so burned oil
        // shows as a lower enchantment.
        GameRun lit = GameRun.Run(dark + Use(6, 3) + walk);
        GameRun unlit = GameRun.Run(dark + walk);
        // The room stays dark, so any light comes from the lamp alone.
        Assert.False((bool)lit.Static("Player", "creature").CurrentRoom().HasLight());
        Assert.True((bool)Item(lit, "lamp").equipped);
        Assert.True((float)Item(lit, "lamp").enchantment < (float)Item(unlit, "lamp").enchantment);
    }

    [Fact]
    public void J64_ALampWithoutOilNeitherLightsNorSpills()
    {
        // A lamp wished for with no oil (+0): Light, then Rub (the popup opens on the verb last taken)
        GameRun run = GameRun.Run(Start("+0 lamp") + Use(6, 3) + Use(6, 1));
        Assert.Contains("Your lamp has no oil.", run.Output);
        Assert.Contains("Nothing happens.", run.Output);
        // The lamp did not light, so it is not equipped. Nothing spilled, so there is no fumbling.
        Assert.False((bool)Item(run, "lamp").equipped);
        Assert.False((bool)run.Static("Player", "creature").fumbling.On());
    }

    [Fact]
    public void J64_ALitLampRunsOutOfOilAndGoesOut()
    {
        // A lamp with a little oil (+1) lit in the room darkened by a cursed scroll of light, then a walk
        string walk = string.Concat(Enumerable.Repeat(string.Concat(Enumerable.Repeat("LeftArrow\n", 10)) + string.Concat(Enumerable.Repeat("RightArrow\n", 10)), 3));
        // The 3 * 20 = 60 steps here are enough to burn all of a +1 lamp's oil.
        GameRun run = GameRun.Run(Start("+1 lamp", "cursed light") + Keys("R") + "wait 10\n" + Keys("Alpha1") + "wait 10\n" + Use(6, 3) + walk);
        Assert.Contains("Your lamp runs out of oil.", run.Output);
        dynamic lamp = Item(run, "lamp");
        Assert.False((bool)lamp.equipped);
        // Once the oil has run out, the lamp is unequipped and its enchantment is 0.
        Assert.Equal(0f, (float)lamp.enchantment);
    }

    [Fact]
    public void J64_RubbingAMagicLampFreesADjinniWhoGrantsAWish()
    {
        // Two blessed lamps wished for; each new lamp is magic one time in five (Lamp.FirstCreated), here the second
        // (row 7): Rub, then the djinni's wish typed (Space opens the keyboard; Return, Return)
        GameRun run = GameRun.Run(Start("2 blessed lamps") + Use(7, 4) + "wait 20\n" + Keys("Space", "type tin whistle", "Return", "Return") + "wait 20\n");
        Assert.Contains("Djinni\n\"I am in your debt. I will grant one wish!\"", run.Output);
        Assert.Contains("A tin whistle appears!", run.Output);
        dynamic player = run.Static("Player", "creature");
        // The djinni stays peaceful after granting the wish.
        Assert.True((bool)PeopleTests.Nearest(run, "djinni", 10).peace.On());
        foreach (dynamic it in player.inventory.items)
            Assert.False(float.IsInfinity((float)it.enchantment)); // the lamp freed of its djinni is an oil lamp
    }

    [Fact]
    public void J66_EatingAToxicMushroomHurts()
    {
        // E lists the food: the food rations, then the mushroom
        GameRun run = GameRun.Run(Start("-2 red mushroom") + Keys("E") + "wait 10\n" + Keys("Alpha2") + "wait 10\n");
        // E lists only food, so Alpha2 picks the mushroom after the rations. The -2 makes it the
        // toxic one.
        Assert.Contains("You eat a toxic red mushroom.", run.Output);
        Assert.Contains("You poison you.", run.Output);
        // It is eaten, so none remain.
        Assert.Null(Item(run, "red mushroom"));
    }

    [Fact]
    public void J66_WithMycologyMushroomsBrewIntoAPotion()
    {
        // A wish for levels: the two tutorials' OK, "Level up..." (type 1) to the talents, the fifth (Mycology) upgraded
        // with Return; Escape closes the panel (and opens the game's menu: Escape again). Then the mushrooms (rows: Armour,
        // ring mail, Food, the mushrooms; verbs: Knowledge, Drop, Throw, Eat, Make...) and the one recipe they make.
        string mycology = "wait 20\n" + Keys("Return") + "wait 20\n" + Keys("Return") + "wait 20\n" + Keys("Return") + "wait 20\n" +
            Keys("type 1") + "wait 40\n" + Keys("RightArrow", "RightArrow", "RightArrow", "RightArrow", "RightArrow") + "wait 10\n" +
            Keys("Return") + "wait 20\n" + Keys("Escape") + "wait 20\n" + Keys("Escape") + "wait 20\n";
        // Use(4, 4) is row 4, the mushrooms, with verb 4, Make.... Alpha1 picks the one recipe.
        GameRun run = GameRun.Run(Start("2 blue mushrooms", "level up") + mycology + Use(4, 4) + "wait 10\n" + Keys("Alpha1") + "wait 10\n");
        // One level of Mycology was bought.
        Assert.Equal(1f, (float)run.Static("Player", "mycology").Value());
        // The two mushrooms are not enough for healing, but they make sleeping and are both used.
        Assert.Contains("You don't have enough mushrooms to make healing potions.", run.Output);
        Assert.Contains("You make a potion of sleeping.", run.Output);
        Assert.Equal(1, Count(run, "sleeping"));
        Assert.Equal(0, Count(run, "blue mushroom"));
    }

    // The items lying on the floor, by the game's own Item.All
    static List<dynamic> Floor(GameRun run)
    {
        // Item is looked up in the game's assembly because the test cannot name it.
        Type item = ((object)run.Static("Player", "creature")).GetType().Assembly.GetType("Item");
        // Item.All takes a predicate over a type known only at run time. An expression tree builds
        // a Func<Item, bool> that always returns true, so every item comes back.
        var all = System.Linq.Expressions.Expression.Lambda(typeof(Func<,>).MakeGenericType(item, typeof(bool)),
            System.Linq.Expressions.Expression.Constant(true), System.Linq.Expressions.Expression.Parameter(item)).Compile();
        var floor = new List<dynamic>();
        foreach (dynamic it in run.Call("Item", "All", all))
            if (it.owner == null) floor.Add(it);
        return floor;
    }

    [Fact]
    public void J49_DroppingAnAttackStoneMakesItsField()
    {
        // Rows: Armour, ring mail, Food, food rations, Gems, the stone; verbs: Knowledge, Drop
        GameRun run = GameRun.Run(Start("attack stone") + Use(6, 1) + "wait 20\n");
        Assert.Contains("The red gem pulses and generates a red bubble.", run.Output);
        dynamic stone = Floor(run).Single(it => (string)it.type.identifiedName == "attack stone");
        // The stone's field is private. Reading it by reflection shows that dropping the stone
        // made one.
        object field = ((object)stone).GetType().GetField("field", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(stone);
        Assert.NotNull(field);
    }

    [Fact]
    public void J49_TwoPortalStonesDroppedApartMoveWhoStepsIntoOneToTheOther()
    {
        // The blue stone dropped (rows: ..., Gems, blue, orange; Drop) and its "Gem Identified" OK (type 1); a walk right;
        // the orange stone dropped (its popup opens on Drop now) and its OK; then the knight walks right into the orange
        // portal, and out of the blue one.
        GameRun run = GameRun.Run(Start("blue portal stone", "orange portal stone") + Use(6, 1) + "wait 30\n" + Keys("type 1") + "wait 60\n" +
            string.Concat(Enumerable.Repeat("RightArrow\n", 60)) + "wait 10\n" + Use(6, 0) + "wait 30\n" + Keys("type 1") + "wait 60\n" +
            string.Concat(Enumerable.Repeat("RightArrow\n", 15)) + "wait 20\n");
        // The second drop is Use(6, 0): with the blue stone gone the orange one moves up to row 6,
        // and its popup opens on Drop.
        Assert.Contains("The blue gem pulses and generates a strange oval shape.", run.Output);
        Assert.Contains("The orange gem pulses and generates a portal.\nThrough the portal you can faintly see yourself!", run.Output);
        List<dynamic> floor = Floor(run);
        float blue = (float)floor.Single(it => (string)it.type.identifiedName == "blue portal stone").transform.position.x;
        float orange = (float)floor.Single(it => (string)it.type.identifiedName == "orange portal stone").transform.position.x;
        float knight = (float)run.Static("Player", "creature").transform.position.x;
        // They lie more than 4 apart because of the 60 steps between the drops.
        Assert.True(orange - blue > 4, $"the stones lie apart: {blue}, {orange}");
        // The knight ends past the blue stone and more than 1.5 short of the orange, so he came
        // out of the blue portal rather than stopping at the orange.
        Assert.InRange(knight, blue, orange - 1.5f);
    }

    // The staff's row: Armour, ring mail, Food, food rations, Gems, the stone(s), Weapons, longsword, the staff (9th);
    // its verbs: Knowledge, Drop, Throw, Wield, Dual Wield, Store Spell, then Bind Gem, or Change Gem once one is bound
    static string BindGem = Use(9, 6) + Keys("Alpha1") + "wait 20\n";

    [Fact]
    public void J65_BindingAGemSetsItInTheStaff()
    {
        GameRun run = GameRun.Run(Start("quarterstaff", "attack stone") + BindGem + Keys("I") + "wait 10\n");
        Assert.Contains("(with a bound red gem)", run.LastScreen);
        dynamic staff = Item(run, "quarterstaff");
        Assert.Equal("attack stone", (string)staff.compoundedItem.type.identifiedName);
        // The bound stone leaves the pack.
        Assert.Null(Item(run, "attack stone"));
    }

    // A gem may be bound while it is unknown, or, once identified, if it can be recharged (the attack stone)
    [Theory]
    [InlineData("blue portal stone", false, true)]
    [InlineData("blue portal stone", true, false)]
    [InlineData("attack stone", true, true)]
    public void J65_AGemIsBoundWhileUnknownOrRechargeable(string gem, bool identify, bool bound)
    {
        // Home (the wizard's Identify) on the gem (the third item listed), its OK, the tutorial on blessed items that follows
        // (it takes the second Return); then Bind Gem
        string identified = identify ? Keys("Home") + "wait 20\n" + Keys("Alpha3") + "wait 20\n" + Keys("type 1") + "wait 60\n" +
            Keys("Return") + "wait 30\n" + Keys("Return") + "wait 20\n" : "";
        // Identifying the blue portal stone makes it unbindable. The attack stone, being
        // rechargeable, binds either way.
        GameRun run = GameRun.Run(Start("quarterstaff", gem) + identified + BindGem);
        Assert.Equal(bound, Item(run, "quarterstaff").compoundedItem != null);
        // An unbound gem is shown by this message.
        Assert.Equal(!bound, run.Output.Contains("You have no gems that can be bound."));
    }

    [Fact]
    public void J65_ChangingTheGemSmashesTheBoundOneAndBindsAnother()
    {
        // One stone bound, another wished for; Change Gem; "Smash" (type 1); the other stone bound
        GameRun run = GameRun.Run(Start("quarterstaff", "attack stone") + BindGem + Wish("attack stone") +
            Use(9, 6) + "wait 10\n" + Keys("type 1") + "wait 20\n" + Keys("Alpha1") + "wait 20\n");
        Assert.Contains("Do you want smash the red gem?", run.Output);
        dynamic staff = Item(run, "quarterstaff");
        Assert.NotNull(staff.compoundedItem);
        // Both attack stones are gone: the first smashed, the second bound.
        Assert.Equal(0, Count(run, "attack stone"));
    }

    [Fact]
    public void J63_ApplyingACanOfGreaseGreasesTheChosenItem()
    {
        // Rows: Armour, ring mail, Food, food rations, Tools, the can; verbs: Knowledge, Drop, Throw, Apply. "Apply the can
        // of grease to..." ticks the longsword (Alpha3) and is confirmed by a tap on its Apply button (GUI 120..160 x
        // 182..214 of the 1386 x 1040 GUI on the 1024 x 768 screen; taps are in screen pixels from the bottom left)
        GameRun run = GameRun.Run(Start("can of grease") + Use(6, 3) + "wait 10\n" + Keys("Alpha3") + "wait 20\n" + "Mouse0 103 622\nwait 20\n");
        // The tap at (103, 622) is Apply's center (140, 198) scaled by 768 / 1040 to (103, 146),
        // then counted up from the bottom: 768 - 146 = 622.
        Assert.Contains("Apply the can of grease to...", run.Output);
        Assert.Contains("You cover the +0 longsword in a layer of grease.", run.Output);
        Assert.True((int)Item(run, "longsword").greased > 0);
    }

    [Fact]
    public void J65_StoringASpellNeedsAKnownSpell()
    {
        // Rows: Armour, ring mail, Food, food rations, Weapons, longsword, the staff; Store Spell lists the known spells
        GameRun run = GameRun.Run(Start("quarterstaff") + Use(7, 5) + "wait 10\n");
        Assert.Contains("Spells\nYou know no spells.", run.Output);
        // With no known spell nothing is stored, so the staff holds no spell.
        Assert.Null(Item(run, "quarterstaff").imbuedSpell);
    }

    // A tutorial's hint, closed by the second Return a while after it shows
    const string Hint = "wait 60\nReturn\nwait 30\nReturn\nwait 20\n";

    [Fact]
    public void J65_AStaffStoresAKnownSpellChargesWhileWieldedAndCastsIt()
    {
        // A wish for levels (its tutorials' OKs, then OK, not "Level up...": the mana to try the spell again); the knight
        // walks right into the newt beside it until it is dead, reads force bolt (its messages closed with Escape), takes
        // off the ring mail (its verbs: Knowledge, Drop, Throw, Take off) and wields the staff (the popup opens on the
        // verb last taken: Wield). The staff, now the first weapon (8th row; verbs: Knowledge, Drop, Throw, Unwield,
        // Store Spell, Bind Gem; its popup opens on Unwield): Store Spell, force bolt, and Try Again (the arrows, Return)
        // while the spell fails. Tab held to rest while the staff charges (the tutorials on resting and hunger closed, and
        // the rest taken up again after the hunger stops it); a newt made with Create Monster; the staff's Cast (its
        // popup opens on Knowledge now), to the right, and Confirm.
        string levels = Wish("level up") + string.Concat(Enumerable.Repeat("wait 20\n" + Keys("Return"), 3)) + "wait 20\n" + Keys("type 2") + "wait 20\n" + Hint;
        string learn = GameOverTests.WizardKnight + levels + string.Concat(Enumerable.Repeat("RightArrow\nwait 8\n", 16)) + "wait 20\n" +
            Wish("quarterstaff") + Wish("blessed force bolt") + Keys("R") + "wait 10\n" + Keys("Alpha1") + "wait 80\n" +
            string.Concat(Enumerable.Repeat(Keys("Escape") + "wait 20\n", 3));
        // Use(2, 3) is row 2, the ring mail, with Take off. The next popup opens on that verb, so
        // Use(9, 0) is the staff's Wield.
        string wield = Use(2, 3) + "wait 40\n" + Use(9, 0) + Hint;
        // Use(8, 1) opens on Unwield, and one step down is Store Spell. Each LeftArrow, LeftArrow,
        // Return reaches Try Again after a failure.
        string store = Use(8, 1) + "wait 10\n" + Keys("Alpha1") + "wait 30\n" +
            string.Concat(Enumerable.Repeat(Keys("LeftArrow", "LeftArrow", "Return") + "wait 30\n", 4));
        string charge = "hold Tab 40\n" + Hint + "hold Tab 2400\n" + Hint + "hold Tab 1200\n" + Hint;
        // Use(8, 4) counts from Knowledge to Cast. Mouse0 868 11 is the bar's Confirm.
        string cast = Keys("PageDown") + "wait 20\n" + Keys("Space", "type newt", "Return", "Return") + "wait 20\n" + Use(8, 4) + "wait 20\n" +
            "hold RightArrow 5\nwait 5\nMouse0 868 11\nwait 60\n";
        GameRun run = GameRun.Run(learn + wield + store + charge + cast);
        Assert.Contains("Store spell in your", run.Output);
        Assert.Contains("force bolt can now be cast from your", run.Output);
        Assert.Contains("(charged with force bolt, wielded in right hand)", run.Output);
        Assert.Contains("Choose a direction.", run.Output);
        Assert.Contains("You bolt the newt.", run.Output);
        dynamic staff = Item(run, "quarterstaff");
        Assert.Equal("force bolt", (string)staff.imbuedSpell.identifiedName);
        Assert.True((float)staff.mana < 10, "the staff's charge is spent");
        dynamic knight = run.Static("Player", "creature");
        Assert.Equal((float)knight.manaMax, (float)knight.mana); // the knight's own mana is not
    }
}
