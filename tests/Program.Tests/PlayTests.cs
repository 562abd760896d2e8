namespace Program.Tests;

// Playing by keys and taps, each job from the start. Taps are "Mouse0 X Y" in screen pixels from the bottom
// left of the 1024 x 768 screen: a new knight stands at (94, 272), the first newt right beside it at about (230, 300);
// the button bar's buttons are 102 pixels wide along the bottom (y 5): Inventory at x 53, Equip 155, Spellbook 257,
// Chat 359, Music 461, Fight 563, Rest 665, Menu 767; Confirm and Cancel, when shown, at 869 and 971.
public class PlayTests
{
    /// <summary>
    /// Shares GameOverTests' key script format, so scripts here join its constants such as
    /// WizardKnight.
    /// </summary>
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    static dynamic Player(GameRun run) => run.Static("Player", "creature");

    /// <summary>
    /// Sums the counts over every stack with that identified name, so a kind split into several
    /// stacks still adds up. It is 0 when there is none.
    /// </summary>
    static int Count(GameRun run, string name)
    {
        int n = 0;
        foreach (dynamic it in Player(run).inventory.items)
            if ((string)it.type.identifiedName == name) n += (int)it.count;
        return n;
    }

    // The items lying within reach of the player
    static IEnumerable<dynamic> Near(GameRun run, float range = 3f)
    {
        // Inventory cannot be named by the test, so it is found in the game's assembly through the
        // player's type. Its static AllInRange is then invoked with a null target.
        object player = Player(run);
        dynamic inv = player.GetType().Assembly.GetType("Inventory").GetMethod("AllInRange").Invoke(null, new object[] { player, range, false, null });
        foreach (dynamic it in inv.items) yield return it;
    }

    [Fact]
    public void J41_ATapOnTheFloorWalksThereAndATapOnAnItemPicksItUp()
    {
        // The newt beside the knight killed by a tap on it, the tutorial that follows closed, a tap on the floor beyond
        GameRun run = GameRun.Run(NewGameTests.NewKnight + "Mouse0 230 300\nwait 60\n" + Keys("Return") + "Mouse0 594 300\nwait 100\n");
        Assert.Contains("You hit the newt.", run.Output);
        Assert.True((float)Player(run).transform.position.x > 3.5f, "walked right, past the dead newt");
        // The wizard knight's first room has coins lying just left of it: a tap on them, its tutorial closed first
        GameRun coins = GameRun.Run(GameOverTests.WizardKnight + Keys("Return") + "wait 10\nMouse0 50 285\nwait 80\n");
        Assert.Contains("You pick up 30 coins.", coins.Output);
        Assert.Equal(30, Count(coins, "coin"));
    }

    [Fact]
    public void J41_ATapOnAClosedDoorWalksToItAndOpensIt()
    {
        // The wizard knight teleports onto depth 1 left of a closed door (LootTests.ToDoor), walks a little toward it, and
        // taps on the door
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + Keys("Return", "Return") + PlacesTests.GoTo(LootTests.DoorX(false) - 7, 1) +
            "hold RightArrow 30\nwait 40\nMouse0 634 450\nwait 80\n");
        Assert.Contains("closed door", run.Output); // what the tap found under it
        dynamic door = Player(run).NearbyDoor();
        Assert.True((bool)door.isOpen);
        // The walk must end short of the door once it opens, not carry on through it.
        Assert.True((float)Player(run).transform.position.x < (float)door.transform.position.x, "stopped at the door");
    }

    /// <summary>
    /// lastJumpTime is private, so it is read by reflection. These tests take any value above 0 as
    /// a jump having happened.
    /// </summary>
    static float LastJump(GameRun run) => (float)Player(run).GetType().GetField("lastJumpTime", System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.NonPublic).GetValue((object)Player(run));

    [Fact]
    public void J42_SpaceOrATapWellAboveTheKnightJumps()
    {
        GameRun run = GameRun.Run(NewGameTests.NewKnight + "Space\nwait 5\n");
        Assert.True(LastJump(run) > 0, "the knight jumped");
        // Five waits after Space he is back on the floor, within 0.05 of height 0.
        Assert.Equal(0f, (float)Player(run).transform.position.y, 0.05f); // and landed
        // Clear of the first room's ladder, a tap at the top of the screen a little left of the knight lands on the room's
        // back wall, 2.9 above his feet and 1.3 to the left: he jumps
        Assert.True(LastJump(GameRun.Run(NewGameTests.NewKnight + "hold LeftArrow 24\nwait 60\nMouse0 150 765\nwait 5\n")) > 0, "a tap well above jumps");
    }

    [Fact]
    public void J44_RestingByTheBarOrByHoldingTabStopsWhenTheNewtComesNear()
    {
        // The bar's Rest: with the newt beside the knight there is no question; it rests, and the threat stops it
        GameRun bar = GameRun.Run(NewGameTests.NewKnight + "Mouse0 665 5\nwait 20\n");
        Assert.Contains("Resting still uses up your food.", bar.Output);
        GameRun held = GameRun.Run(NewGameTests.NewKnight + "hold Tab 40\nwait 5\n");
        Assert.Contains("Resting still uses up your food.", held.Output);
        // Return closes what the newt's approach brought up. The rest must then be over, so
        // actions other than an occupation are allowed again.
        GameRun stopped = GameRun.Run(NewGameTests.NewKnight + "hold Tab 40\nwait 5\n" + Keys("Return") + "wait 20\n");
        Assert.True((bool)stopped.Call("Player", "ActionAllowedExceptOccupation"), "no longer resting");
        // A tap on Tab alone does not rest
        Assert.DoesNotContain("Resting still", GameRun.Run(NewGameTests.NewKnight + "Tab\nwait 40\n").Output);
    }

    [Fact]
    public void J44_CancelStopsARest()
    {
        // The wizard knight kills the newt beside it; the bar's Rest heals it (its tutorial closed); Rest again, now
        // healed: "Rest for a while?" rests until stopped; the Resting dialog's Cancel (its focus) taken with Return
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + string.Concat(Enumerable.Repeat("RightArrow\nwait 8\n", 16)) + "wait 100\n" +
            "Mouse0 665 5\nwait 20\n" + Keys("Return") + "wait 10\n" + Keys("Return") + "wait 60\nMouse0 665 5\nwait 20\n" + Keys("Return") + "wait 60\n" +
            Keys("Return") + "wait 20\n");
        // ">[Rest]<" marks the focused button, so the first Return rests and the last Return takes
        // Cancel.
        Assert.Contains("Rest\nRest for a while?\n>[Rest]<  [No]", run.Output);
        Assert.Contains("Rest\nResting...\n>[Cancel]<", run.Output);
        // The dialog has gone from the last screen and the player is no longer resting, so Cancel
        // ended the rest and did not only close the dialog.
        Assert.DoesNotContain("Resting...", run.LastScreen);
        Assert.False((bool)run.Call("Player", "IsResting"));
    }

    // X, the drop tutorial closed, the food (the second row) ticked, the focus down to it and one less (Left), Drop tapped
    const string DropOneFood = "X\nwait 10\nReturn\nwait 10\nAlpha2\nwait 3\nDownArrow\nwait 3\nDownArrow\nwait 3\nLeftArrow\nwait 5\nMouse0 100 622\nwait 30\n";

    [Fact]
    public void J44_HurtWithNothingNearTheBarsRestAsksToRestUntilHealedAndHitPointsComeBack()
    {
        // The ring mail dropped, so the newts bite; a walk right through them (the tutorials on the way closed), the bar's Rest
        string hurt = NewGameTests.NewKnight + "X\nwait 10\nReturn\nwait 10\nAlpha1\nwait 3\nMouse0 100 622\nwait 60\n" + Keys("Return") + "wait 10\n" +
            string.Concat(Enumerable.Repeat(string.Concat(Enumerable.Repeat("RightArrow\nwait 8\n", 4)) + Keys("Return") + "wait 10\n", 6)) + "wait 20\nMouse0 665 5\nwait 20\n";
        // The question is read on the last screen. Hurt and with nothing near, Rest asks first
        // instead of resting.
        GameRun asked = GameRun.Run(hurt);
        Assert.Contains("Rest\nRest until healed?\n>[Rest]<  [No]", asked.LastScreen);
        // Both runs play the same keys up to the question, so the hit points of one can be
        // compared with the other's. The margin of 1 asks for a real gain.
        GameRun rested = GameRun.Run(hurt + Keys("Return") + "wait 40\n");
        Assert.Contains("Resting still uses up your food.", rested.Output);
        Assert.True((float)Player(rested).hp > (float)Player(asked).hp + 1, "hit points came back");
    }

    [Fact]
    public void J49_XDropsAPartOfAStack()
    {
        // The Drop tap at y 622 sits below the list's three rows: 768 - (36 + 54 * 3) * 768 / 1040
        // = 768 - 146 = 622. This is the layout Equip computes.
        GameRun run = GameRun.Run(NewGameTests.NewKnight + DropOneFood);
        // LeftArrow lowered the amount from the stack's 2 to 1, shown as [1] before the name.
        Assert.Contains("[1] 2 fresh food rations", run.Output);
        Assert.Equal(1, Count(run, "food ration"));
        // Single also shows that no second ration lies near, so only the one dropped left the
        // pack.
        dynamic food = Assert.Single(Near(run), it => (string)it.type.identifiedName == "food ration");
        Assert.Equal(1, (int)food.count);
        Assert.InRange((float)food.transform.position.y, 0f, 0.2f); // it fell to the floor
    }

    [Fact]
    public void J45_GPicksUpWhatLiesNearOrSaysThereIsNothing()
    {
        // With nothing dropped yet, G finds nothing in reach.
        Assert.Contains("There are no items nearby.", GameRun.Run(NewGameTests.NewKnight + "G\nwait 20\n").Output);
        // Return closes what shows after the drop. G then takes the ration back: 1 + 1 = 2.
        GameRun run = GameRun.Run(NewGameTests.NewKnight + DropOneFood + Keys("Return") + "wait 10\nG\nwait 20\n");
        Assert.Contains("You pick up a fresh food ration.", run.Output);
        Assert.Equal(2, Count(run, "food ration"));
    }

    [Fact]
    public void J48_PBesideThePetOffersWhatToDoWithIt()
    {
        GameRun run = GameRun.Run(NewGameTests.NewKnight + "P\nwait 20\n" + Keys("Return") + "wait 20\n");
        // Return closes the tutorial that P brings up first. Name is then the focused choice.
        Assert.Contains("Your pet little dog is happy.\nWhat do you want to do?\n>[Name]<  [Take]  [Give]  [Feed]  [Nothing]", run.Output);
    }

    [Fact]
    public void J43_VAttacksTheMonsterBesideThePlayerAndThenSwingsAtNothing()
    {
        // The new knight faces the screen, so V takes the nearest foe within reach on either side: the newt. A second
        // V, with nothing near and no room features, swings at the air: no message
        GameRun run = GameRun.Run(NewGameTests.NewKnight + "V\nwait 40\n" + Keys("Return") + "wait 10\nV\nwait 40\n");
        Assert.Contains("You hit the newt.\nYou kill her.", run.Output);
        // Splitting on "You hit" gives 2 parts only when it occurs once, so the second V hit
        // nothing.
        Assert.Equal(2, run.LastScreen.Split("You hit").Length);
        Assert.DoesNotContain("You miss", run.LastScreen);
        // Waiting alone, the newt is not hit, so the hit above comes from V.
        Assert.DoesNotContain("You hit", GameRun.Run(NewGameTests.NewKnight + "wait 43\n").Output); // not without V
    }

    [Fact]
    public void J43_ATapOnAMonsterAFewUnitsAwayWalksToItAndStrikesIt()
    {
        // At PeopleTests' quiet place, a few steps right so that the camera follows, a jackal made 4 units to the right and
        // tapped on: the walk's target is the jackal's, within the room's space, not the floor's front edge far short of it
        GameRun run = GameRun.Run(PeopleTests.Start + PeopleTests.quiet.Value + "hold RightArrow 8\nwait 60\n" + PeopleTests.Create("jackal") +
            "Mouse0 950 290\nwait 100\n");
        // The hit shows that the walk reached the jackal 4 units off before striking.
        Assert.Contains("You hit the jackal.", run.Output);
        Type player = ((object)Player(run)).GetType().Assembly.GetType("Player");
        const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
        // goingPosition and the static instance are private. The target is read from the Player
        // object that the instance field holds.
        dynamic target = player.GetField("goingPosition", hidden).GetValue(player.GetField("instance", hidden).GetValue(null));
        Assert.True((float)target.z >= -1.5f, "the walk's target is on the jackal");
    }

    static string Wish(string what) => Keys("Insert") + "wait 20\n" + Keys("Space", "type " + what, "Return", "Return") + "wait 20\n";

    // U (Equip), the rows ticked or unticked by their number keys, and the list's OK tapped below its rows
    static string Equip(int rows, params int[] toggle) =>
        Keys("U") + "wait 20\n" + Keys(toggle.Select(n => "Alpha" + n).ToArray()) + $"Mouse0 94 {768 - (36 + 54 * rows) * 768 / 1040}\nwait 60\n";

    [Fact]
    public void J43_WithABowWieldedAndArrowsVFiresAtTheMonster()
    {
        // The wizard knight walks right past the newt, wishes for a bow and arrows; U: the longsword off, the arrows on
        // (their tutorial stops the change, closed with Escape), U again: the bow on (its tutorial closed); PageDown
        // creates a jackal ahead; V fires three times: the direction (straight ahead from the neck, over the jackal)
        // taken a step down with DownArrow, confirmed on the bar
        string fire = Keys("V") + "wait 20\nDownArrow\nMouse0 868 11\nwait 40\n";
        // Equip(4, ...) taps OK at y 768 - (36 + 54 * 4) * 768 / 1040 = 768 - 186 = 582. The
        // multiply comes before the integer divide, which drops the fraction.
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + string.Concat(Enumerable.Repeat("RightArrow\nwait 8\n", 16)) + "wait 20\n" +
            Wish("bow") + Wish("20 arrows") + Equip(4, 2, 3) + Keys("Escape") + "wait 20\n" + Equip(4, 3) + Keys("Escape") + "wait 20\n" +
            Keys("PageDown") + "wait 20\n" + Keys("Space", "type jackal", "Return", "Return") + "wait 20\n" + fire + fire + fire);
        Assert.Contains("You can fire an uncursed arrow with the sword icon.", run.Output);
        Assert.Contains("Choose a direction.", run.Output);
        Assert.Contains("You shot the jackal.", run.Output);
        // Three shots use three of the 20 arrows wished for, so 17 remain.
        Assert.Equal(17, Count(run, "arrow"));
        Assert.Equal(3, Near(run, 6f).Count(it => (string)it.type.identifiedName == "arrow")); // they lie where they fell
    }

    [Fact]
    public void J49_XWithNothingLeftSaysSo()
    {
        // Everything ticked and dropped (the drop tutorial and then the pick up one closed), then X again
        GameRun run = GameRun.Run(NewGameTests.NewKnight + "X\nwait 10\nReturn\nwait 10\n" + Keys("Alpha1", "Alpha2", "Alpha3") +
            "Mouse0 100 622\nwait 60\n" + Keys("Return") + "wait 10\nX\nwait 20\n");
        // With the pack empty, X shows this notice instead of the list.
        Assert.Contains("Drop\nYou have nothing to drop.\n>[OK]<", run.LastScreen);
        Assert.Empty(Player(run).inventory.items);
    }

    // P beside the pet and its choice (type N counts from the last: 1 Name, 2 Take, 3 Give, 4 Feed)
    static string Pet(int n) => "P\nwait 20\n" + Keys("type " + n) + "wait 20\n";

    [Fact]
    public void J48_ThePetIsGivenFoodAndGivesItBackIsNamedAndFed()
    {
        // Give the food rations (the first row, then Give below the one row), Take them back, name it Rex, P again
        string oneRow = Keys("Alpha1") + "Mouse0 95 702\nwait 30\n";
        // oneRow's tap at y 702 lies below a single row: 768 - (36 + 54) * 768 / 1040 = 768 - 66 =
        // 702. Type 3 is Give, then Pet(2) is Take and Pet(1) is Name.
        GameRun run = GameRun.Run(NewGameTests.NewKnight + "P\nwait 20\n" + Keys("Return") + "wait 20\n" + Keys("type 3") + "wait 20\n" + oneRow +
            Pet(2) + oneRow + Pet(1) + Keys("Space", "type Rex", "Return", "Return") + "wait 20\nP\nwait 20\n");
        Assert.Contains("Give to your pet little dog\nFood\n[x] 2 fresh food rations", run.Output);
        Assert.Contains("your pet little dog\nFood\n[x] 2 fresh food rations\n[Food]\n[Cancel]  [All]  [Weight]  [Take]", run.Output);
        // Given and taken back, the pack holds the 2 rations again.
        Assert.Equal(2, Count(run, "food ration"));
        // Once named, the first choice reads Rename.
        Assert.Contains("Rex is happy.\nWhat do you want to do?\n>[Rename]<", run.LastScreen);
        // The wizard knight wishes for meat and feeds it to the dog (its two tutorials closed first)
        GameRun fed = GameRun.Run(GameOverTests.WizardKnight + Keys("Insert") + "wait 20\n" + Keys("Space", "type meat", "Return", "Return") +
            "wait 20\nP\nwait 40\n" + Keys("Return") + "wait 20\n" + Keys("Return") + "wait 20\n" + Keys("type 4") + "wait 20\n" + Keys("Alpha1") + "wait 40\n");
        Assert.Contains("Your pet little dog eats a newt meat.", fed.Output);
        // The meat wished for is eaten whole, so none is left in the pack.
        Assert.Equal(0, Count(fed, "meat"));
    }

    [Fact]
    public void J48_PWithTwoCreaturesCloseAsksWhichAndTurnsToTheOneChosen()
    {
        // The wizard knight creates a gnome king (who has his own interaction) beside it and its pet; P lists both; the
        // first row, the dog: its tutorial closed (with Escape: Return, after the list, does not close it), the pet's dialog
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + Keys("Return") + "wait 10\n" + Keys("PageDown") + "wait 20\n" +
            Keys("Space", "type gnome king", "Return", "Return") + "wait 40\nP\nwait 30\n" + Keys("Alpha1") + "wait 60\n" + Keys("Escape") + "wait 20\n");
        Assert.Contains("Interact with what?\nyour pet little dog\n[beastAbilityIcon]\nthe gnome king\n[beastAbilityIcon]\n[Cancel]", run.Output);
        Assert.Contains("Your pet little dog is happy.\nWhat do you want to do?", run.LastScreen);
    }

    [Fact]
    public void TheButtonBarShowsItsButtonsByNameAndATapRunsTheirCommand()
    {
        GameRun inventory = GameRun.Run(NewGameTests.NewKnight + "Mouse0 53 5\nwait 20\n");
        // The bar lists its buttons in order of x, the same order as the taps in the class
        // comment.
        Assert.Contains("[Inventory]\n[Equip]\n[Spellbook]\n[Chat]\n[Music]\n[Fight]\n[Rest]\n[Menu]", inventory.Output);
        Assert.Contains("a +0 longsword\n\n[Sword]\n(wielded in right hand)\n[Cancel]", inventory.LastScreen);
        Assert.Contains(">[Resume Game]<", GameRun.Run(NewGameTests.NewKnight + "Mouse0 767 5\nwait 20\n").LastScreen);
    }

    [Fact]
    public void TheBarsOtherButtonsRunTheirPlayerCommands()
    {
        // Each tap starts a new knight, so no dialog from one button is left open for the next.
        static GameRun Tap(int x, string after = "") => GameRun.Run(NewGameTests.NewKnight + $"Mouse0 {x} 5\nwait 20\n" + after);
        // Equip: ChangeEquipment's list, what is worn and wielded ticked
        Assert.Contains("Equipment\nArmour\n[x] a +3 ring mail", Tap(155).LastScreen);
        // Spellbook: CastSomething, its tutorial closed first
        Assert.Contains("Spells\nYou know no spells.", Tap(257, Keys("Return") + "wait 20\n").LastScreen);
        // Chat: ChatSomething, the pet beside the knight, its tutorial closed first
        Assert.Contains("Your pet little dog is happy.\nWhat do you want to do?", Tap(359, Keys("Return") + "wait 20\n").LastScreen);
        // Music: PlayMusicalInstrument
        Assert.Contains("You have no musical instrument.", Tap(461).Output);
        // Fight: AttackSomething, at the newt beside the knight
        Assert.Contains("You hit the newt.", Tap(563, "wait 20\n").Output);
    }
}
