using System.Diagnostics;
using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// Starts the game as a user would: the stand-in player (stubs/UnityPlayer) as a process, with a
/// frame bound, an optional --input script and its own XDG_CONFIG_HOME (persistentDataPath and
/// PlayerPrefs), and returns its exit code and output.
/// </summary>
public static class Player
{
    public record Result(int ExitCode, string Output);

    // The player built in the same configuration as these tests (bin/CONFIG/net10.0), under the
    // repository root that holds TelneMex.sln.
    public static readonly string Dll = Find();

    static string Find()
    {
        var here = new DirectoryInfo(AppContext.BaseDirectory);
        string config = here.Parent?.Name ?? "Debug";
        for (var d = here; d != null; d = d.Parent)
        {
            if (!File.Exists(Path.Combine(d.FullName, "TelneMex.sln"))) continue;
            foreach (var c in new[] { config, "Debug", "Release" })
            {
                string dll = Path.Combine(d.FullName, "stubs", "UnityPlayer", "bin", c, "net10.0", "UnityPlayer.dll");
                if (File.Exists(dll)) return dll;
            }
        }
        throw new FileNotFoundException("UnityPlayer.dll not found above " + AppContext.BaseDirectory + "; build TelneMex.sln");
    }

    /// <summary>
    /// Runs the player for at most <paramref name="frames"/> frames with <paramref name="script"/>
    /// (lines of the player's input language; none when null) and the given switches, in
    /// <paramref name="home"/> as XDG_CONFIG_HOME. A run longer than the timeout is killed and fails.
    /// </summary>
    public static Result Run(string home, int frames, string script, params string[] args)
    {
        Directory.CreateDirectory(home);
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = home, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Dll);
        start.ArgumentList.Add("--frames");
        start.ArgumentList.Add(frames.ToString());
        if (script != null)
        {
            string file = Path.Combine(home, "input-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, script);
            start.ArgumentList.Add("--input");
            start.ArgumentList.Add(file);
        }
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["XDG_CONFIG_HOME"] = home;
        using var p = Process.Start(start);
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEndAsync();
        if (!p.WaitForExit(TimeSpan.FromMinutes(6)))
        {
            p.Kill(true);
            throw new TimeoutException("the player ran over 6 minutes: " + string.Join(" ", args));
        }
        return new Result(p.ExitCode, output.Result + error.Result);
    }

    // An input script: the steps a line.
    public static string Lines(params string[] steps) => string.Join("\n", steps) + "\n";

    // ExplorerApp's save under a home.
    public static string SavePath(string home) => Directory.GetFiles(home, "world-explorer-v1.json", SearchOption.AllDirectories).Single();

    // The run quit by itself and every step was taken.
    public static void Played(Result r)
    {
        Assert.True(r.ExitCode == 0, r.Output);
        Assert.DoesNotContain("no control took", r.Output);
    }

    // The run quit by itself after printing its OK line.
    public static void EndsIn(Result run, string ok) => Assert.True(run.ExitCode == 0 && run.Output.Contains(ok), run.Output);
}
