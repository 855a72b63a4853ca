using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// ExplorerApp's self-test switches (the second half of them): each drives the real game on a world
/// of its own, writes its files into the folder given and prints its _OK line before it quits.
/// --contact-review ends in its completion line; --animation-selftest stops at its
/// humanoid-rig check (no rig under the stand-in).
/// </summary>
public class SelfTestsB : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("selftests-b").FullName;

    public void Dispose() => Directory.Delete(root, true);

    string Out => Path.Combine(root, "out");

    Player.Result SelfTest(params string[] args) =>
        Player.Run(Path.Combine(root, "home"), 60000, null, ["--scene", "TelneMex.ExplorerApp", .. args, "--light-ui"]);

    [Theory]
    [InlineData("--notification-selftest", "NOTIFICATIONS_DISABLED_TEST_OK", "notification-test-save.json")]
    [InlineData("--overlay-selftest", "OVERLAY_CAMERA_TEST_OK", "journal-map-2560.png")]
    [InlineData("--wildfire-visual-selftest", "WILDFIRE_VISUAL_TEST_OK", "vegetation-fire-night.png")]
    [InlineData("--controls-selftest", "CONTROLS_TEST_OK", "settings-sharing.png")]
    [InlineData("--feedback-selftest", "ANIMATION_FEEDBACK_TEST_OK", "Animation feedback/notes.json")]
    [InlineData("--size-selftest", "ISLAND_SIZE_RUNTIME_TEST_OK", "island-size-10.png")]
    [InlineData("--contact-review", "CONTACT_REVIEW_COMPLETE", "contact-review.json")]
    public void TheSelfTestEndsInItsOkLine(string name, string ok, string file)
    {
        Player.EndsIn(SelfTest(name, Out), ok);
        Assert.True(File.Exists(Path.Combine(Out, file)), file);
    }

    [Fact]
    public void TheHudReviewPublishesItsStateUntilFinishAppears()
    {
        string state = Path.Combine(Out, "ui-state.json");
        var finish = Task.Run(async () =>
        {
            for (int i = 0; i < 900 && !File.Exists(state); i++) await Task.Delay(200);
            File.WriteAllText(Path.Combine(Out, "finish"), "");
        });
        var run = SelfTest("--hud-review", Out);
        Assert.True(run.ExitCode == 0 && finish.IsCompletedSuccessfully, run.Output);
        Assert.Contains("\"ready\": true", File.ReadAllText(state));
    }

    [Fact]
    public void TheDayFourReplayFollowsItsPeopleThroughAnHourOfASavedIsland()
    {
        // A plane crash of 80 aboard that all reach a size-1 island: people 1 to 80, among them the
        // eleven the replay follows. Landing saves the island.
        string home = Path.Combine(root, "home");
        var landed = Player.Run(home, 3000, Player.Lines(
            "wait 20", "click New Game", "slide Island size 1", "click Tropical", "click Generate World",
            "click Add stranding", "click 180", "type 80", "click 100", "type 80", "click 1", "type 80", "click 4", "type 80",
            "click Generate group preview", "click Land this group", "click Menu", "click Exit"), "--scene", "TelneMex.ExplorerApp");
        Player.Played(landed);
        string save = Player.SavePath(home);
        Player.EndsIn(SelfTest("--day-four-replay", Out, save), "DAY_FOUR_REPLAY_OK");
        var tracked = File.ReadAllLines(Path.Combine(Out, "tracked-survivors.txt"));
        Assert.Equal(11, tracked.Count(l => l.Contains(" before ")));
        Assert.Equal(11, tracked.Count(l => l.Contains(" after ")));
    }

    [Fact]
    public void TheSavedRunReplayFollowsItsPeopleToAnUrgentChangeOfPlanAndAWaterSearch()
    {
        // The size-10 island of seed Seed-14 runs empty for 69 simulated hours (4150 frames at 360×);
        // then 26 aboard a plane reach it, among them the five the replay follows (Tomas Smith, Luca
        // Smith and his son Daniel, Sofia Martin, Noah Garcia), and it is saved three hours later:
        // some have seen no fresh water yet, and in the two hours replayed one reconsiders under pressure.
        string home = Path.Combine(root, "home");
        var played = Player.Run(home, 6000, Player.Lines(
            "wait 20", "click New Game", "click First shore", "type Seed-14", "click Tropical", "click Generate World",
            "click 360", "wait 4150", "click Add stranding", "click 180", "type 80", "click 100", "type 26",
            "click 1", "type 26", "click 4", "type 26", "click Generate group preview", "click Land this group",
            "key Space", "click 360", "wait 181", "click Save", "wait 1", "click Menu", "click Exit"), "--scene", "TelneMex.ExplorerApp");
        Player.Played(played);
        string save = Player.SavePath(home);
        string before = File.ReadAllText(save);
        Player.EndsIn(SelfTest("--saved-run-replay", Out, save), "SAVED_RUN_REPLAY_OK");
        Assert.DoesNotContain("\"parentChildDistanceMetres\":-1", File.ReadAllText(Path.Combine(Out, "saved-run-replay.json")));
        Assert.Equal(before, File.ReadAllText(save));
    }
}
