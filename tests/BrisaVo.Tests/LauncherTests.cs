/*
 * Starts the launcher as a separate mono process against a throwaway install and checks its exit
 * code and the report it writes into the file named by its last argument. Install writes a
 * two-game list and a release folder with a checksummed manifest. Run starts the process and reads
 * the report back, and Verify wraps Run for the --verify mode. Each test builds one install, may
 * damage it, and then checks the verdict.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using Xunit;

// Runs the built BrisaVo.exe under mono on installs made in a temporary folder.
public class LauncherTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder, and Dispose
    /// deletes it recursively, including the fake home under it.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("brisavo").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    // The launcher with a games.json of its own, and a TelneMex release under games/telnemex.
    void Install(string relativeRoot = "games/telnemex", bool listExecutable = true)
    {
        // The copied launcher runs with this folder as its working directory, beside the
        // games.json written next.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "BrisaVo.exe"), Path.Combine(dir, "BrisaVo.exe"));
        // The telnemex entry takes its root from the argument, which the escape case sets to a
        // path that leaves the folder. The rogue-racing entry has no root and carries mode
        // delegate-rogue instead.
        File.WriteAllText(Path.Combine(dir, "games.json"), JsonSerializer.Serialize(new { schema = 1, games = new object[] {
            new { id = "telnemex", title = "TelneMex", relativeRoot, version = "0.10.3" },
            new { id = "rogue-racing", title = "Rogue Racing", version = "current", mode = "delegate-rogue" } } }));
        var root = Directory.CreateDirectory(Path.Combine(dir, "games", "telnemex")).FullName;
        File.WriteAllText(Path.Combine(root, "run.sh"), "#!/bin/sh\n");
        File.WriteAllText(Path.Combine(root, "data.txt"), "island");
        // Each manifest entry holds the lower-case hex SHA-256 and the byte size of the file as
        // written. With listExecutable false, run.sh drops out of the list while the manifest
        // still names it as the executable, which is the unlisted case.
        var files = (listExecutable ? new[] { "run.sh", "data.txt" } : new[] { "data.txt" }).Select(f => new {
            path = f, sha256 = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(Path.Combine(root, f)))),
            size = new FileInfo(Path.Combine(root, f)).Length });
        File.WriteAllText(Path.Combine(root, "INSTALLED-RELEASE.json"), JsonSerializer.Serialize(new { id = "telnemex", version = "0.10.3", executable = "run.sh", files }));
    }

    (int code, string output) Run(params string[] args)
    {
        var start = new ProcessStartInfo("mono") { WorkingDirectory = dir };
        start.ArgumentList.Add(Path.Combine(dir, "BrisaVo.exe"));
        foreach (var a in args) start.ArgumentList.Add(a);
        // HOME points into the temporary folder and XDG_DATA_HOME is removed, so per-user data
        // resolves under dir/home; the Rogue Racing test builds its install there.
        start.Environment["HOME"] = Path.Combine(dir, "home");
        start.Environment.Remove("XDG_DATA_HOME");
        using var p = Process.Start(start);
        p.WaitForExit();
        // The last argument is always the report file, relative to dir. If the launcher wrote
        // none, ReadAllText throws and the test fails.
        return (p.ExitCode, File.ReadAllText(Path.Combine(dir, args[^1])));
    }

    JsonElement Verify(string id, int expectedCode)
    {
        var (code, output) = Run("--verify", id, "out.json");
        Assert.Equal(expectedCode, code);
        return JsonDocument.Parse(output).RootElement;
    }

    [Fact]
    public void VerifyAcceptsGoodInstall()
    {
        Install();
        var r = Verify("telnemex", 0);
        Assert.True(r.GetProperty("ok").GetBoolean());
        Assert.Equal("0.10.3", r.GetProperty("version").GetString());
        Assert.Equal(Path.Combine(dir, "games", "telnemex", "run.sh"), r.GetProperty("executable").GetString());
    }

    [Theory]
    [InlineData("tampered", "Installed file verification failed: data.txt. Run the installer to repair.")]
    [InlineData("unlisted", "Game executable is missing from manifest")]
    [InlineData("escape", "Invalid game path")]
    [InlineData("unknown", "Sequence contains no matching element")]
    public void VerifyRefusesBadInstall(string fault, string status)
    {
        // For escape, games.json gets "../outside" as the root while the files still go under
        // games/telnemex. For unlisted, run.sh is left out of the manifest list.
        Install(fault == "escape" ? "../outside" : "games/telnemex", fault != "unlisted");
        var data = Path.Combine(dir, "games", "telnemex", "data.txt");
        // "islanD" has the same length as "island", so the recorded size still matches and only
        // the hash gives the change away.
        if (fault == "tampered") File.WriteAllText(data, "islanD");
        // The id "nope" is not in games.json. The expected status is the message of the LINQ
        // exception for a sequence with no match, passed through as the report text.
        var r = Verify(fault == "unknown" ? "nope" : "telnemex", 1);
        Assert.False(r.GetProperty("ok").GetBoolean());
        Assert.Equal(status, r.GetProperty("status").GetString());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void VerifyDelegatesRogueRacingToItsLauncher(bool installed)
    {
        Install();
        // LocalApplicationData under mono is HOME/.local/share.
        var root = Path.Combine(dir, "home", ".local", "share", "Programs", "ZenneVik", "RogueRacing");
        if (installed)
        {
            // The version folder, the launcher file, active-version.txt and that version's
            // FILE-MANIFEST.json together make the install count as present. The test expects
            // version 2.4.1 and the launcher path back.
            Directory.CreateDirectory(Path.Combine(root, "2.4.1"));
            File.WriteAllText(Path.Combine(root, "ZenneVikLauncher.exe"), "");
            File.WriteAllText(Path.Combine(root, "active-version.txt"), "2.4.1\n");
            File.WriteAllText(Path.Combine(root, "2.4.1", "FILE-MANIFEST.json"), "{\"version\":\"2.4.1\"}");
        }
        var r = Verify("rogue-racing", installed ? 0 : 1);
        if (!installed) Assert.StartsWith("Rogue Racing is not installed", r.GetProperty("status").GetString());
        else
        {
            Assert.Equal("2.4.1", r.GetProperty("version").GetString());
            Assert.Equal(Path.Combine(root, "ZenneVikLauncher.exe"), r.GetProperty("executable").GetString());
        }
    }

    [Fact]
    public void SelfTestWritesPass()
    {
        Install();
        // The self-test takes no game id; only the report path follows the flag.
        var (code, output) = Run("--selftest", "report.txt");
        Assert.Equal(0, code);
        Assert.StartsWith("PASS", output);
    }
}
