namespace Program.Tests;

// The dungeon's people: shops, the beggar, Waz and the monsters whose AI calls on the player.
public class PeopleTests
{
    /// <summary>
    /// Each key goes through GameOverTests.Keys, as in PanelTests.
    /// </summary>
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // Wizard mode's Create Monster (PageDown) facing left: the name typed in the field, then the focus from the field
    // past Cancel to Create!. The monster stands 4 units to the left.
    // (A Return first closes a tutorial the step may have brought.) The monster stands 4 units that way.
    internal static string Create(string name, string facing = "LeftArrow") => Keys(facing) + "wait 10\nReturn\nwait 5\n" + Keys("PageDown") +
        "wait 20\n" + Keys("Return", "type " + name, "Return", "LeftArrow", "LeftArrow", "Return") + "wait 20\n";

    /// <summary>
    /// Unlike PanelTests' Repeat, this one adds the newline after each key, and takes the key
    /// first. For example, Repeat("Tab", 2) gives "Tab\nTab\n".
    /// </summary>
    static string Repeat(string key, int n) => string.Concat(Enumerable.Repeat(key + "\n", n));

    // Wizard mode's knight, a few steps left to take up the coins lying there (and close the tutorial that brings)
    internal static readonly string Start = GameOverTests.WizardKnight + Repeat("LeftArrow", 3) + "wait 10\nReturn\nwait 5\n";

    // Walks right through the newts there (each fight's tutorial closed with Return) to the monster made on the right
    static readonly string WalkRight = Repeat("RightArrow", 30) + "wait 10\nReturn\nwait 5\n" + Repeat("RightArrow", 40) +
        "wait 10\nReturn\nwait 5\n";

    /// <summary>
    /// Returns the first creature of that name that AllInRange yields, with no distance compared,
    /// so it is not necessarily the closest. Returns null when none is in range.
    /// </summary>
    internal static dynamic Nearest(GameRun run, string name, float range = 8)
    {
        dynamic player = run.Static("Player", "creature");
        foreach (dynamic c in run.Call("Creature", "AllInRange", player.transform.position, range))
            if ((string)c.monsterType.name == name) return c;
        return null;
    }

    // A quiet place in the wizard's dungeon, looked for after a first run: on the floor of a lit room of the first depths, with
    // no creature within 8 units, no hole within 6, no trap or special wall near; reached by wizard teleports from where
    // Start leaves the knight
    internal static readonly Lazy<string> quiet = new(() =>
    {
        // A whole game is run only to search its map. Lazy runs this once per test process; if the
        // factory fails, every later quiet.Value throws the same exception.
        GameRun run = GameRun.Run(Start);
        dynamic dungeon = run.Static("Dungeon", "instance");
        object here = run.Static("Player", "creature").transform.position;
        var asm = dungeon.GetType().Assembly;
        // Passing true includes inactive components, so walls and traps on levels not yet active
        // count too.
        object[] walls = ((IEnumerable<object>)dungeon.GetComponentsInChildren(asm.GetType("SpecialWalls"), true)).ToArray();
        object[] traps = ((IEnumerable<object>)dungeon.GetComponentsInChildren(asm.GetType("Trap"), true)).ToArray();
        // Only depths 0 to 5 are searched.
        for (int depth = 0; depth <= 5; depth++)
        {
            var holes = new List<float>();
            // The x of each hole up or down is taken as holePos + 2.
            foreach (dynamic r in run.Call("Dungeon", "GetMapLayer", depth).rooms)
                foreach (dynamic h in ((IEnumerable<dynamic>)r.down).Concat((IEnumerable<dynamic>)r.up))
                    if (h != null) holes.Add((int)h.holePos + 2);
            // x moves outward from the start's 1.9 in steps of 1.25, alternating sides: 1.9, 0.65,
            // 3.15, -0.6, 4.4 and so on. At k 79 it reaches 1.9 - 50 = -48.1.
            for (int k = 0; k < 80; k++)
            {
                float x = 1.9f + 1.25f * (k % 2 == 0 ? k / 2 : -(k + 1) / 2);
                // Depths lie 10 units apart in y. The point is built as the same vector type as
                // the player's position, from x, y and z.
                dynamic at = Activator.CreateInstance(here.GetType(), x, 0.5f - 10 * depth, 0f);
                dynamic room = dungeon.RoomAt(at);
                // A special wall or trap rules the point out only within 5 in y of this depth, and
                // only within 12 of its x + 6.
                if (room == null || !(bool)room.IsLit() || holes.Any(h => Math.Abs(h - x) < 6) || run.Call("Creature", "AllInRange", at, 8f).Length > 0 ||
                    walls.Concat(traps).Any(w => Math.Abs((float)((dynamic)w).transform.position.y - (-10 * depth)) < 5 &&
                        Math.Abs((float)((dynamic)w).transform.position.x + 6 - x) < 12))
                    continue;
                // The result is the key input that teleports there, not the place itself.
                return PlacesTests.GoTo(x, depth, 1.9f);
            }
        }
        // Assert.Fail throws, so the return after it is never reached.
        Assert.Fail("a quiet place in the first depths");
        return null;
    });

    // Waz, made next to a knight, then a step towards him: he speaks, and the answer is typed (counted from the last).
    static GameRun MeetWaz(string answer) =>
        GameRun.Run(Start + Create("Waz") + Keys("LeftArrow") + "wait 30\n" + Keys("type " + answer) + "wait 30\n");

    [Fact]
    public void J23_WazStopsTheTrespasserAndTurnsHostileOnNo()
    {
        // "3", counted from the last answer, is the refusal that turns Waz hostile.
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
        // The open menu is compared by its name.
        Assert.Equal(menu, run.Static("UI", "menu").ToString());
        Assert.True((bool)run.Static("Player", "waz").peace.On());
    }

    // The monster AI's calls on the player (AIHints.peacefulPlayerFunction and playerInteractFunction, sent by name)

    [Fact]
    public void AI_TouchSpiderWeb_TheHiddenSpiderAttacksWhoWalksIntoItsWeb()
    {
        // The ten steps past the walk take the knight into the web the spider lies hidden in.
        GameRun run = GameRun.Run(Start + Create("giant spider", "RightArrow") + WalkRight + Repeat("RightArrow", 10) + "wait 40\n");
        dynamic spider = Nearest(run, "giant spider");
        Assert.True((bool)spider.peace.Off());
        Assert.Equal("knight", (string)spider.targetCreature.monsterType.name);
        Assert.Contains("The giant spider bites you.", run.Output);
    }

    [Fact]
    public void AI_WanderAroundPeacefully_ThePeacefulGnomeSetsOffSomewhere()
    {
        // Resting (Tab held) lets the time pass; Return closes the tutorials the newts' bites bring
        GameRun run = GameRun.Run(Start + Create("gnome") + string.Concat(Enumerable.Repeat(Repeat("Tab", 50) + "wait 5\nReturn\nwait 5\n", 3)) + "wait 30\n");
        dynamic gnome = Nearest(run, "gnome");
        Assert.True((bool)gnome.peace.On());
        // A non-zero x means the gnome has chosen a destination.
        Assert.NotEqual(0f, (float)gnome.targetLocation.x);
    }

    [Fact]
    public void AI_DemandRetreat_TheSoldierWarnsThePlayerAway()
    {
        GameRun run = GameRun.Run(Start + Create("soldier") + Repeat("LeftArrow", 3) + Repeat("Tab", 30) + "wait 30\n");
        Assert.Contains("\"Back off weakling. None shall enter Fort Ludios during the emergency.\" says the soldier.", run.Output);
        // The "warn" tag counts the warnings given. It defaults to 0 when the tag is missing.
        Assert.Equal(1, (int)Nearest(run, "soldier").TagInt("warn", 0));
    }

    [Fact]
    public void AI_DoGnomeKing_TheKingBefriendsAPlayerWhoSparedHisPeople()
    {
        // Past him and a step back, P beside him, the second in "Interact with what?" (after the pet), then Yes
        GameRun run = GameRun.Run(Start + Create("gnome king", "RightArrow") + WalkRight + "wait 20\n" + Repeat("LeftArrow", 15) + "wait 10\n" + Keys("P") + "wait 10\n" +
            Keys("Alpha2") + "wait 10\n" + Keys("type 1") + "wait 20\n");
        Assert.Contains("You are a friend to my people.", run.Output);
        Assert.True((bool)run.Static("Dungeon", "instance").gnomishMines.ruledByPlayer);
    }

    [Fact]
    public void AI_DoLeprechaunKing_TheKingAsksAStrangerToBeKind()
    {
        // The quiet place keeps other creatures and hazards from interrupting the king's approach.
        GameRun run = GameRun.Run(Start + quiet.Value + Create("leprechaun king") + Repeat("LeftArrow", 6) + Repeat("Tab", 10) + "wait 30\n");
        Assert.Contains("The leprechaun king\nI don't know you. Please be kind to my people.", run.LastScreen);
    }

    // Wizard mode's wish (Insert): the wish typed in the field, then the focus to Wish!
    internal static string Wish(string what) => Keys("Insert") + "wait 20\n" + Keys("Return", "type " + what, "Return", "LeftArrow", "Return") + "wait 20\n";

    // J69 shops. The general store nearest the start (a Shop special wall the generation placed), reached by wizard
    // teleports to a little right of its middle, near enough the keeper (who stands 3.5 right of it) to deal with him; then F.
    static readonly string ToTheShopkeeper = ShopPlace(2);
    /// <summary>
    /// right is measured from the shop wall's x. 1.9 is the knight's x where Start leaves him.
    /// </summary>
    static string ShopPlace(float right)
    {
        var (x, depth) = PlacesTests.Find("Shop");
        return PlacesTests.GoTo(x + right, depth, 1.9f); // from where Start leaves the knight
    }
    static readonly string Shop = Start + ToTheShopkeeper + Keys("F") + "wait 20\n";

    // With 1000 coins wished for by the keeper
    static readonly string RichShop = Start + ToTheShopkeeper + Wish("1000 coins") + Keys("F") + "wait 20\n";

    // G: the goods that lie near, the second row (after a ring mail), a tap on Pick up (below the list's two rows), Return to
    // the tutorial that brings
    static readonly string PickUpTheSecond = Keys("G") + "wait 20\n" + Keys("Alpha2") + "wait 10\nMouse0 109 662\nwait 20\nReturn\nwait 10\n";

    // A little nearer the shop's middle (by the goods), the shortsword picked up, and out of the shop to the left:
    // "You owe me 14."
    static readonly string Unpaid = Start + ShopPlace(1) + PickUpTheSecond + "hold LeftArrow 120\nwait 30\n";

    /// <summary>
    /// The keeper must be within 15 units. Otherwise Nearest gives null and calling Shop() on it
    /// throws.
    /// </summary>
    static dynamic TheShop(GameRun run) => Shopkeeper(run).Shop();

    // "Sell" (the second answer from the last), the first row (the food rations), a tap on the list's Sell button
    static readonly string Sell = Shop + Keys("type 2") + "wait 20\n" + Keys("Alpha1") + "wait 10\n" + "Mouse0 100 687\nwait 20\n";

    // Then F again, "Buy", the fifth row (the shortsword, after the goods and the food rations just sold), a tap on Buy
    static readonly string Buy = Sell + Keys("F") + "wait 20\n" + Keys("type 1") + "wait 20\n" + Keys("Alpha5") + "wait 10\n" + "Mouse0 97 527\nwait 20\n";

    /// <summary>
    /// A range of 15 rather than 8 reaches a keeper standing 3.5 right of the shop while the knight
    /// is elsewhere in it.
    /// </summary>
    static dynamic Shopkeeper(GameRun run) => Nearest(run, "shopkeeper", 15);

    /// <summary>
    /// identifiedName gives the true name whether or not the item is identified, so these checks do
    /// not depend on identification.
    /// </summary>
    static List<string> Inventory(dynamic c)
    {
        var names = new List<string>();
        foreach (dynamic it in c.inventory.items) names.Add((string)it.type.identifiedName);
        return names;
    }

    [Fact]
    public void J69_TheShopkeeperBuysWhatThePlayerSells()
    {
        GameRun run = GameRun.Run(Sell);
        Assert.Contains("\"Welcome to Izchak's General Store\"", run.Output);
        Assert.Contains("\"Are you here for services, to sell, or to buy?\"", run.Output);
        // The food rations sell for 56.
        Assert.Contains("\"Thank-you. Here are 56 coins.\"", run.LastScreen);
        dynamic player = run.Static("Player", "creature");
        Assert.Equal(30 + 56, (int)player.inventory.TotalCoins()); // and the 30 found on the way
        Assert.DoesNotContain("food ration", Inventory(player));
        // The keeper starts with 500 coins, and the 56 paid come out of them.
        Assert.Equal(500 - 56, (int)Shopkeeper(run).inventory.TotalCoins());
    }

    [Fact]
    public void J69_BuyingTakesTheGoodsAndTheCoins()
    {
        GameRun run = GameRun.Run(Buy);
        Assert.Contains("That cost you 14 coins.", run.LastScreen);
        dynamic player = run.Static("Player", "creature");
        // The coins found on the way, plus the sale, less the shortsword's 14.
        Assert.Equal(30 + 56 - 14, (int)player.inventory.TotalCoins());
        Assert.Contains("shortsword", Inventory(player));
        // Once paid for, goods no longer belong to the shop.
        foreach (dynamic it in player.inventory.items) Assert.Null(it.shopOwner);
    }

    [Fact]
    public void J69_TheShopIdentifiesAnItemForItsFee()
    {
        // Buy the shortsword (the fourth row), then Services, "Identify an item" (the first row), the shortsword
        GameRun run = GameRun.Run(RichShop + Keys("type 1") + "wait 20\n" + Keys("Alpha4") + "wait 10\nMouse0 97 567\nwait 20\n" +
            Keys("F") + "wait 20\n" + Keys("type 3") + "wait 20\n" + Keys("Alpha1") + "wait 20\n" + Keys("Alpha1") + "wait 20\n");
        Assert.Contains("\"How can I be of service?\"", run.Output);
        Assert.Contains("Identify an item", run.Output);
        Assert.Contains("That cost you 200 coins.", run.LastScreen);
        Assert.Contains("That is a +0 shortsword!", run.LastScreen);
        dynamic player = run.Static("Player", "creature");
        // 1030 is the 30 found plus the 1000 wished for. Then the shortsword's 14 and the 200 fee.
        Assert.Equal(1030 - 14 - 200, (int)player.inventory.TotalCoins());
        foreach (dynamic it in player.inventory.items)
            if ((string)it.type.identifiedName == "shortsword") Assert.True((bool)it.enchantmentKnown);
    }

    [Fact]
    public void J69_TheShopBlessesTheChosenItems()
    {
        // Services, Blessing (the second row), the ring mail (the first row), a tap on Bless
        GameRun run = GameRun.Run(RichShop + Keys("type 3") + "wait 20\n" + Keys("Alpha2") + "wait 20\n" + Keys("Alpha1") + "wait 20\nMouse0 103 582\nwait 20\n");
        Assert.Contains("The blessed +3 ring mail is surrounded by a golden glow.", run.LastScreen);
        Assert.Contains("That cost you 100 coins.", run.LastScreen);
        // Only the blessing's 100 is spent here; nothing is bought.
        Assert.Equal(1030 - 100, (int)run.Static("Player", "creature").inventory.TotalCoins());
    }

    [Fact]
    public void J69_RunningOffWithUnpaidGoodsIsTheftAndTheKeeperDemandsPayment()
    {
        // "Run!", then resting (Tab) while the keeper comes
        GameRun run = GameRun.Run(Unpaid + Keys("type 2") + "wait 20\n" + Repeat("Tab", 40) + "wait 30\n");
        Assert.Contains("\"You owe me 14.\"", run.Output);
        Assert.Contains("[Return Items]", run.Output);
        Assert.Contains("\"Pay me 200 gold, or die!", run.LastScreen);
        dynamic shop = TheShop(run);
        // A debt is kept as negative store credit: the unpaid shortsword's 14.
        Assert.Equal(-14, (int)shop.storeCredit);
        Assert.True((bool)shop.shopKeeper.peace.Off());
        dynamic player = run.Static("Player", "creature");
        Assert.Contains("shortsword", Inventory(player));
        foreach (dynamic it in player.inventory.items) Assert.Null(it.shopOwner);
    }

    // Prices: the shop sells dearer than it buys back (its margin, from the customer's charisma, on the item's cost both
    // ways): a shortsword bought (Buy, the fourth row, after two ring mails and a longsword) and sold back (Sell, the second
    // row, after the food rations)
    [Fact]
    public void J69_TheShopBuysBackForLessThanItSellsFor()
    {
        GameRun run = GameRun.Run(Shop + Keys("type 1") + "wait 20\n" + Keys("Alpha4") + "wait 10\nMouse0 97 567\nwait 20\n" +
            Keys("F") + "wait 20\n" + Keys("type 2") + "wait 20\n" + Keys("Alpha2") + "wait 10\nMouse0 100 647\nwait 20\n");
        Assert.Contains("That cost you 14 coins.", run.Output);
        Assert.Contains("\"Thank-you. Here are 6 coins.\"", run.LastScreen);
        Assert.Equal(30 - 14 + 6, (int)run.Static("Player", "creature").inventory.TotalCoins());
        Assert.Equal(500 + 14 - 6, (int)Shopkeeper(run).inventory.TotalCoins());
        // A buy and a sale paid in coins leave no credit either way.
        Assert.Equal(0, (int)TheShop(run).storeCredit);
        Assert.DoesNotContain("shortsword", Inventory(run.Static("Player", "creature")));
    }

    // The shop's fee elsewhere: a little nearer the shop's middle (by the goods, too far from the keeper to deal with him),
    // G: the goods that lie near, the shortsword (the second row, after a ring mail), a tap on Pick up (below the list's
    // two rows), Return to the tutorial that brings; then the unpaid shortsword thrown (T, the second row, after the
    // longsword; its weapon skill tutorial closed with Escape) to the left, away from the keeper, and Confirm: its price
    // is charged
    static readonly string Thrown = Start + ShopPlace(1) + PickUpTheSecond + Keys("T") + "wait 10\n" + Keys("Alpha2") + "wait 20\n" +
        Keys("Escape") + "wait 20\nhold LeftArrow 5\nwait 5\nMouse0 868 11\nwait 60\n";

    [Fact]
    public void J69_AThrownUnpaidItemIsChargedAsDamagedGoods()
    {
        GameRun run = GameRun.Run(Thrown);
        Assert.Contains("Damaged goods! That will be 14 coins.", run.LastScreen);
        dynamic shop = TheShop(run);
        Assert.Equal(-14, (int)shop.storeCredit);
        // Unlike running off with the goods, a thrown item is charged and the keeper stays
        // peaceful.
        Assert.True((bool)shop.shopKeeper.peace.On());
        Assert.DoesNotContain("shortsword", Inventory(run.Static("Player", "creature")));
        // No coins are taken; the 14 is owed as credit instead.
        Assert.Equal(30, (int)run.Static("Player", "creature").inventory.TotalCoins());
    }

    // The shop's stock grows by what it buys: with a shelf freed (the shortsword bought: Buy, the fourth row, a tap on Buy),
    // the item wished for and sold to the keeper (Sell, the second row, after the food rations; a tap on Sell below the three
    // rows) goes on that shelf as the shop's; a step left, and it is picked up (the second row, after a ring mail) unpaid.
    // Then used: read (R, the first row), or zapped (Z, the first row; a wand of create monster) and Confirm
    [Theory]
    [InlineData("blessed force bolt", "R\nwait 10\nAlpha1\nwait 30\n", "The library fee is 103 coins, thanks.\nYou begin reading the red spellbook.", 6, 103)]
    [InlineData("+2 balsa", "Z\nwait 10\nAlpha1\nwait 20\nMouse0 868 11\nwait 60\n", "The usage fee will be 55 coins.\nYou summon a newt.", 2, 55)]
    public void J69_UsingTheShopsSpellbookOrWandCostsAFee(string wish, string use, string message, int sold, int fee)
    {
        // sold is what the keeper pays for the wished item: 6 for the spellbook, 2 for the wand.
        // It lands on the shelf the shortsword freed.
        GameRun run = GameRun.Run(Start + ToTheShopkeeper + Wish(wish) + Keys("F") + "wait 20\n" + Keys("type 1") + "wait 20\n" + Keys("Alpha4") +
            "wait 10\nMouse0 97 567\nwait 20\n" + Keys("F") + "wait 20\n" + Keys("type 2") + "wait 20\n" + Keys("Alpha2") + "wait 10\nMouse0 100 607\nwait 20\n" +
            "hold LeftArrow 3\nwait 20\n" + PickUpTheSecond + use);
        Assert.Contains(message, run.Output);
        dynamic shop = TheShop(run);
        Assert.Equal(-fee, (int)shop.storeCredit);
        Assert.True((bool)shop.shopKeeper.peace.On());
        dynamic player = run.Static("Player", "creature");
        Assert.Equal(30 - 14 + sold, (int)player.inventory.TotalCoins());
        foreach (dynamic it in player.inventory.items)
            if (it.type.category.ToString() is "Spellbook" or "Wand") Assert.NotNull(it.shopOwner);
    }

    // A shop whose keeper is gone: the knight, with a +200 longsword (the wizard's wish, wielded in place of his own: U, the
    // second and third rows, OK; the weapon tutorial closed), runs off with the shortsword (slower, laden) and won't pay the
    // keeper who comes after him ("I don't have it!": "Too bad! Die, pauper!"); she dies at his first blow. The tutorials and
    // the level-up closed, F in the shop
    [Fact]
    public void J69_AShopWhoseKeeperIsDeadSeemsAbandoned()
    {
        GameRun run = GameRun.Run(Start + ShopPlace(1) + Wish("+200 longsword") + Keys("U") + "wait 20\n" + Keys("Alpha2", "Alpha3") + "Mouse0 95 622\nwait 60\nReturn\nwait 10\n" +
            PickUpTheSecond + "hold LeftArrow 120\nwait 30\n" + Keys("type 2") + "wait 20\n" + Repeat("Tab", 40) + "wait 10\n" + Keys("type 1") + "wait 20\n" +
            Repeat("RightArrow\nRightArrow\nRightArrow\nwait 10", 15) + "wait 40\n" + Repeat("Return\nwait 30", 5) + Keys("F") + "wait 30\n");
        Assert.Contains("\"Too bad! Die, pauper!\"\nYou hit Izchak.\nYou kill her.", run.Output);
        Assert.Contains("The store seems abandoned.", run.LastScreen);
        // The shop is looked up by its special wall rather than through its keeper, who is dead
        // here.
        dynamic shop = PlacesTests.SpecialWall(run, "Shop", PlacesTests.Find("Shop").depth);
        Assert.True((bool)shop.shopKeeper.IsDead());
        Assert.False((bool)shop.ShopKeeperPresent());
    }

    // Credit: a debt to the shop (the thrown shortsword's 14) is told at the counter (a few steps right, by the keeper) and
    // taken first from what the shop pays for goods sold to it: Sell, the food rations (the only row), a tap on Sell: 56,
    // less the 14 owed
    [Fact]
    public void J69_ADebtToTheShopIsTakenFromWhatItPaysForGoods()
    {
        GameRun run = GameRun.Run(Thrown + "hold RightArrow 10\nwait 10\n" + Keys("F") + "wait 20\n" + Keys("type 2") + "wait 20\n" + Keys("Alpha1") + "wait 10\nMouse0 100 687\nwait 20\n");
        Assert.Contains("\"Are you here for services, to sell, or to buy? You still owe me 14 coins.\"", run.Output);
        // 56 for the food rations, less the 14 owed, gives 42.
        Assert.Contains("\"You have cleared your debt.\"\n\"Thank-you. Here are 42 coins.\"", run.Output);
        Assert.Equal(0, (int)TheShop(run).storeCredit);
        Assert.Equal(30 + 42, (int)run.Static("Player", "creature").inventory.TotalCoins());
        // The keeper pays out only the 42, not the full 56.
        Assert.Equal(500 - 42, (int)Shopkeeper(run).inventory.TotalCoins());
    }

    // What counts as theft: paying for what is taken is not, running off with it is
    [Theory]
    [InlineData("1", 0, true)]
    [InlineData("2", -14, false)]
    public void J69_PayingForTakenGoodsIsNotTheft(string answer, int credit, bool peaceful)
    {
        // "1" pays for the shortsword; "2" runs off with it.
        GameRun run = GameRun.Run(Unpaid + Keys("type " + answer) + "wait 20\n");
        dynamic shop = TheShop(run);
        Assert.Equal(credit, (int)shop.storeCredit);
        Assert.Equal(peaceful, (bool)shop.shopKeeper.peace.On());
        // Paying takes the shortsword's 14 from the 30 found on the way; running keeps all 30.
        Assert.Equal(peaceful ? 30 - 14 : 30, (int)run.Static("Player", "creature").inventory.TotalCoins()); // the 30 found on the way
    }

    // J71: at a quiet place, a leprechaun made to the left; the knight
    // fights it (a step left, V), each round then taking the answer typed (counted from the last: 1 Have Mercy, 2 Kill!)
    // to the dialog when it has come, and Return to a tutorial
    static GameRun BeatTheLeprechaun(string answer) => GameRun.Run(Start + quiet.Value + Create("leprechaun") + Fight(answer, 8, 16) + "wait 20\n");

    // The rounds of that fight, each waiting so many frames after V
    static string Fight(string answer, int wait, int rounds) =>
        string.Concat(Enumerable.Repeat($"LeftArrow\nV\nwait {wait}\ntype {answer}\nwait 2\nReturn\nwait 3\n", rounds));

    // Items lying near the creature (Inventory.AllInRange, outside any shop)
    static List<string> ItemsNear(dynamic c, float range)
    {
        // AllInRange is looked up by its exact parameter types (Creature, float, bool, Shop), then
        // called with false and no shop.
        var asm = ((object)c).GetType().Assembly;
        var inv = (dynamic)asm.GetType("Inventory").GetMethod("AllInRange", new[] { asm.GetType("Creature"), typeof(float), typeof(bool), asm.GetType("Shop") })
            .Invoke(null, new object[] { c, range, false, null });
        var names = new List<string>();
        // Each entry reads as count then name, as in "50 coin".
        foreach (dynamic it in inv.items) names.Add((int)it.count + " " + (string)it.type.identifiedName);
        return names;
    }

    [Theory]
    [InlineData("1")]
    [InlineData("2")]
    public void J71_TheBeatenLeprechaunBegsForItsLife(string answer)
    {
        GameRun run = BeatTheLeprechaun(answer);
        // The begging dialog opens with Kill! in focus.
        Assert.Contains("A leprechaun\n\"Please don't kill me! I'll give you my pot of gold!\"\n[Have Mercy]  >[Kill!]<", run.Output);
        bool mercy = answer == "1";
        Assert.Equal(mercy, run.Output.Contains("\"Thank you!\"\nThe leprechaun disappears."));
        dynamic player = run.Static("Player", "creature");
        dynamic leprechaun = Nearest(run, "leprechaun");
        // A spared leprechaun disappears, so Nearest finds nothing.
        if (mercy) Assert.Null(leprechaun); // gone
        else Assert.True((bool)leprechaun.IsDead());
        // The mercy-Leprechaun tag counts the leprechauns spared.
        Assert.Equal(mercy ? 1 : 0, (int)player.TagInt("mercy-Leprechaun", 0));
        // the pot of gold (50 coins, and 5 more a depth) dropped by the knight on mercy, used up on a kill
        Assert.Equal(mercy, ItemsNear(player, 3).Contains("50 coin"));
    }

    // J71: at the quiet place, health wished for (35 hp, so that three fights leave the knight standing), then three
    // leprechauns, one after another, each fought until it begs and spared (as above, with more frames for it to strike back
    // in each round); the leprechaun king made there comes over to the knight: "New Boots" (typed, the first from the last)
    // lists the boot types, and the second row, the iron shoes, is taken
    [Fact]
    public void J71_TheLeprechaunKingMakesNewBootsForWhoSparedThreeOfHisPeople()
    {
        // Each leprechaun gets 20 rounds of 15 frames. The extra health keeps the knight standing
        // through all three fights.
        GameRun run = GameRun.Run(Start + quiet.Value + Wish("35 hp") + string.Concat(Enumerable.Repeat(Create("leprechaun") + Fight("1", 15, 20), 3)) +
            Create("leprechaun king") + Keys("LeftArrow", "LeftArrow", "LeftArrow") + "wait 30\n" + Keys("type 1") + "wait 20\n" + Keys("Alpha2") + "wait 20\n");
        dynamic player = run.Static("Player", "creature");
        // Three spared leprechauns are what the king's gift depends on.
        Assert.Equal(3, (int)player.TagInt("mercy-Leprechaun", 0));
        Assert.Contains("You're the one who has been saving my people!", run.Output);
        Assert.Contains("New Shoes\nChoose your new shoes...\nboots\n[Boots]\niron shoes\n[Boots]\n[Cancel]", run.Output);
        Assert.Contains("The leprechaun king\nA pair of iron shoes appears and the leprechaun king disappears.", run.LastScreen);
        // The shoes are left lying near the knight, not put in his inventory.
        Assert.Contains("1 iron shoes", ItemsNear(player, 5));
    }
}
