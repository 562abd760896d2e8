namespace Program.Tests;

public class NewGameTests
{
    // Play, the knight (the start room's class to the right), Enter, the intro's OK, the first tutorial's OK.
    public const string NewKnight = "wait 5\nDownArrow\nwait 3\nReturn\nwait 120\nRightArrow\nwait 10\nReturn\nwait 30\nReturn\nwait 30\nReturn\nwait 10\n";

    [Fact]
    public void J02_NewGamePutsTheKnightWithItsKitAndPetInTheFirstRoom()
    {
        GameRun run = GameRun.Run(NewKnight);
        Assert.Contains("Hail, Berk the Cruel!", run.Output);
        dynamic player = run.Static("Player", "creature");
        Assert.Equal("knight", (string)player.monsterType.name);
        Assert.Equal(0, (int)player.CurrentRoom().depth);
        var kit = new List<string>();
        foreach (dynamic item in player.inventory.items) kit.Add((string)item.type.identifiedName);
        Assert.Contains("longsword", kit);
        bool pet = false;
        foreach (dynamic c in run.Call("Creature", "AllInRange", player.transform.position, 20f))
            pet |= (string)c.monsterType.name == "little dog" && (bool)c.tame.On();
        Assert.True(pet, "the knight's little dog is near");
    }

    [Fact]
    public void J41_ArrowKeysWalkThePlayerAlongTheFloor()
    {
        GameRun start = GameRun.Run(NewKnight);
        GameRun walked = GameRun.Run(NewKnight + string.Concat(Enumerable.Repeat("LeftArrow\n", 6)));
        dynamic a = start.Static("Player", "creature").transform.position, b = walked.Static("Player", "creature").transform.position;
        Assert.True((float)b.x < (float)a.x - 0.5f, $"moved left from {a} to {b}");
        Assert.Equal((float)a.y, (float)b.y, 0.1f);
    }
}
