namespace Program.Tests;

public class NewGameTests
{
    // Play, the knight (the start room's class to the right), Enter, the intro's OK, the first tutorial's OK.
    public const string NewKnight = "wait 5\nDownArrow\nwait 3\nReturn\nwait 120\nRightArrow\nwait 10\nReturn\nwait 30\nReturn\nwait 30\nReturn\nwait 10\n";

    [Fact]
    public void J02_NewGamePutsTheKnightWithItsKitAndPetInTheFirstRoom()
    {
        // Every check below reads the state the whole key script leaves behind. The waits give the
        // menus and intro time to open before the next key arrives.
        GameRun run = GameRun.Run(NewKnight);
        Assert.Contains("Hail, Berk the Cruel!", run.Output);
        dynamic player = run.Static("Player", "creature");
        Assert.Equal("knight", (string)player.monsterType.name);
        Assert.Equal(0, (int)player.CurrentRoom().depth);
        var kit = new List<string>();
        foreach (dynamic item in player.inventory.items) kit.Add((string)item.type.identifiedName);
        Assert.Contains("longsword", kit);
        bool pet = false;
        // The dog only has to be somewhere within 20 units of the player, so a pet that has
        // wandered a little still passes.
        foreach (dynamic c in run.Call("Creature", "AllInRange", player.transform.position, 20f))
            pet |= (string)c.monsterType.name == "little dog" && (bool)c.tame.On();
        Assert.True(pet, "the knight's little dog is near");
    }

    /// <summary>
    /// There is no wait between these lines, so Left(6) is six key lines in a row.
    /// </summary>
    static string Left(int n) => string.Concat(Enumerable.Repeat("LeftArrow\n", n));

    [Fact]
    public void J41_ArrowKeysWalkThePlayerTheFloorHoldsItAndAWallStopsIt()
    {
        dynamic start = GameRun.Run(NewKnight).Static("Player", "creature").transform.position;
        dynamic walked = GameRun.Run(NewKnight + Left(6)).Static("Player", "creature").transform.position;
        // The player must move at least half a unit, so a mere nudge does not count as walking.
        Assert.True((float)walked.x < (float)start.x - 0.5f, $"moved left from {start} to {walked}");
        // The height stays within 0.1 of the start, which shows the floor held the player all the
        // way.
        Assert.Equal((float)start.y, (float)walked.y, 0.1f);
        // Further left the floor has the ladder hole down to the room below (its tutorial closed with Return),
        // whose left wall stops the walk (a newt on the way is bumped into until it dies).
        dynamic player = GameRun.Run(NewKnight + Left(20) + "wait 20\nReturn\nwait 5\n" + Left(80)).Static("Player", "creature");
        dynamic room = player.CurrentRoom();
        Assert.Equal(1, (int)room.depth);
        // Only the leftmost unit of the room, from room.x to room.x + 1, counts as stopped by the
        // wall.
        Assert.InRange((float)player.transform.position.x, (float)room.x, (float)room.x + 1);
    }
}
