namespace Program.Tests;

// Looting and locking (J46) and interacting (J47), each from the start by keys, in wizard mode with a chest and
// the skeleton key (Dungeon.keyItemType) wished for. Taps are "Mouse0 X Y" in screen pixels from the bottom left; the
// GUI is 1386.67 x 1040 points on the 1024 x 768 screen.
public class LootTests
{
    /// <summary>
    /// Keys are built by GameOverTests.Keys, so key lines here match the format of the other tests'
    /// runs.
    /// </summary>
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    /// <summary>
    /// Each wish ends with its own wait, so wishes chain directly one after another, as in Chest.
    /// </summary>
    static string Wish(string what) => Keys("Insert") + "wait 20\n" + Keys("Space", "type " + what, "Return", "Return") + "wait 20\n";

    static string L => Keys("L") + "wait 20\n";

    // A tap at a GUI point
    static string Tap(float x, float y) => $"Mouse0 {x * 1024 / 1386.667f:0} {768 - y * 768 / 1040f:0}\n";

    // The wizard knight with a chest and a key wished for, the chest dropped: X, its tutorial closed, the chest (the
    // second of five rows) ticked, Drop (below the rows) tapped
    static readonly string Chest = GameOverTests.WizardKnight + Keys("Return") + "wait 10\n" + Wish("chest (count=0,locked)") + Wish("skeleton key") +
        "wait 30\n" + Keys("X") + "wait 30\n" + Keys("Return") + "wait 10\n" + Keys("Return") + "wait 10\n" + Keys("Alpha2") + "wait 5\n" + Tap(136, 306) + "wait 30\n";

    // The wizard's dungeon (the same at each start), looked at in a first run: the closed door, locked or not, nearest
    // the start on depth 1
    static readonly Lazy<GameRun> layout = new(() => GameRun.Run(GameOverTests.WizardKnight));

    /// <summary>
    /// Depth 1 lies at y −10, so a door counts when its y is within 1 of that. Of those, the door
    /// whose x is nearest 2 wins. The float.MaxValue start loses to the first match, since its
    /// distance to 2 is far larger than any door's.
    /// </summary>
    internal static float DoorX(bool locked)
    {
        // The layout run is made once and shared by every caller, so all positions come from the
        // same dungeon.
        object player = Player(layout.Value);
        float found = float.MaxValue;
        foreach (dynamic d in Doors(player))
            if (!(bool)d.isOpen && (bool)d.locked == locked && Math.Abs((float)d.transform.position.y + 10) < 1 && Math.Abs((float)d.transform.position.x - 2) < Math.Abs(found - 2))
                found = (float)d.transform.position.x;
        // With no match the assertion throws, so float.MaxValue is never returned.
        Assert.True(found < float.MaxValue, "a closed door on depth 1");
        return found;
    }

    /// <summary>
    /// UnityEngine.Object is found in the assembly of the player's transform type, and Door in the
    /// player's own assembly. FindObjectsOfType(Type) returns only active objects.
    /// </summary>
    static Array Doors(object player) => (Array)player.GetType().GetProperty("transform").PropertyType.Assembly.GetType("UnityEngine.Object")
        .GetMethod("FindObjectsOfType", new[] { typeof(Type) }).Invoke(null, new object[] { player.GetType().Assembly.GetType("Door") });


    // The wizard knight teleports (J) onto depth 1, 7 feet left of the door, and walks right into it
    internal static string ToDoor(bool locked) => PlacesTests.GoTo(DoorX(locked) - 7, 1) + "hold RightArrow 120\nwait 30\n";

    // The wizard knight (its tutorials closed) wishes for a key and walks into the door, which opens; the door's tutorial
    // closed, a step back out of the doorway
    static readonly string Door = GameOverTests.WizardKnight + Keys("Return", "Return") + Wish("skeleton key") + ToDoor(false) +
        Keys("Return") + "wait 10\n" + Keys("Return") + "wait 10\nhold LeftArrow 8\nwait 10\n";

    static dynamic Player(GameRun run) => run.Static("Player", "creature");

    // The items lying within reach of the player
    static IEnumerable<dynamic> Near(GameRun run)
    {
        object player = Player(run);
        // The range passed is 3; the other arguments pass as given.
        dynamic inv = player.GetType().Assembly.GetType("Inventory").GetMethod("AllInRange").Invoke(null, new object[] { player, 3f, false, null });
        // The items are yielded lazily, only when the caller enumerates them.
        foreach (dynamic it in inv.items) yield return it;
    }

    static dynamic NearbyDoor(GameRun run) => Player(run).NearbyDoor();

    [Fact]
    public void J46_LUnlocksAChestPutsStuffInAndLocksItAndLocksUnlocksAndKicksADoor()
    {
        // L: the locked chest unlocked with the key; In: the food rations (the first row) moved in; L: Lock
        GameRun run = GameRun.Run(Chest + L + Keys("Return") + "wait 20\n" + Keys("Return") + "wait 20\n" + Keys("Alpha1") + "wait 5\n" +
            Tap(170, 144) + "wait 20\n" + L + Keys("type 3") + "wait 20\n");
        // The dialogs are matched whole, options and the > < markers included, so a change to the
        // wording or the option order fails here.
        Assert.Contains("Chest\nThe chest is locked, do you want to unlock it?\n>[Unlock]<  [No]", run.Output);
        Assert.Contains("Empty chest\nDo you want to put stuff in?\n>[In]<  [Pick Up]  [No]", run.Output);
        Assert.Contains("Chest\nDo you want to put stuff in, take stuff out, or lock the chest?\n>[Out]<  [In]  [Lock]  [Pick Up]  [No]", run.Output);
        // Assert.Single also requires exactly one chest within reach.
        dynamic chest = Assert.Single(Near(run), it => (string)it.type.identifiedName == "chest");
        Assert.True((bool)chest.locked);
        // The rations are the only item in the chest.
        Assert.Equal("food ration", (string)Assert.Single((IEnumerable<dynamic>)chest.inventory.items).type.identifiedName);
        Assert.DoesNotContain("Move to chest", run.LastScreen);

        // L at the open door closes it; L: Lock; L: Unlock (it opens); L closes it, L: Lock, L: Kick until it breaks
        GameRun door = GameRun.Run(Door + L + L + Keys("type 1") + "wait 20\n" + L + Keys("type 1") + "wait 40\n");
        Assert.Contains("Door\nDo you want to open or lock the door?\n>[Lock]<  [Open]  [No]", door.Output);
        Assert.Contains("Door\nDo you want to kick or unlock the door?\n>[Unlock]<  [Kick]  [No]", door.Output);
        Assert.True((bool)NearbyDoor(door).isOpen && !(bool)NearbyDoor(door).locked, "unlocked and opened");
        // "type 2" is Kick. After three kicks, one more L brings up the broken door's message on
        // the last screen.
        GameRun kick = GameRun.Run(Door + L + L + Keys("type 1") + "wait 20\n" + L + string.Concat(Enumerable.Repeat(Keys("type 2") + "wait 40\n", 3)) + L);
        Assert.Contains("Your kick breaks the locked door.", kick.Output);
        Assert.Contains("The door is broken. You cannot close it.", kick.LastScreen);
        Assert.True((bool)NearbyDoor(kick).broken);
    }

    static string F => Keys("F") + "wait 30\n";

    [Fact]
    public void J47_FLootsAChestBeforeItemsBeforeADoorBeforeACreature()
    {
        // The chest on the floor: its dialog, not a pick up
        Assert.Contains("The chest is locked, do you want to unlock it?", GameRun.Run(Chest + F).LastScreen);
        // The knight's food rations dropped (X, the second row, Drop): F picks them up before turning to the pet beside it
        GameRun items = GameRun.Run(NewGameTests.NewKnight + "X\nwait 10\nReturn\nwait 10\nAlpha2\nwait 3\nMouse0 100 622\nwait 30\n" + Keys("Return") + "wait 10\n" + F);
        // F picked up the rations and stopped there: the pet message, which comes later in the
        // order, is absent.
        Assert.Contains("You pick up 2 fresh food rations.", items.Output);
        Assert.DoesNotContain("Your pet little dog is happy.", items.Output);
        // The open door: F closes it; F again: the key's question
        GameRun door = GameRun.Run(Door + F + F);
        // With the door closed and the key carried, the second F brings up the same dialog as L.
        Assert.Contains("Door\nDo you want to open or lock the door?", door.LastScreen);
        // Nothing else near the new knight: its pet's state
        GameRun pet = GameRun.Run(NewGameTests.NewKnight + F);
        // With nothing else near, F falls through to the pet.
        Assert.Contains("Your pet little dog is happy.", pet.LastScreen);
        Assert.Contains("Interact with your pet by tapping the Chat icon.", pet.LastScreen);
    }

    // A locked chest with no key: L asks to force or kick. Force: the longsword (the only row); Kick: twice (the first
    // fails). A locked door with no key, walked into: Force with the longsword.
    [Fact]
    public void WithoutAKeyALockIsForcedWithAWeaponOrKicked()
    {
        // Tap(136, 252) comes to "Mouse0 100 582": 136 × 1024 / 1386.667 ≈ 100, and 768 − 252 ×
        // 768 / 1040 ≈ 582.
        string chest = GameOverTests.WizardKnight + Keys("Return") + "wait 10\n" + Wish("chest (count=0,locked)") + "wait 30\n" + Keys("X") + "wait 30\n" +
            Keys("Return") + "wait 10\n" + Keys("Return") + "wait 10\n" + Keys("Alpha2") + "wait 5\n" + Tap(136, 252) + "wait 30\n" + L;
        // "type 2" is Force, the second option; Alpha1 picks the longsword.
        GameRun force = GameRun.Run(chest + Keys("type 2") + "wait 20\n" + Keys("Alpha1") + "wait 30\n");
        Assert.Contains("Chest\nThe chest is locked, do you want to force the lock with a weapon, or try to kick it open?\n>[Kick]<  [Force]  [No]", force.Output);
        Assert.Contains("Force with what?", force.Output);
        Assert.Contains("You break the lock.", force.LastScreen);
        Assert.Contains("Empty chest\nDo you want to put stuff in?", force.LastScreen);
        dynamic forced = Assert.Single(Near(force), it => (string)it.type.identifiedName == "chest");
        // A forced lock stays broken: the chest is unlocked and can no longer be locked.
        Assert.True(!(bool)forced.locked && (bool)forced.lockBroken && !(bool)forced.lockable);

        // This rests on the rolls being the same at each start: the first kick fails and the
        // second breaks the lock.
        GameRun kick = GameRun.Run(chest + Keys("type 1") + "wait 20\n" + Keys("type 1") + "wait 20\n");
        Assert.Contains("Your kick fails to break the lock.", kick.Output);
        Assert.Contains("Your kick breaks the lock.", kick.LastScreen);
        Assert.False((bool)Assert.Single(Near(kick), it => (string)it.type.identifiedName == "chest").locked);

        // Walking into the locked door brings its dialog up without L.
        GameRun door = GameRun.Run(GameOverTests.WizardKnight + Keys("Return", "Return") + ToDoor(true) + Keys("type 2") + "wait 20\n" + Keys("Alpha1") + "wait 30\n");
        Assert.Contains("Door\nThe door is locked, do you want to force the lock with a weapon, or kick it down?", door.Output);
        Assert.Contains("You break the lock.", door.LastScreen);
        // Forcing a door's lock also leaves it open.
        Assert.True((bool)NearbyDoor(door).isOpen && (bool)NearbyDoor(door).lockBroken);
    }

    // Forcing snaps the weapon one time in ten; the knight's rolls are the same at each start: with a dagger, two locked
    // chests dropped and health wished for (the newt bites meanwhile), the first chest holds against four kicks and its
    // force with the dagger (the second row) is the snap. The longsword, put away for the dagger, is wielded again.
    [Fact]
    public void AWeaponSnappingOnALockGivesBackTheWeaponWieldedBefore()
    {
        // Alpha2 and Alpha3 tick both chests before the drop. Four "type 1" kicks follow, then
        // "type 2" forces the lock with the dagger (Alpha2).
        GameRun run = GameRun.Run(GameOverTests.WizardKnight + Keys("Return") + "wait 10\n" + Wish("dagger") + Wish("chest (count=0,locked)") +
            Wish("chest (count=0,locked)") + Wish("35 hp") + "wait 30\n" + Keys("X") + "wait 30\n" + Keys("Return") + "wait 10\n" + Keys("Return") +
            "wait 10\n" + Keys("Alpha2", "Alpha3") + "wait 5\n" + Tap(136, 360) + "wait 30\n" + L + string.Concat(Enumerable.Repeat(Keys("type 1") + "wait 20\n", 4)) +
            Keys("type 2") + "wait 20\n" + Keys("Alpha2") + "wait 30\n");
        Assert.Contains("Your uncursed dagger snaps and is destroyed!", run.Output);
        // Giving back the longsword after the snap raises no exception.
        Assert.DoesNotContain("Exception", run.Errors);
        // ItemCategory is looked up in the game's assembly, reached through the Dungeon instance.
        dynamic weapon = Player(run).FirstEquipped(Enum.Parse(run.Static("Dungeon", "instance").GetType().Assembly.GetType("ItemCategory"), "Weapon"));
        Assert.Equal("longsword", (string)weapon.type.identifiedName);
    }
}
