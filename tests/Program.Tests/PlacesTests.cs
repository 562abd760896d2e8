namespace Program.Tests;

// The dungeon's places (features, the demo depth limit, the win).
public class PlacesTests
{
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // The tutorials' hints that come up on the way, closed with Return (which does nothing when there is none)
    static readonly string Hints = Keys("Return", "Return");

    // The wizard's start, with the hints on arrival closed
    static readonly string Start = GameOverTests.WizardKnight + Hints;

    // Wizard mode's wish (Insert): an empty first try asks again ("You want nothing?"), then the item's name and Wish!
    internal static string Wish(string item) => Keys("Insert") + "wait 20\n" + Keys("Return", "type " + item, "Return", "Return") + "wait 20\n";

    // Up the ladder from the first room to the start room: the way out
    static readonly string ClimbOut = string.Concat(Enumerable.Repeat("hold UpArrow 30\n" + Hints, 6));

    // Wizard mode's teleport (J): the cursor goes down (and across) with the held arrows, a tap on the bar's Confirm
    // button; the tutorials that follow closed with Return
    const string Confirm = "Mouse0 868 15\n"; // the Confirm button of the mobile button bar
    /// <summary>
    /// J opens the teleport, the held moves place the cursor, and Confirm is tapped. Two rounds of
    /// Hints close the tutorials that follow.
    /// </summary>
    static string Teleport(string moves) => "J\nwait 5\n" + moves + "wait 5\n" + Confirm + "wait 40\n" + Hints + Hints;

    // The wizard's dungeon (the same at each start), looked at in a first run; with the full dungeon bought, another
    static readonly Lazy<GameRun> layout = new(() => GameRun.Run(GameOverTests.WizardKnight));
    /// <summary>
    /// This run is played once, on first use, with the full dungeon bought, and shared like layout.
    /// </summary>
    static readonly Lazy<GameRun> layoutPaid = new(() => GameRun.Run(PaidWizardKnight, paidFor: "fulldungeon"));

    // With the full dungeon the main menu has two buttons more (Guild Hall, News) before Options, and Options one more
    // after Game: the wizard's start, up to Options > Game
    static string PaidWizardKnight => "wait 5\n" + Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return",
        "UpArrow", "UpArrow", "UpArrow", "UpArrow", "Return") + GameOverTests.WizardKnight[("wait 5\n" +
        Keys("DownArrow", "DownArrow", "DownArrow", "Return", "UpArrow", "UpArrow", "Return")).Length..];

    // The special wall of the type nearest the start in the first depth that has one (up to maxDepth: the free dungeon's
    // last): its middle and depth, or depth int.MaxValue
    static (float x, int depth) Search(string type, Func<dynamic, bool> which, bool paid, int maxDepth)
    {
        // Reading Value plays the layout run once, on first use, and every test that reads it
        // shares that run.
        object dungeon = (paid ? layoutPaid : layout).Value.Static("Dungeon", "instance");
        (float x, int depth) found = (0, int.MaxValue);
        foreach (dynamic sw in ((dynamic)dungeon).GetComponentsInChildren(dungeon.GetType().Assembly.GetType("SpecialWalls"), true))
            if (((object)sw).GetType().Name == type && (which == null || which(sw)) && (int)sw.room.depth <= maxDepth && ((int)sw.room.depth < found.depth || (int)sw.room.depth == found.depth &&
                Math.Abs((float)sw.Center().x - 2) < Math.Abs(found.x - 2)))
                found = ((float)sw.Center().x, (int)sw.room.depth);
        return found;
    }

    internal static (float x, int depth) Find(string type, Func<dynamic, bool> which = null, bool paid = false)
    {
        // The free dungeon ends at depth 8, so a find deeper than that fails the assert below.
        var found = Search(type, which, paid, 8);
        Assert.True(found.depth <= 8, $"a {type} in the free dungeon (depths 0-8) of the wizard's dungeon");
        return found;
    }

    // The way to a special wall of the type: in the free dungeon of the wizard's dungeon if it has one, else in the
    // whole dungeon of the wizard's start with the full dungeon bought; dx from its middle. The keys from the start (with
    // what is done before going), the product the run needs bought, and the place's depth
    internal static (string keys, string paidFor, int depth) Place(string type, string before = "", Func<dynamic, bool> which = null, float dx = 0)
    {
        // The full dungeon is bought only when the free dungeon, searched to depth 8, has no wall
        // of the type.
        bool paid = Search(type, which, false, 8).depth > 8;
        // The paid search stops one short of int.MaxValue. That keeps the not-found depth,
        // int.MaxValue, from ever being a real find, so the assert below can tell the two apart.
        var (x, depth) = Search(type, which, paid, paid ? int.MaxValue - 1 : 8);
        Assert.True(depth < int.MaxValue, $"a {type} in the wizard's dungeon");
        string start = (paid ? PaidWizardKnight : GameOverTests.WizardKnight) + Hints + before;
        // start, including before, is passed on so the measuring run in GoToExactly plays the same
        // keys as the real run.
        return (start + GoToExactly(start, x + dx, depth, paid), paid ? "fulldungeon" : null, depth);
    }

    // From the first room (at x 2, or from) to the place by wizard teleports: 30 feet down each (the farthest a teleport goes),
    // then down to the depth and across to x, at the cursor's speed (and a little more on its first move)
    internal static string GoTo(float x, int depth, float from = 2)
    {
        string keys = "";
        // Each full teleport holds DownArrow 60 to go 30 feet, which is three depths. The loop
        // leaves depth at the remainder, 0 to 2, for the last teleport. For depth 8 that is two
        // full teleports, then one more of 2 depths.
        for (; depth >= 3; depth -= 3) keys += Teleport("hold DownArrow 60\n");
        // The cursor moves 1.25 per held step after a longer first move, and a depth is 10 feet
        // down, so 0.6 and 0.65 come off before dividing. For depth 2 that is (20 - 1.25) / 1.25 =
        // 15 steps held. Depth 0 holds nothing.
        int down = depth > 0 ? (int)Math.Round((depth * 10 - 0.6 - 0.65) / 1.25) : 0;
        // Moving across after a move down takes 1.3 off, and moving across alone takes 0.65 off.
        // For 10 feet across after a move down: (10 - 1.3) / 1.25 = 6.96, so 7 steps are held.
        // With no move down: (10 - 0.65) / 1.25 = 7.48, also 7. A result of 0 or less holds
        // nothing.
        int across = (int)Math.Round((Math.Abs(x - from) - (down > 0 ? 1.3 : 0.65)) / 1.25);
        string moves = (down > 0 ? $"hold DownArrow {down}\n" : "") + (across > 0 ? $"hold {(x > from ? "RightArrow" : "LeftArrow")} {across}\n" : "");
        // When nothing is left to move, no last teleport is made, so J is never pressed for an
        // empty move.
        return keys + (moves != "" ? Teleport(moves) : "");
    }

    // To the top of the ladder down nearest the start on depth 8, the free dungeon's last, and down the ladder towards
    // depth 9 (after picking up what lies there, the pick-up tutorial closed, and a step to take hold of the ladder)
    internal static string DownToTheFourthTier(bool paid = false)
    {
        int hole = int.MaxValue;
        foreach (dynamic r in (paid ? layoutPaid : layout).Value.Call("Dungeon", "GetMapLayer", 8).rooms)
            foreach (dynamic h in r.down)
                if (h != null && Math.Abs((int)h.holePos - 2) < Math.Abs(hole - 2)) hole = (int)h.holePos;
        string start = (paid ? PaidWizardKnight : GameOverTests.WizardKnight) + Hints;
        // G picks up what lies at the hole, LeftArrow is the step onto the ladder, and holding
        // DownArrow for 80 climbs down towards depth 9.
        return start + GoToExactly(start, hole + 2, 8, paid) + "G\nwait 40\n" + Hints + "LeftArrow\nhold DownArrow 80\nwait 30\n"; // the hole's middle: Room.holePosOffset on
    }

    // GoTo, and where a first run of it lands away from x (the cursor stops at times), a teleport across from there
    internal static string GoToExactly(string start, float x, int depth, bool paid = false)
    {
        // This plays the whole run once more only to read where the player lands. start must hold
        // every key the real run sends before GoTo, or the measured spot is not the one the real
        // run reaches.
        float landed = (float)GameRun.Run(start + GoTo(x, depth), paidFor: paid ? "fulldungeon" : null).Static("Player", "creature").transform.position.x;
        // The correction moves only across (depth 0) from where the first run landed. A landing
        // within 0.5 of x is left as it is.
        return GoTo(x, depth) + (Math.Abs(landed - x) > 0.5f ? GoTo(x, 0, landed) : "");
    }

    [Fact]
    public void J02_EveryDepthBelowABranchsTopHasALadderUpToTheDepthAbove()
    {
        // Three dungeons: the wizard's, free and with the full dungeon bought, and a new knight's with it bought
        foreach (GameRun run in new[] { layout.Value, layoutPaid.Value, GameRun.Run(NewGameTests.NewKnight, paidFor: "fulldungeon") })
        {
            var rooms = new List<(string branch, int depth, bool up)>();
            for (int d = 0; d < (int)run.Static("Dungeon", "instance").mapHeight; d++)
                foreach (dynamic r in run.Call("Dungeon", "GetMapLayer", d).rooms)
                    rooms.Add(((string)r.branch.ToString(), d, (bool)(r.up[0] != null)));
            foreach (var branch in rooms.GroupBy(r => r.branch))
                foreach (var depth in branch.GroupBy(r => r.depth).Skip(1))
                    Assert.True(depth.Any(r => r.up), $"a ladder up from {branch.Key} depth {depth.Key}, seed {run.Static("Dungeon", "instance").seed}");
        }
    }

    [Fact]
    public void J27_GoingPastTheFreeDungeonPutsThePlayerBackUpAndAsksToUpgrade()
    {
        // Down the ladder from depth 8 (the third tier, free) towards depth 9; the tutorial closed, then Back
        GameRun run = GameRun.Run(DownToTheFourthTier() + Keys("Return") + "wait 20\n" + Keys("DownArrow", "Return") + "wait 20\n");
        Assert.Contains("End of Free Dungeon  \"Hi, I'm Miteren.\nI hope you've enjoyed getting this far!", run.Output);
        Assert.DoesNotContain("End of Free Dungeon", run.LastScreen);
        // A mode of None means no dialog is left open after Back.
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
        // The saved game's depth of 9 shows the way down past depth 8 was taken.
        Assert.Equal(9, (int)games[0].depth);
        // The same save where the purchase is gone (its "WHO..." flag taken out of the player's settings): Continue opens
        // "End of Free Dungeon" instead of the game
        string prefs = Path.Combine(run.DataDir, "PlayerPrefs.txt");
        // Every line of PlayerPrefs.txt must have a second tab-separated field, or Split(...)[1]
        // throws. Only lines whose second field starts with "WHO" are dropped.
        File.WriteAllLines(prefs, File.ReadAllLines(prefs).Where(line => !line.Split('\t')[1].StartsWith("WHO")));
        // No paidFor is given here, so the second run sees only the edited settings in the same
        // data folder. DownArrow and Return pick Continue.
        GameRun loaded = GameRun.Run("wait 5\nDownArrow\nwait 3\nReturn\nwait 60\n", run.DataDir);
        Assert.Contains("End of Free Dungeon", loaded.LastScreen);
        Assert.Equal("PayToProceed", loaded.Static("UI", "menu").ToString());
        Assert.Equal(9, (int)loaded.Call("Dungeon", "SavedGames")[0].depth); // kept, for when it is bought again
    }

    [Fact]
    public void J27_TheFreeDungeonsLastTierIsDepthEightEnteredFromAbove()
    {
        // Wizard teleports to depth 5 (the second tier), then 30 feet down in one teleport, to depth 8: the section change
        // reads depth 8 (tier 2 of demoEndDepth / 3 = 3) and lets the player stay
        GameRun run = GameRun.Run(Start + GoTo(2, 5) + Teleport("hold DownArrow 60\n"));
        // Only the text from the last "Choose your destination." onwards, the final teleport's
        // arrival, is checked. The tier hint must show there, not on the way to depth 5.
        string arrival = run.Output[run.Output.LastIndexOf("Choose your destination.")..];
        Assert.Contains("In the More section of your Character Sheet, there is a map.", arrival); // the tier 2 hint: the check ran here
        Assert.DoesNotContain("End of Free Dungeon", run.Output);
        Assert.Equal("None", run.Static("UI", "mode").ToString());
        dynamic position = run.Static("Player", "creature").transform.position;
        Assert.Equal(8, (int)run.Static("Dungeon", "instance").RoomAt(position).depth);
    }

    const string SaveAndQuit = "Escape\nwait 10\nDownArrow\nwait 3\nReturn\nwait 30\n";

    [Fact]
    public void J40_ClimbingOutWithTheAmuletOfZawWins()
    {
        // The knight wishes for the amulet and climbs out; the win text is clicked away; Score
        GameRun run = GameRun.Run(Start + Wish("Amulet of Zaw") + Hints + ClimbOut +
            "wait 250\nMouse0\nwait 100\n" + Keys("type 3") + "wait 20\n");
        Assert.Contains("Waz the Cheater has escaped the dungeon with the Amulet of Zaw!", run.Output);
        Assert.DoesNotContain("Exception", run.Errors); // the carried amulet rose, its light brightening, until used up
        Assert.Contains("Do you want your possessions identified?", run.Output);
        Assert.Contains("You scored", run.LastScreen);
        Assert.Contains("+ 10000 for escaping", (string)run.Static("Player", "scoreText"));
        Assert.Contains("+ 30000 for ", (string)run.Static("Player", "scoreText")); // the amulet, carried out
        Assert.True((bool)run.Call("Player", "Won"));
        // Winning leaves no saved game to continue.
        Assert.Empty(run.Call("Dungeon", "SavedGames"));
        dynamic scores = run.Call("Player", "HighScores");
        Assert.Equal("won!", (string)scores[0].end);
        Assert.True((int)scores[0].score >= 10000);
        // The amulet's own place: a room at the bottom of the main branch
        dynamic bottom = run.Call("Dungeon", "GetMapLayer", (int)run.Static("Dungeon", "instance").mainBranch.height - 1);
        // Only each room's first extra, and that extra's first item list, is looked at.
        Assert.Contains(((IEnumerable<dynamic>)bottom.rooms).Where(r => r.extras.Length > 0), r => (string)r.extras[0].initialItems.items[0].items == "Amulet of Zaw");
    }

    // A special wall of the run's dungeon by its type and depth
    internal static dynamic SpecialWall(GameRun run, string type, int depth)
    {
        object dungeon = run.Static("Dungeon", "instance");
        foreach (dynamic sw in ((dynamic)dungeon).GetComponentsInChildren(dungeon.GetType().Assembly.GetType("SpecialWalls"), true))
            if (((object)sw).GetType().Name == type && (int)sw.room.depth == depth) return sw;
        return null;
    }

    [Fact]
    public void J70_FountainDrinkAndDipACoinForAWish()
    {
        // With a coin wished for, at the fountain: Q, Drink; then F, Dip, the coin (the first of the list)
        var (keys, paidFor, depth) = Place("FountainWall", Wish("1 coin") + Hints);
        GameRun run = GameRun.Run(keys + Keys("Q") + "wait 10\n" + Keys("type 1") + "wait 20\n" + Hints +
            Keys("F") + "wait 10\n" + Keys("type 2") + "wait 30\n" + Keys("Alpha1") + "wait 40\n", paidFor: paidFor);
        Assert.Contains("Fountain\nDrink from the fountain?\n>[Drink]<  [No]", run.Output);
        Assert.Contains("Fountain\nDrink from the fountain, or dip something into it?\n>[Drink]<  [Dip]  [No]", run.Output);
        Assert.Contains("You dip the coin into the fountain.", run.Output);
        // the dip's outcome, drawn at random: a wish, the fountain's nymph, or nothing
        Assert.Matches("Fountain\nMake a wish!|You summon a water nymph.|Nothing happens.", run.Output[run.Output.LastIndexOf("You dip the coin")..]);
        dynamic fountain = SpecialWall(run, "FountainWall", depth);
        Assert.True((bool)fountain.ftypeKnown);
        Assert.Null(run.Static("Player", "creature").FirstInventoryItem("coin"));
    }

    [Fact]
    public void FountainDipReplacesAPotionWithItsWater()
    {
        // A potion of healing wished for and dipped (the first of the list, before the longsword): it comes out as the
        // fountain's water, unless its nymph comes for it
        var (keys, paidFor, _) = Place("FountainWall", Wish("healing") + Hints);
        GameRun run = GameRun.Run(keys + Keys("F") + "wait 10\n" + Keys("type 2") + "wait 30\n" + Keys("Alpha1") + "wait 40\n", paidFor: paidFor);
        Assert.Matches("You dip the .*potion.* into the fountain.", run.Output);
        dynamic player = run.Static("Player", "creature");
        // If the nymph comes, what happened to the potion is not checked.
        if (!run.Output.Contains("You summon a water nymph."))
        {
            Assert.Matches("The .*potion.* is replaced by (water|liquid) from the fountain.", run.Output);
            Assert.Null(player.FirstInventoryItem("healing"));
            Assert.NotNull(player.FirstInventoryItem("water"));
        }
    }

    [Fact]
    public void J70_FountainAnsweredNoAsksOnce()
    {
        // F at the fountain, No (the third answer counted from the last): its question is gone, not asked again
        var (keys, paidFor, _) = Place("FountainWall");
        GameRun run = GameRun.Run(keys + Keys("F") + "wait 10\n" + Keys("type 3") + "wait 30\n", paidFor: paidFor);
        Assert.Contains("Fountain\nDrink from the fountain, or dip something into it?", run.Output);
        Assert.DoesNotContain("Drink from the fountain", run.LastScreen);
    }

    [Fact]
    public void J70_GraffitiShowsItsRumourOrIsTooDarkToRead()
    {
        // F at writing on a wall: a rumour of the data set's in a lit room, else too dark to read
        var (keys, paidFor, _) = Place("Graffiti");
        GameRun run = GameRun.Run(keys + "wait 30\n" + Keys("F") + "wait 20\n", paidFor: paidFor);
        Assert.Matches("Writing on the wall\n(\"They say |It's too dark to read, but there is a message here.)", run.Output);
    }

    // The Esc menu (wizard mode's, the focus on Resume Game), down to Give Up, the eleventh; Quit, no identification
    static readonly string GiveUp = "Escape\nwait 10\n" + string.Concat(Enumerable.Repeat("DownArrow\nwait 3\n", 10)) + "Return\nwait 10\n" + Keys("type 1") + "wait 20\n" +
        Keys("Escape") + "wait 20\n";

    [Fact]
    public void J70_ThroneClaimedOnceItsKingIsGone()
    {
        // F at the throne (at its left, clear of what may hang on the wall above): its king sleeps on it; Wake, and V
        // until he is dead; F again: Claim the Throne
        var (keys, paidFor, depth) = Place("Throne", dx: -3.3f);
        // Twenty presses of V, each followed by a wait, give the fight time to end with the king
        // dead.
        GameRun run = GameRun.Run(keys + Keys("F") + "wait 40\n" + Keys("type 1") + "wait 20\n" + string.Concat(Enumerable.Repeat(Keys("V") + "wait 20\n", 20)) +
            Hints + Keys("F") + "wait 40\n" + Keys("type 1") + "wait 20\n" + Keys("Return") + GiveUp, paidFor: paidFor);
        Assert.Contains("Throne\nGrok sleeps upon his throne.", run.Output);
        Assert.Contains("Throne of Grok\nWhat do you want to do?", run.Output);
        Assert.Contains("Throne Claimed\nThe upper dungeon is under your rule.", run.Output);
        Assert.True((bool)run.Call("Dungeon", "BranchInfoFor", Enum.Parse(run.Static("Dungeon", "instance").GetType().Assembly.GetType("Branch"), "Main")).ruledByPlayer);
        // The rule: the game given up, each branch ruled counts 3000 in the score, this one only
        string score = run.Static("Player", "scoreText");
        // Exactly one throne line may show; Single fails on none and on two.
        Assert.Single(score.Split('\n'), line => line.Contains(" for throne of "));
        Assert.Contains("+ 3000 for throne of Main\n", score);
        Assert.True((int)run.Static("Player", "score") >= 3000);
    }

    [Fact]
    public void J70_PrisonCellOpensWithItsKeyOnly()
    {
        // F at the cell, Unlock: without a key it stays locked; with a skeleton key wished for, the prisoner goes free
        var (keys, paidFor, _) = Place("PrisonCell");
        string unlock = Keys("F") + "wait 30\n" + Keys("type 1") + "wait 30\n";
        GameRun run = GameRun.Run(keys + unlock, paidFor: paidFor);
        Assert.Matches("the Prisoner\n\"Please, \\w+, release me!\"\n>\\[Unlock\\]<  \\[No\\]", run.Output);
        Assert.Contains("Locked\nYou don't have the key.", run.LastScreen);
        (keys, paidFor, _) = Place("PrisonCell", Wish("skeleton key") + Hints);
        run = GameRun.Run(keys + unlock + "wait 40\n", paidFor: paidFor);
        Assert.DoesNotContain("You don't have the key.", run.Output);
        Assert.Contains(" is happy!", run.LastScreen);
        dynamic player = run.Static("Player", "creature");
        // Exactly one creature other than the player may be within 10 of the player; a second one
        // makes Single fail.
        dynamic freed = ((IEnumerable<dynamic>)run.Call("Creature", "AllInRange", player.transform.position, 10f)).Single(c => !(bool)c.IsPlayer());
        Assert.Contains((string)freed.monsterType.name, new[] { "knight", "valkyrie" });
        Assert.True((bool)freed.tame.On());
    }

    [Fact]
    public void J70_SpawningWallInvestigatedLetsOutItsCreatures()
    {
        // F at the cracked wall, Yes: cave spiders crawl out
        var (keys, paidFor, _) = Place("SpawningWall");
        GameRun run = GameRun.Run(keys + Keys("F") + "wait 30\n" + Keys("type 1") + "wait 80\n", paidFor: paidFor);
        Assert.Contains("Cracked wall\nThere are cracks all over this wall. Investigate?\n>[Yes]<  [No]", run.Output);
        Assert.Contains("Cave spiders crawl out of the cracks!", run.Output);
        dynamic player = run.Static("Player", "creature");
        Assert.Contains((IEnumerable<dynamic>)run.Call("Creature", "AllInRange", player.transform.position, 10f), c => (string)c.monsterType.name == "cave spider");
    }

    // U (Equip), the rows ticked or unticked by their number keys, and a tap on the list's OK (below its n rows; the GUI
    // is 1386.67 x 1040 points on the 1024 x 768 screen)
    static string Equip(int rows, params int[] toggle) => Keys("U") + "wait 20\n" + Keys(toggle.Select(n => "Alpha" + n).ToArray()) +
        $"Mouse0 {128 * 1024 / 1386.667f:0} {768 - (20 + 54 * rows + 16) * 768 / 1040f:0}\n" + "wait 60\n";

    [Fact]
    public void J70_MinableWallIsDugWithAPickaxeOnly()
    {
        // A pickaxe wished for and the longsword put away (the rows: the ring mail, the longsword, the pickaxe); F at the
        // rocks in the wall; then the pickaxe wielded, F again
        var (keys, paidFor, depth) = Place("MinableDecorations", Wish("pickaxe") + Hints + Equip(3, 2));
        GameRun run = GameRun.Run(keys + Keys("F") + "wait 30\n" + Hints + Equip(3, 3) + Hints + Keys("F") + "wait 40\n", paidFor: paidFor);
        Assert.Contains("You need something to dig with here.", run.Output);
        Assert.Equal("pickaxe", (string)run.Static("Player", "creature").FirstEquipped(Enum.Parse(run.Static("Dungeon", "instance").GetType().Assembly.GetType("ItemCategory"), "Weapon")).type.identifiedName);
        dynamic wall = SpecialWall(run, "MinableDecorations", depth);
        // A minable piece that is gone (null) or has been given a rigidbody both count as dug.
        Assert.Contains((IEnumerable<dynamic>)wall.minables, d => (object)d == null || (object)d.rigidbody != null); // knocked loose
    }

    [Fact]
    public void J70_TrapWallsTrapFiresOnWhoeverStepsOnIt()
    {
        // From the left end of the trap wall, a walk to its right end, over the trap's cover; a newt that follows steps on it too
        var (keys, paidFor, depth) = Place("TrapWall", dx: -2);
        GameRun run = GameRun.Run(keys + "hold RightArrow 30\nwait 30\n", paidFor: paidFor);
        Assert.Contains("You step on a dart trap", run.Output);
        Assert.Contains("The newt steps on the dart trap.", run.Output);
        dynamic wall = SpecialWall(run, "TrapWall", depth);
        dynamic trap = wall.GetComponentInChildren(wall.GetType().Assembly.GetType("Trap"));
        Assert.True((bool)trap.isRevealed);
        Assert.Equal(1, (int)trap.activations);
    }

    // The first room of the free dungeon whose name starts so, or holding a room feature (the bee hive): its left and depth
    static (float x, int depth) Room(Func<dynamic, bool> which)
    {
        for (int d = 0; d <= 8; d++)
            foreach (dynamic r in layout.Value.Call("Dungeon", "GetMapLayer", d).rooms)
                if (which(r)) return ((float)r.x, d);
        // Assert.Fail throws, so default is never returned.
        Assert.Fail("no such room in the free dungeon");
        return default;
    }

    /// <summary>
    /// features is a private instance field. If no such field exists, GetField gives null and the
    /// call throws.
    /// </summary>
    static object Features(dynamic room) =>
        ((object)room).GetType().GetField("features", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(room);

    [Fact]
    public void J70_FixedWritingIsReadWhereItStands()
    {
        // Into the room with the writing, to its middle; F
        var (x, depth) = Room(r => ((string)r.gameObject.name).StartsWith("WritingRoom"));
        string start = GameOverTests.WizardKnight + Hints;
        GameRun run = GameRun.Run(start + GoToExactly(start, x + 6, depth) + "wait 20\n" + Keys("F") + "wait 20\n");
        Assert.Contains("There is something written on the wall here.", run.Output);
        Assert.Contains("Writing on the wall\n\"The deeper you go, the less the way back up is worth.\"\n- carved into the stone", run.LastScreen);
    }

    [Fact]
    public void J70_BeeHiveCellsKnockedOffAndItsBeesComeOut()
    {
        // Into the room with a bee hive, below it; F (at the cells in reach), F again, and a while there
        var (x, depth) = Room(r => Features(r) != null);
        string start = GameOverTests.WizardKnight + Hints;
        GameRun run = GameRun.Run(start + GoToExactly(start, x + 9, depth) + "wait 20\n" + Keys("F") + "wait 40\n" + Keys("F") + "wait 100\n");
        dynamic here = run.Static("Player", "creature").CurrentRoom();
        var cells = ((IEnumerable<dynamic>)here.GetComponentsInChildren(here.GetType().Assembly.GetType("Decoration"), true)).Where(c => ((string)c.name).StartsWith("HiveCell"));
        Assert.Contains(cells, c => (object)c.rigidbody != null); // knocked off
        Assert.Contains(cells, c => (object)c.rigidbody == null);
        Assert.Contains((IEnumerable<dynamic>)run.Call("Creature", "AllInRange", run.Static("Player", "creature").transform.position, 20f),
            c => (string)c.monsterType.name is "killer bee" or "queen bee");
    }

    [Fact]
    public void J70_BeeHiveStruckByTheBarsFightWithNoFoeNear()
    {
        // Below the hive's right end, the bar's Fight (Player.AttackSomething; the V key strikes foes only): with no foe
        // near, the attack falls to the room's features, and the cells in reach are knocked off the hive
        var (_, depth) = Room(r => Features(r) != null);
        // This is the same room Room picked: the same depth's rooms in the same order, taking the
        // first one with features. Its first feature is taken as the hive, read from the layout
        // run.
        dynamic hive = ((dynamic)Features(((IEnumerable<dynamic>)layout.Value.Call("Dungeon", "GetMapLayer", depth).rooms).First(r => Features(r) != null)))[0];
        string start = GameOverTests.WizardKnight + Hints;
        // The target is 1 left of the hive's rightmost used cell, below its right end.
        GameRun run = GameRun.Run(start + GoToExactly(start, ((IEnumerable<dynamic>)hive.usedCells).Max(c => (float)c.obj.transform.position.x) - 1, depth) +
            "wait 20\nMouse0 563 5\nwait 40\n");
        Assert.Contains("[Fight]", run.LastScreen); // no dialog, no message: the hive's cells just fall
        dynamic here = run.Static("Player", "creature").CurrentRoom();
        var cells = ((IEnumerable<dynamic>)here.GetComponentsInChildren(here.GetType().Assembly.GetType("Decoration"), true)).Where(c => ((string)c.name).StartsWith("HiveCell"));
        Assert.Contains(cells, c => (object)c.rigidbody != null);
        dynamic struck = ((dynamic)Features(here))[0];
        // Struck cells leave usedCells, so the hive in this run has fewer of them than the
        // untouched one from the layout run.
        Assert.True(struck.usedCells.Length < hive.usedCells.Length);
        Assert.DoesNotContain((IEnumerable<dynamic>)struck.usedCells, c => (object)c.obj.rigidbody != null); // the fallen ones no longer the hive's
    }
}
