using System.Diagnostics;

namespace Program.Tests;

// Runs the game from its start (the built WazHack.dll) in a process of its own, with a key script and a data folder,
// and returns what the text screen printed. The stand-in host keeps static state, so each run is a new process.
public static class GameRun
{
    public static string NewDataDir() => Directory.CreateTempSubdirectory("wazhack-").FullName;

    public static string Run(string keys, string dataDir = null)
    {
        dataDir ??= NewDataDir();
        string script = Path.Combine(dataDir, "keys.txt");
        File.WriteAllText(script, keys);
        string dll = Path.Combine(AppContext.BaseDirectory, "WazHack.dll");
        var psi = new ProcessStartInfo("dotnet", $"\"{dll}\" \"{script}\" \"{dataDir}\"")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        using var p = Process.Start(psi)!;
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        if (!p.WaitForExit(120_000)) { p.Kill(true); throw new TimeoutException("the game did not end:\n" + output); }
        Assert.True(p.ExitCode == 0, $"exit {p.ExitCode}\n{err.Result}");
        return output;
    }

    // The last screen printed (the lines after the last "--- frame N ---").
    public static string LastScreen(string output) => output[(output.LastIndexOf("--- frame ") is var i && i >= 0 ? i : 0)..];
}
