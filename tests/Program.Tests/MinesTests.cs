namespace Program.Tests;

// The Gnomish Mines: the branch the generation lays to the right of the main branch (from depth 2), its machine
// room with the valve that powers the mine shaft, the shaft's lift and levers, the trains, and the trigger volumes.
public class MinesTests
{
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // The tutorials' hints that come up on the way, closed with Return (which does nothing when there is none)
    static readonly string Hints = Keys("Return", "Return");

    static readonly string Start = GameOverTests.WizardKnight + Hints;

    // Wizard mode's teleport (J), as PlacesTests has it: the cursor moved by the held arrows, the bar's Confirm tapped
    static string Teleport(string moves) => "J\nwait 5\n" + moves + "wait 5\nMouse0 868 15\nwait 40\n" + Hints + Hints;

    // The wizard's dungeon (the same at each start), looked at in a first run
    static readonly Lazy<GameRun> layout = new(() => GameRun.Run(Start));

    static object Dungeon(GameRun run) => run.Static("Dungeon", "instance");

    // The special walls of a type in the mines, by depth and then from the left
    static List<dynamic> InMines(GameRun run, string type)
    {
        object dungeon = Dungeon(run);
        var found = new List<dynamic>();
        // Passing true includes inactive children, so walls in rooms that are put away are found
        // too.
        foreach (dynamic sw in ((dynamic)dungeon).GetComponentsInChildren(dungeon.GetType().Assembly.GetType("SpecialWalls"), true))
            if (((object)sw).GetType().Name == type && sw.room.branch.ToString() == "GnomishMines") found.Add(sw);
        // Ordered by depth and then by x, so First() is the topmost, leftmost one.
        return found.OrderBy(sw => (int)sw.room.depth).ThenBy(sw => (float)sw.transform.position.x).ToList();
    }

    // Wizard mode's teleport to (x, depth) from (from, fromDepth), as PlacesTests.GoTo counts it: the cursor goes down
    // first, then across, 1.25 a frame held (1.3 more on its first move across after going down, 0.65 without)
    static string Teleport(float x, int depth, float from, int fromDepth)
    {
        // Three depths down: (30 − 0.6 − 0.65) / 1.25 = 23 frames held.
        int down = depth > fromDepth ? (int)Math.Round(((depth - fromDepth) * 10 - 0.6 - 0.65) / 1.25) : 0;
        // 10 across after going down: (10 − 1.3) / 1.25 = 6.96, held 7 frames. Without going down:
        // (10 − 0.65) / 1.25 = 7.48, also 7. Math.Round rounds halves to even. A result of 0 or
        // less holds no arrow.
        int across = (int)Math.Round((Math.Abs(x - from) - (down > 0 ? 1.3 : 0.65)) / 1.25);
        // With no moves at all, the teleport still confirms in place.
        return Teleport((down > 0 ? $"hold DownArrow {down}\n" : "") + (across > 0 ? $"hold {(x > from ? "RightArrow" : "LeftArrow")} {across}\n" : ""));
    }

    // Into the mines: the cursor stays in the branch it starts in, so the teleport goes to the end of the passage from the
    // main branch, and the knight walks on into the mines' first room
    static string IntoMines()
    {
        // "Room" picks the first ordinary room of the mines.
        var (x, depth) = Room(layout.Value, "Room", "GnomishMines");
        // The teleport counts from x 2 on depth 0, where the start leaves the knight.
        return Start + Teleport(x - 2, depth, 2, 0) + "wait 30\n" + Hints + "hold RightArrow 30\nwait 30\n" + Hints;
    }

    // Where that leaves the knight
    static readonly Lazy<GameRun> entered = new(() => GameRun.Run(IntoMines()));

    // From there to (x, depth) in the mines
    static string GoTo(float x, int depth)
    {
        // Every GoTo replays the whole way in from the start. Only the position where the entered
        // run ended is read from it.
        float from = (float)entered.Value.Static("Player", "creature").transform.position.x;
        string keys = IntoMines();
        // After entering, the knight counts as on the mines' top depth.
        int fromDepth = (int)entered.Value.Static("Dungeon", "instance").gnomishMines.top;
        // Top 2, target 8: a teleport to depth 5 at the same x, then the last one from 5 to 8.
        for (; depth - fromDepth > 3; fromDepth += 3) keys += Teleport(from, fromDepth + 3, from, fromDepth); // 30 feet down at most
        return keys + Teleport(x, depth, from, fromDepth);
    }

    // The first room of the mines by the name of its prefab (the special rooms; "Room" the others), from the top and the
    // left: its x and depth
    static (float x, int depth) Room(GameRun run, string name, string branch = "GnomishMines")
    {
        // Only depths 0 to 8 are searched.
        for (int depth = 0; depth < 9; depth++)
            foreach (dynamic r in run.Call("Dungeon", "GetMapLayer", depth).rooms)
                if (((string)r.gameObject.name).StartsWith(name + "(") && r.branch.ToString() == branch) return ((float)r.x, depth);
        // Assert.Fail throws, so the default return is never reached.
        Assert.Fail($"a {name} in the wizard's dungeon");
        return default;
    }

    // The valve in the machine room at the mines' top, turned on (F, and OK to its message)
    static string ValveOn()
    {
        var (x, depth) = Room(layout.Value, "MachineRoom");
        // The valve stands 6 right of the machine room's x. Later teleports count from machineX +
        // 6, where this leaves the knight.
        return GoTo(x + 6, depth) + Keys("F") + "wait 10\n" + Keys("Return");
    }

    static dynamic Player(GameRun run) => run.Static("Player", "creature");

    static int Depth(GameRun run) => (int)((dynamic)Dungeon(run)).RoomAt(Player(run).transform.position).depth;

    [Fact]
    public void J70_TheLiftGoesDownAndUpAndNotAboveTheTop()
    {
        // The valve on; into the lift in the top room of the shaft, against its left wall, by its Up control: F; a step
        // right, by its Down control: F; back left, by Up again: F
        var (machineX, top) = Room(layout.Value, "MachineRoom");
        var (x, depth) = Room(layout.Value, "MineShaftTop");
        // 20 frames left press the knight against the cage's left wall, by Up; the later 14 frames
        // right bring it to Down.
        string intoTheLift = Teleport(x + 3, depth, machineX + 6, top) + "hold LeftArrow 20\nwait 5\n";
        string down = intoTheLift + Keys("F") + "wait 10\nhold RightArrow 14\nwait 5\n" + Keys("F") + "wait 60\n";
        GameRun run = GameRun.Run(ValveOn() + down);
        // F by Up at the top depth gives this message and leaves the lift where it is.
        Assert.Contains("You are already at the top.", run.Output);
        Assert.Equal(depth + 1, Depth(run));
        // The lift's y is −10 per depth: depth 3 is at −30.
        Assert.Equal((depth + 1) * -10f, (float)((dynamic)Dungeon(run)).gnomishMines.lift.position.y, 0.01f);
        GameRun up = GameRun.Run(ValveOn() + down + "hold LeftArrow 20\nwait 5\n" + Keys("F") + "wait 60\n");
        Assert.Equal(depth, Depth(up));
        Assert.Equal(depth * -10f, (float)((dynamic)Dungeon(up)).gnomishMines.lift.position.y, 0.01f);
    }

    [Fact]
    public void J70_ACreatureStraddlingTheCagesEdgeBlocksTheLift()
    {
        // The valve on; into the lift by its Down control, facing right; a newt made there (PageDown), 4 to the right; a
        // rest (Tab held, its tutorial closed; again, each time the newt breaks it off) while it comes to bite, standing
        // across the cage's right edge; F
        var (machineX, top) = Room(layout.Value, "MachineRoom");
        var (x, depth) = Room(layout.Value, "MineShaftTop");
        string newt = Keys("PageDown") + "wait 20\n" + Keys("Return", "type newt", "Return", "LeftArrow", "LeftArrow", "Return") + "wait 20\n";
        string rest = "hold Tab 40\nwait 20\n" + Keys("Return") + "hold Tab 40\nwait 20\nhold Tab 40\nwait 20\n";
        GameRun run = GameRun.Run(ValveOn() + Teleport(x + 3, depth, machineX + 6, top) + "hold LeftArrow 20\nwait 5\nhold RightArrow 14\nwait 5\n" +
            newt + rest + Keys("F") + "wait 60\n");
        Assert.Contains("The newt is blocking the lift cage.", run.LastScreen);
        Assert.Equal(depth, Depth(run));
        Assert.Equal(depth * -10f, (float)((dynamic)Dungeon(run)).gnomishMines.lift.position.y, 0.01f);
    }

    // The live components of a game type (Object.FindObjectsOfType)
    static object[] All(GameRun run, string type)
    {
        // The engine assembly is reached by climbing exactly four base types from Dungeon's type,
        // so this depends on Dungeon's inheritance chain. The Object[] result casts to object[]
        // through array covariance.
        Type game = ((object)Dungeon(run)).GetType(), engine = game.BaseType.BaseType.BaseType.BaseType;
        return (object[])engine.Assembly.GetType("UnityEngine.Object").GetMethod("FindObjectsOfType", new[] { typeof(Type) })
            .Invoke(null, new object[] { game.Assembly.GetType(type) });
    }

    [Fact]
    public void J70_TheValveTurnsOnAndOffAndRunsTheMachineRoomsLamps()
    {
        // F at the valve, OK, a while; F again, OK, a while
        GameRun on = GameRun.Run(ValveOn() + "wait 60\n");
        Assert.Contains("Valve\nYou turn the valve on.", on.Output);
        Assert.True((bool)((dynamic)Dungeon(on)).gnomishMines.mineShaftOperational);
        // Single: exactly one LightController is live.
        dynamic lamps = All(on, "LightController").Single();
        Assert.True((float)lamps.lights[0].light.intensity > 0.9f, "the generator's cables light the lamps");
        GameRun off = GameRun.Run(ValveOn() + "wait 60\n" + Keys("F") + "wait 10\n" + Keys("Return") + "wait 60\n");
        Assert.Contains("Valve\nYou turn the valve off.", off.Output);
        Assert.False((bool)((dynamic)Dungeon(off)).gnomishMines.mineShaftOperational);
        Assert.True((float)All(off, "LightController").Cast<dynamic>().Single().lights[0].light.intensity < 0.1f, "the lamps go out");
    }

    [Fact]
    public void J70_TheLeverCallsTheLiftToItsDepth()
    {
        // The valve on; F at the lever of the shaft's room two depths below the lift
        var (machineX, top) = Room(layout.Value, "MachineRoom");
        var (x, depth) = Room(layout.Value, "MineShaftTop");
        // The lever stands 7 right of the shaft room's x.
        GameRun run = GameRun.Run(ValveOn() + Teleport(x + 7, depth + 2, machineX + 6, top) + Keys("F") + "wait 10\n");
        Assert.Contains("Lever\nYou hear gears grinding in the distance.", run.LastScreen);
        // After OK and 90 frames, the lift has come to the lever's depth, two below the top room.
        run = GameRun.Run(ValveOn() + Teleport(x + 7, depth + 2, machineX + 6, top) + Keys("F") + "wait 10\n" + Keys("Return") + "wait 90\n");
        Assert.Equal((depth + 2) * -10f, (float)((dynamic)Dungeon(run)).gnomishMines.lift.position.y, 0.01f);
    }

    [Fact]
    public void WithTheValveOffTheLiftAndTheLeverDoNothing()
    {
        // Straight to the shaft's top room: F in the lift by its Down control; F at the lever
        var (x, depth) = Room(layout.Value, "MineShaftTop");
        // Without ValveOn, GoTo goes straight there and the valve stays off.
        GameRun run = GameRun.Run(GoTo(x + 3, depth) + "hold LeftArrow 20\nwait 5\nhold RightArrow 14\nwait 5\n" + Keys("F") + "wait 60\n");
        Assert.Contains("The lift does not move.", run.LastScreen);
        Assert.Equal(depth * -10f, (float)((dynamic)Dungeon(run)).gnomishMines.lift.position.y, 0.01f);
        // Here the lever is one depth below the top room.
        run = GameRun.Run(GoTo(x + 7, depth + 1) + Keys("F") + "wait 10\n");
        Assert.Contains("Oh dear\nNothing happens", run.LastScreen);
    }

    // A private field of the game's object
    static dynamic Field(object o, string name) =>
        o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    [Fact]
    public void J70_TheTrainIsBuiltFromItsResourcesWithAGnomeDrivingItAndRunsOnThePlayersClock()
    {
        // Into the room the mines' first train leaves from; a rest (Tab held, until something comes); the map (M)
        dynamic first = InMines(layout.Value, "TrainController").First();
        // The train's room comes from the layout run. The same dungeon at each start makes it
        // match in the new run.
        GameRun run = GameRun.Run(GoTo((float)first.transform.position.x + 2, (int)first.room.depth) + "wait 20\nhold Tab 40\nwait 20\n" + Hints + Keys("M") + "wait 20\n");
        Assert.Contains("Train", run.LastScreen);
        object train = InMines(run, "TrainController").First();
        dynamic tunnel = Field(train, "leftTunnel");
        Assert.Equal("TunnelLeft(Clone)", (string)tunnel.name);
        Assert.Equal("TunnelRight(Clone)", (string)Field(train, "rightTunnel").name);
        Assert.NotEmpty(Field(train, "extraTracks")); // the track to the exit in the next room
        dynamic driver = Field(train, "driver");
        Assert.Equal("gnome", (string)driver.monsterType.name);
        Assert.True((bool)driver.IsAlive());
        // The driver stands at DriverPosition in the left tunnel's train.
        Assert.Equal((float)tunnel.transform.Find("TrainController/Train/CabinBase/DriverPosition").position.x, (float)driver.transform.position.x, 0.01f);
        // The player's time is a double and the train's is a float, hence the casts.
        Assert.Equal((float)(double)Player(run).time, (float)Field(train, "time"), 0.01f); // advanced with the player's time
        // A nonzero position shows the train has moved.
        Assert.NotEqual(0f, (float)Field(train, "trainPosition"));
    }

    [Fact]
    public void J70_TriggerVolumesFireTheirEffectAndTheirCommand()
    {
        // Into the machine room's steam vent (a TriggerEffect with a message effect), then to the way into the shaft's top
        // room (a TriggerPlayerCommand: QuickMessage)
        var (machineX, top) = Room(layout.Value, "MachineRoom");
        var (x, depth) = Room(layout.Value, "MineShaftTop");
        // The second teleport counts from machineX + 12, where GoTo left the knight.
        GameRun run = GameRun.Run(GoTo(machineX + 12, top) + "wait 10\n" + Teleport(x + 11, depth, machineX + 12, top) + "wait 10\n");
        Assert.Contains("A jet of steam hisses from a leaking pipe.", run.Output);
        Assert.Contains("A lift cage hangs in a mine shaft here. A lever beside it calls the lift.", run.Output);
    }

    [Fact]
    public void J71_TheGnomeKingsKeyOpensTheWineCellarAndHePaysForTheSlainBeasts()
    {
        // In the top room of the mine shaft (the first of the wine cellar's depth, far enough from the cellar that it is put
        // away, its corpses with it, while the knight is there): the king made to the left, a walk to him, P, Yes. A teleport
        // to the passage before the cellar, a walk into its door (the key unlocks it), and on through the cellar striking
        // the rats (V) to its right wall; a teleport back to the same place, the walk to the king, P, Yes
        var (x, depth) = Room(layout.Value, "MineShaftTop");
        // The cellar's x is read from the layout run.
        float cellarX = (float)((dynamic)Dungeon(layout.Value)).gnomishMines.wineCellar.x;
        string face = "hold LeftArrow 4\nwait 5\n" + Keys("LeftArrow") + "wait 10\n";
        string talk = "hold LeftArrow 30\nwait 10\n" + Keys("P") + "wait 10\n" + Keys("type 1") + "wait 20\n";
        string strike = Hints + "hold RightArrow 10\n" + Keys("V") + "wait 10\n" + Keys("V") + "wait 10\n";
        // The teleports count from x + 5.25 after the talk, and from cellarX + 11.2 after the walk
        // to the cellar's right wall. If the knight stands elsewhere, the cursor lands elsewhere.
        GameRun run = GameRun.Run(GoTo(x + 9, depth) + face + PeopleTests.Create("gnome king") + talk +
            Teleport(cellarX - 4, depth, x + 5.25f, depth) + "hold RightArrow 100\nwait 20\n" + string.Concat(Enumerable.Repeat(strike, 8)) + Hints +
            "hold RightArrow 40\nwait 5\n" + Teleport(x + 9, depth, cellarX + 11.2f, depth) + face + talk);
        Assert.Contains("I beg you, take this key to my wine cellar and slay the mighty beasts that have come to dwell there.", run.Output);
        Assert.Contains("You receive a wine cellar key.", run.Output);
        Assert.Contains("You unlock the door with the wine cellar key.", run.Output);
        Assert.Contains("Have you slain the beasts yet?\n[Yes]  >[No]<", run.Output);
        Assert.Contains("\"Excellent!\"\n\nHe gives you 1000 gold coins.", run.LastScreen);
        Assert.True((int)Player(run).inventory.TotalCoins() >= 1000);
        Assert.Equal("n", (string)PeopleTests.Nearest(run, "gnome king").Tag("quest"));
    }

    // J71, the banishment: at the people's quiet place the knight wishes for levels (Return takes the level-up's OK, so that
    // no later kill brings its talents screen) and a blessed wand of striking with 30 charges; gnomes made to the left ten at
    // a time and struck by its chained lightning (zapped left, Z) until the player has slain more than 30; then the gnome
    // king made there, the walk past him and a step back, P, and "Submit to punishment" (typed, the first from the last)
    [Fact]
    public void J71_TheGnomeKingBanishesTheSlayerOfHisPeopleToTheWineCellar()
    {
        // Three zaps for each batch of ten gnomes: five batches make 50 gnomes and 15 zaps.
        string zaps = string.Concat(Enumerable.Repeat(ItemTests.Aim("Z", "LeftArrow") + Hints, 3));
        GameRun run = GameRun.Run(PeopleTests.Start + PeopleTests.quiet.Value + PeopleTests.Wish("level up") + Keys("Return") + "wait 30\n" + Hints +
            PeopleTests.Create("10 gnome") + PeopleTests.Wish("blessed +30 oak") + zaps + string.Concat(Enumerable.Repeat(PeopleTests.Create("10 gnome") + zaps, 4)) +
            PeopleTests.Create("gnome king") + "hold LeftArrow 60\nwait 10\n" + string.Concat(Enumerable.Repeat("RightArrow\n", 15)) + "wait 10\n" +
            Keys("P") + "wait 10\n" + Keys("type 1") + "wait 40\n");
        // The count is kept per race and read through Dungeon.RaceKills.
        Assert.True((int)run.Call("Dungeon", "RaceKills", Enum.Parse(Dungeon(run).GetType().Assembly.GetType("Race"), "Gnome")) >= 30);
        Assert.Contains("You have viciously slain my people. For this, I banish you to the old wine cellar which is now home to mighty beasts.\n" +
            "[Submit to punishment]  >[Fight the King]<", run.Output);
        Assert.Contains("You feel a wrenching sensation.", run.LastScreen);
        dynamic dungeon = Dungeon(run);
        // The banishment counts as done when the room under the player is the wine cellar.
        Assert.Equal(dungeon.gnomishMines.wineCellar, dungeon.RoomAt(Player(run).transform.position));
    }
}
