using System.Reflection;
using System.Runtime.Loader;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests;

// Runs the game from its start (Start.Main of the built WazHack.dll) with a key script and a data folder, and keeps
// what the text screen printed and the game's state after the run. The stand-in host keeps static state, so each run
// loads the game and the stand-ins afresh into a load context of its own.
public sealed class GameRun
{
    sealed class Context : AssemblyLoadContext
    {
        public Context() : base(isCollectible: true) { }
        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            // Only these four names are loaded afresh from the output folder. Any other name
            // returns null and falls back to the default context, so framework and test-library
            // types stay the same as the test's own.
            return name.Name is "WazHack" or "UnityEngine" or "UnityScript" or "Plugins" ? LoadFromAssemblyPath(path) : null;
        }
    }

    public string Output { get; private set; }
    // What the run printed to standard error: Debug.Log, and the requests the WWW stand-in was given.
    public string Errors { get; private set; }
    public string DataDir { get; private set; }
    /// <summary>
    /// The game's assembly from this run's own context. Call and Static look up types here, so they
    /// read the state this run left, not another run's.
    /// </summary>
    Assembly game;

    public static string NewDataDir() => Directory.CreateTempSubdirectory("wazhack-").FullName;

    // paidFor: a product the billing stand-in reports as bought (only a test may record a purchase).
    public static GameRun Run(string keys, string dataDir = null, string paidFor = null)
    {
        // Without a data folder each run starts empty. Passing an earlier run's DataDir lets it
        // see that run's saves and scores.
        var run = new GameRun { DataDir = dataDir ?? NewDataDir() };
        string script = Path.Combine(run.DataDir, "keys.txt");
        File.WriteAllText(script, keys);
        var context = new Context();
        run.game = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "WazHack.dll"));
        if (paidFor != null)
            ((List<string>)context.LoadFromAssemblyName(new AssemblyName("Plugins")).GetType("GoogleIAB").GetField("testPurchases").GetValue(null)).Add(paidFor);
        var output = new StringWriter();
        var errors = new StringWriter();
        // Console is process-wide. That is why tests must not run in parallel, and why the writers
        // are put back in finally even when Main throws or the exit code assertion fails.
        TextWriter stdout = Console.Out, stderr = Console.Error;
        Console.SetOut(output);
        Console.SetError(errors);
        // Main takes the key script and the data folder, in that order. Any exit code but 0 fails
        // the test.
        try { Assert.Equal(0, run.game.GetType("Start").GetMethod("Main").Invoke(null, new object[] { new[] { script, run.DataDir } })); }
        finally { Console.SetOut(stdout); Console.SetError(stderr); }
        run.Output = output.ToString();
        run.Errors = errors.ToString();
        return run;
    }

    // The last screen printed (the lines after the last "--- frame N ---").
    public string LastScreen => Output[Math.Max(0, Output.LastIndexOf("--- frame "))..];

    // A static method of a game class, called after the run.
    public dynamic Call(string type, string method, params object[] args) =>
        game.GetType(type).GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(null, args);

    // A static field or property of a game class, after the run.
    public dynamic Static(string type, string member)
    {
        Type t = game.GetType(type);
        return (object)t.GetField(member)?.GetValue(null) ?? t.GetProperty(member).GetValue(null);
    }
}
