/*
 * Drives the program the player runs without a --scene switch, each test in its own temporary home
 * passed as XDG_CONFIG_HOME. Results are read from telnemex-island.json and its .bak, parsed with
 * JsonUtility into IslandSave, and from the tab-separated captures that shot steps write into the
 * home, the player's working directory.
 */
using UnityEngine;
using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// IslandApp, the fallback program: the player with no --scene, driven by an input script; each
/// run has its own XDG_CONFIG_HOME and is read back from telnemex-island.json (the quit saves it)
/// and from the screen captures.
/// </summary>
public class IslandAppTests : IDisposable
{
    /// <summary>
    /// The GUID keeps the homes of concurrent tests apart; Dispose deletes the home recursively.
    /// </summary>
    readonly string home = Path.Combine(Path.GetTempPath(), "island-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Fixed save location under the home; .bak files sit beside it.
    /// </summary>
    string SavePath => Path.Combine(home, "unity3d", "DefaultCompany", "TelneMex", "telnemex-island.json");

    IslandSave Load(string path) => JsonUtility.FromJson<IslandSave>(File.ReadAllText(path));

    public void Dispose() => Directory.Delete(home, true);

    /// <summary>
    /// Only the output is returned, and the exit code is not checked.
    /// </summary>
    string Run(int frames, params string[] script) => Player.Run(home, frames, Player.Lines(script)).Output;

    [Fact]
    public void PlayingAt30TimesTicksHoursAndSavesEverySixth()
    {
        // Two frames take the clicks; 18 frames at 30× and 1/60 s a frame are nine hours.
        Run(20, "click 30×", "click Play");
        var save = Load(SavePath);
        Assert.Equal(9, save.hour);
        Assert.True(save.people[0].hydration < 76, "needs fall as hours pass");
        // The backup holds the hour-6 save, the last periodic save before the quit's save at hour
        // 9.
        Assert.Equal(6, Load(SavePath + ".bak").hour);
    }

    [Fact]
    public void AnEditedProfileIsAppliedAndAnEmptyNameRefused()
    {
        // Applying an empty name is refused, and the profile stays open for the next name.
        // Reopening it, typing Zed and cancelling must leave Ada in place.
        Run(40, "click Edit original survivor", "type ", "click Apply profile", "shot refused",
            "type Ada", "click Male", "slide Curiosity 80", "slide Navigation 70", "click Apply profile",
            "click Edit original survivor", "type Zed", "click Cancel");
        Assert.Contains("\tEnter a name.", File.ReadAllText(Path.Combine(home, "refused.txt")));
        var survivor = Load(SavePath).people[0];
        Assert.Equal(("Ada", "Female", 80f, 70f), (survivor.name, survivor.sex, survivor.Trait("Curiosity"), survivor.Skill("Navigation")));
    }

    [Fact]
    public void StartEventAddsTheGroupAndItsIncident()
    {
        Run(20, "click Introduce survivors", "click Generate group preview", "click Start event");
        var save = Load(SavePath);
        // The original survivor is id 1, and the three arrivals follow as 2 to 4.
        Assert.Equal(new[] { 1, 2, 3, 4 }, save.people.Select(p => p.id));
        var incident = Assert.Single(save.incidents);
        // The default preview is a London to New York flight with a manifest of 100.
        Assert.Equal(("LHR", "JFK", 100), (incident.origin.code, incident.destination.code, incident.manifest.Count));
        Assert.Equal("3 people arrived: Plane crash. Introduced by you.", save.events.Last().text);
    }

    [Fact]
    public void EventsStopAtFortyLivingResidentsWithTheCountMessage()
    {
        // Thirteen groups of three fill the island; the fourteenth preview is refused.
        var script = Enumerable.Repeat(new[] { "click Introduce survivors", "click Generate group preview", "click Start event" }, 13).SelectMany(s => s).ToList();
        script.AddRange(new[] { "click Introduce survivors", "click Generate group preview", "shot full" });
        Run(60, script.ToArray());
        Assert.Equal(40, Load(SavePath).people.Count);
        Assert.Contains("\tCheck the survivor, crew and outcome counts.", File.ReadAllText(Path.Combine(home, "full.txt")));
    }

    [Fact]
    public void HoldingDPansTheCameraSoTheResidentsLabelMovesLeft()
    {
        Run(70, "wait 30", "shot before", "hold D 30", "shot after");
        // Splitting on tab and comma puts the kind at index 0 and the rect's x at index 1, parsed
        // in the invariant culture.
        float LabelX(string shot) => float.Parse(File.ReadAllLines(Path.Combine(home, shot + ".txt")).Single(l => l.EndsWith("\t● Original survivor")).Split('\t', ',')[1], System.Globalization.CultureInfo.InvariantCulture);
        // The label must move more than 100 pixels left for the test to pass.
        Assert.True(LabelX("after") < LabelX("before") - 100, LabelX("before") + " → " + LabelX("after"));
    }

    [Fact]
    public void ACorruptSaveIsLeftOnDiskAndANewRunStarts()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        // A truncated JSON array makes the save unreadable.
        File.WriteAllText(SavePath, "{\"hour\": 5, \"people\": [ broken");
        Run(5, "shot start");
        Assert.Contains("\tCould not read saved run; existing save was left on disk.", File.ReadAllText(Path.Combine(home, "start.txt")));
        // The quit's save keeps the unread file as its backup.
        Assert.Equal("{\"hour\": 5, \"people\": [ broken", File.ReadAllText(SavePath + ".bak"));
        var save = Load(SavePath);
        // The fresh run has version 1, hour 0 and only the original survivor.
        Assert.Equal((1, 0, "Original survivor"), (save.version, save.hour, Assert.Single(save.people).name));
    }
}
