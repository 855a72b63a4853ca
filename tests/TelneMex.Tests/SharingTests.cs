/*
 * Runs the player's sharing self-test against a separately started analysis service process and
 * against a port with nothing listening. Each test instance gets its own temporary root: the
 * service stores uploads under "received", the player writes its results under "out", and Dispose
 * deletes the whole root. The success test follows the receipt id to the stored upload and
 * compares its SHA-256 with the hash the service recorded. The failure test checks the status text
 * and that no outbox receipt was kept.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// Save sharing: ExplorerApp's --sharing-selftest against the stand-in analysis service
/// (stubs/AnalysisServer) on a free loopback port, and against a port where no service runs.
/// </summary>
public class SharingTests : IDisposable
{
    /// <summary>
    /// A fresh GUID per instance keeps parallel tests from sharing files; "N" formats it as 32 hex
    /// digits without hyphens.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "sharing-" + Guid.NewGuid().ToString("N"));

    string Out => Path.Combine(root, "out");

    string Received => Path.Combine(root, "received");

    public void Dispose() => Directory.Delete(root, true);

    static int FreePort()
    {
        // Port 0 lets the operating system choose a free port, which is read back and released for
        // the service or player to use.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // The service built beside the player: stubs/AnalysisServer/bin/CONFIG/net10.0.
    Process StartService(int port)
    {
        var bin = new DirectoryInfo(Path.GetDirectoryName(Player.Dll));
        // Climbs four directories from the player's output folder and reuses its configuration
        // folder name, so the service comes from the same build configuration.
        string dll = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "AnalysisServer", "bin", bin.Parent.Name, "net10.0", "AnalysisServer.dll");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { dll, port.ToString(), Received }) start.ArgumentList.Add(a);
        var service = Process.Start(start);
        var ready = service.StandardOutput.ReadLineAsync();
        // A null first line means standard output closed before the service reported it was
        // listening.
        if (!ready.Wait(TimeSpan.FromSeconds(30)) || ready.Result == null || !ready.Result.Contains("listening"))
        {
            // Kills the whole process tree before throwing, so no service process outlives the
            // failed start.
            service.Kill(true);
            throw new InvalidOperationException("the analysis stand-in did not start: " + service.StandardError.ReadToEnd());
        }
        return service;
    }

    Player.Result SelfTest(int port, int frames) =>
        Player.Run(Path.Combine(root, "home"), frames, null, "--scene", "TelneMex.ExplorerApp", "--sharing-selftest", Out,
            "--analysis-endpoint", "http://127.0.0.1:" + port + "/api/telnemex/saves");

    static string Field(string file, string name) => JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty(name).GetString();

    [Fact]
    public void TheSelfTestUploadIsHeldByTheServiceWithTheSubmittedHash()
    {
        int port = FreePort();
        using var service = StartService(port);
        try
        {
            var run = SelfTest(port, 20000);
            Player.EndsIn(run, "SAVE_SHARING_TEST_OK");
            // The receipt's id names the folder where the service holds this upload.
            string held = Path.Combine(Received, Field(Path.Combine(Out, "sharing-receipt.json"), "id"));
            // Lowercase hex is the form the recorded sha256 value is compared against.
            string sha256 = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(Path.Combine(held, "save.analysis.json.gz"))));
            Assert.Equal(Field(Path.Combine(held, "submission.json"), "sha256"), sha256);
        }
        finally { service.Kill(true); }
    }

    [Fact]
    public void WithTheServiceStoppedTheUploadFailsAndKeepsNoReceipt()
    {
        // The self-test throws on the failed upload and runs on until the frame bound.
        var run = SelfTest(FreePort(), 3000);
        Assert.DoesNotContain("SAVE_SHARING_TEST_OK", run.Output);
        string status = File.ReadAllText(Path.Combine(Out, "sharing-status.txt"));
        Assert.StartsWith("Save was not submitted: ", status);
        Assert.EndsWith(" Local save is safe.", status);
        Assert.True(File.Exists(Path.Combine(Out, "synthetic-world.json")));
        Assert.False(File.Exists(Path.Combine(Out, "Analysis outbox", "latest-receipt.json")));
    }
}
