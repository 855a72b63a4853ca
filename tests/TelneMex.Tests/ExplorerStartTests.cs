using System.Text.Json;
using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// ExplorerApp from the title to a saved island, as a user plays it through the player: New Game,
/// Generate World, Add stranding, Land this group, some hours at 360×, Save; then Continue.
/// </summary>
public class ExplorerStartTests : IClassFixture<ExplorerStartTests.Island>
{
    // One island for the class: made once, its save read right after, so either test may run first.
    public class Island : IDisposable
    {
        public readonly string Home = Directory.CreateTempSubdirectory("telnemex-start").FullName;
        public readonly Player.Result Run;
        public readonly string Save, Refused;
        public readonly bool Backup;

        public Island()
        {
            // The size slider is moved to 3. A click on a text field's contents focuses it: the
            // capacity (180), aboard (100), then the first field beginning with 1 is the minimum,
            // and 4 the maximum.
            Run = Player.Run(Home, 3000, Player.Lines(
                "wait 20", "click New Game", "click First shore", "type Test cove", "slide Island size 3", "click Tropical",
                "click Generate World", "click Add stranding", "click Deliberate castaways",
                "click Departure", "click London", "type Porto", "click Porto ·",
                "click Destination", "click New York", "type Denver", "click Denver ·",
                "click 180", "type abc", "click Generate group preview", "shot " + Path.Combine(Home, "refused.png"),
                "click abc", "type 50", "click 100", "type 20", "click 1", "type 3", "click 4", "type 3",
                "click Generate group preview", "click Land this group",
                "key Space", "click 360", "wait 300", "click Save", "wait 1", "click Menu", "click Exit"),
                "--scene", "TelneMex.ExplorerApp");
            string path = Player.SavePath(Home);
            Save = File.ReadAllText(path);
            Backup = File.Exists(path + ".bak");
            Refused = File.ReadAllText(Path.Combine(Home, "refused.png.txt"));
        }

        public void Dispose() => Directory.Delete(Home, true);
    }

    readonly Island island;

    public ExplorerStartTests(Island island) => this.island = island;

    [Fact]
    public void NewIslandWithAStrandedGroupIsSaved()
    {
        Player.Played(island.Run);
        Assert.Contains("Transport capacity: Enter a whole number.", island.Refused);
        Assert.True(island.Backup);
        var save = JsonDocument.Parse(island.Save).RootElement;
        Assert.Equal("Test cove", save.GetProperty("seed").GetString());
        Assert.Equal(3, save.GetProperty("islandSize").GetInt32());
        Assert.Equal("Tropical", save.GetProperty("mode").GetString());
        Assert.False(save.GetProperty("paradise").GetBoolean());
        var incident = save.GetProperty("survivors").GetProperty("incidents")[0];
        Assert.Equal("OPO", incident.GetProperty("origin").GetProperty("code").GetString());
        Assert.Equal("DEN", incident.GetProperty("destination").GetProperty("code").GetString());
        var people = save.GetProperty("survivors").GetProperty("people").EnumerateArray().ToList();
        Assert.Equal(3, people.Count);
        Assert.All(people, p => Assert.NotEmpty(p.GetProperty("notes").EnumerateArray()));
        Assert.All(people, p => Assert.NotEmpty(p.GetProperty("decisions").EnumerateArray()));
        // The island starts at 14:00; five hours at 360× have passed.
        Assert.True(save.GetProperty("ecology").GetProperty("hour").GetInt32() >= 18, island.Save[..200]);
    }

    [Fact]
    public void ContinueBringsBackTheSamePeople()
    {
        var saved = JsonDocument.Parse(island.Save).RootElement;
        string shot = Path.Combine(island.Home, "continued.png");
        var r = Player.Run(island.Home, 1500, Player.Lines("wait 20", "click Continue", "click Survivors", "wait 2", "shot " + shot, "click Menu", "click Exit"),
            "--scene", "TelneMex.ExplorerApp");
        Player.Played(r);
        string screen = File.ReadAllText(shot + ".txt");
        var people = saved.GetProperty("survivors").GetProperty("people").EnumerateArray().Select(p => p.GetProperty("name").GetString()).ToList();
        Assert.Contains("Survivors · " + people.Count, screen);
        Assert.All(people, name => Assert.Contains("\t" + name + " · ", screen));
        int hour = saved.GetProperty("ecology").GetProperty("hour").GetInt32();
        Assert.Contains($"Day {hour / 24 + 1} · {hour % 24:00}:", screen);
        var again = JsonDocument.Parse(File.ReadAllText(Player.SavePath(island.Home))).RootElement;
        Assert.Equal(saved.GetProperty("worldRunId").GetString(), again.GetProperty("worldRunId").GetString());
        Assert.Equal(saved.GetProperty("cameraPosition").ToString(), again.GetProperty("cameraPosition").ToString());
    }
}
