/*
 * Runs eleven ExplorerApp self-test switches, each as a separate player process. Each run has no
 * input script, a 3000-frame bound and --light-ui, with an output folder passed after the switch.
 * A case passes when the run exits with code 0, its output holds the expected OK line, and the
 * named file in that folder contains the given fragment.
 */
using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// ExplorerApp's self-test switches (the first half of them), each run through the player on the
/// worlds its coroutine builds: it must quit after its _OK line, having written the file named.
/// </summary>
public class SelfTestsA : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each theory case, so every switch gets its own root,
    /// deleted in Dispose.
    /// </summary>
    readonly string root = Directory.CreateTempSubdirectory("selftests-a").FullName;

    public void Dispose() => Directory.Delete(root, true);

    [Theory]
    [InlineData("--explorer-selftest", "EXPLORER_RUNTIME_TEST_OK", "selftest-world.json", "\"seed\":\"WorldReview-")]
    [InlineData("--ecology-selftest", "LIVING_WORLD_RUNTIME_ACCEPTANCE_OK", "runtime-acceptance.json", "\"worlds\": 4")]
    [InlineData("--survivor-selftest", "SURVIVOR_RUNTIME_TEST_OK", "survivor-test-save.json", "\"seed\":\"First shore\"")]
    [InlineData("--fire-selftest", "CAMPFIRE_RUNTIME_TEST_OK", "fire-save.json", "\"seed\":\"Fire-review\"")]
    [InlineData("--fire-pit-selftest", "FIRE_PIT_REUSE_TEST_OK", "fire-pit-test-world.json", "\"seed\":\"Fire-pit-reuse-0103\"")]
    [InlineData("--planning-selftest", "PLANNING_WEB_RUNTIME_TEST_OK", "planning-save.json", "\"seed\":\"Planning-review\"")]
    [InlineData("--expansion-selftest", "EXPANSION_RUNTIME_TEST_OK", "expansion-save.json", "\"seed\":\"Expansion-review\"")]
    [InlineData("--incident-selftest", "INCIDENT_RUNTIME_TEST_OK", "incident-validation.json", "\"tenStrandingProfiles\":true")]
    [InlineData("--region-selftest", "REGION_099_TEST_OK", "region-test-save.json", "\"seed\":\"Region-099\"")]
    [InlineData("--interaction-selftest", "INTERACTION_RUNTIME_TEST_OK", "interaction-save.json", "\"seed\":\"Interaction-review\"")]
    [InlineData("--paradise-selftest", "PARADISE_TEST_OK", "paradise-validation.json", "\"simulatedHours\":72")]
    public void TheSwitchQuitsAfterItsOkLine(string name, string ok, string file, string content)
    {
        string folder = Path.Combine(root, "out");
        // The output folder must come straight after the switch name.
        var run = Player.Run(Path.Combine(root, "home"), 3000, null, "--scene", "TelneMex.ExplorerApp", name, folder, "--light-ui");
        Player.EndsIn(run, ok);
        // Fragments are matched as plain substrings, so spacing such as "\"worlds\": 4" must match
        // the file's formatting exactly.
        Assert.Contains(content, File.ReadAllText(Path.Combine(folder, file)));
    }
}
