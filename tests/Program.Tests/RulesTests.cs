namespace Program.Tests;

// Rules the jobs rest on, called directly.
public class RulesTests
{
    [Fact]
    public void DiceNotationRollsWithinItsBounds()
    {
        // The data's damage and count notation: sums of NdK and constants, with minus terms.
        Assert.Equal(4, RandomStream.DiceMin("2d4+2d5"));
        Assert.Equal(18, RandomStream.DiceMax("2d4+2d5"));
        Assert.Equal(11f, RandomStream.DiceAverage("2d4+2d5"));
        Assert.Equal(-1, RandomStream.DiceMin("3-1d4"));
        Assert.Equal(2, RandomStream.DiceMax("3-1d4"));
        var rnd = new RandomStream(7);
        var seen = new HashSet<int>();
        for (int i = 0; i < 500; i++) seen.Add(rnd.Dice("2d4+2d5"));
        // Seed 7's 500 rolls reach all 15 sums from 4 to 18. Order sorts the set for the
        // comparison.
        Assert.Equal(Enumerable.Range(4, 15), seen.Order());
        Assert.Equal(float.PositiveInfinity, rnd.DiceOrInf("Inf"));
    }

    [Fact]
    public void ARandomStreamRestoredFromItsStateGoesOnTheSame()
    {
        // Saves keep each creature's and room's stream as its State().
        var rnd = new RandomStream(42);
        // One draw comes first, so the state is taken mid-stream.
        rnd.Next(100);
        var copy = RandomStream.FromState(rnd.State());
        Assert.Equal(Enumerable.Range(0, 20).Select(_ => rnd.Next(1000)), Enumerable.Range(0, 20).Select(_ => copy.Next(1000)));
    }
}
