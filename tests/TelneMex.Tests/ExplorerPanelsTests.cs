/*
 * Lands one small temperate island once per test class through the player and keeps its parsed
 * save. Each test then gets a fresh home holding a copy of the island's saved files, so it
 * continues the same island without affecting the other tests. A test scripts Continue, its own
 * panel steps, then Menu and Exit. It checks either the captures its shot steps wrote or the JSON
 * files the game wrote, usually against the fixture's save.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// ExplorerApp's panels on a living island, each opened as a user would through the player: one
/// small island is landed and saved once, and every test continues it in its own copy.
/// </summary>
public class ExplorerPanelsTests : IClassFixture<ExplorerPanelsTests.Island>, IDisposable
{
    // A temperate island of size 1, the default plane crash landed, an hour at 360×, then
    // Menu (which saves) and Exit.
    public class Island : IDisposable
    {
        /// <summary>
        /// Created when the fixture is built and deleted recursively in Dispose, so every test
        /// copies from the same landed island.
        /// </summary>
        public readonly string Home = Directory.CreateTempSubdirectory("telnemex-panels").FullName;
        public readonly Player.Result Run;
        public readonly JsonElement Save;

        public Island()
        {
            // The bound of 2000 frames must cover the whole script, including the 60-frame wait at
            // 360×.
            Run = Player.Run(Home, 2000, Player.Lines("click New Game", "slide Island size 1", "click Temperate", "click Generate World",
                "click Add stranding", "click Generate group preview", "click Land this group",
                "click Play", "click 360×", "wait 60", "click Menu", "click Exit"), "--scene", "TelneMex.ExplorerApp");
            // SavePath throws unless exactly one world-explorer-v1.json exists under the home.
            Save = JsonDocument.Parse(File.ReadAllText(Player.SavePath(Home))).RootElement;
        }

        public void Dispose() => Directory.Delete(Home, true);
    }

    readonly Island island;
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own copy and its own deletion in
    /// Dispose.
    /// </summary>
    readonly string home = Directory.CreateTempSubdirectory("telnemex-panel").FullName;

    public ExplorerPanelsTests(Island island)
    {
        this.island = island;
        // Rechecked in every constructor, so a failed landing fails each test with the player's
        // output.
        Player.Played(island.Run);
        // Only files whose full path contains "unity3d" are copied, which leaves out the fixture's
        // input scripts and captures.
        foreach (var file in Directory.GetFiles(island.Home, "*", SearchOption.AllDirectories).Where(f => f.Contains("unity3d")))
        {
            // Keeping the relative layout lets SavePath find the copied save under the new home.
            string copy = Path.Combine(home, Path.GetRelativePath(island.Home, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
    }

    public void Dispose() => Directory.Delete(home, true);

    // Continues the copied island, plays the steps and quits through Menu and Exit.
    Player.Result Continue(int frames, params string[] steps) =>
        Player.Run(home, frames, Player.Lines(steps.Prepend("click Continue").Append("click Menu").Append("click Exit").ToArray()), "--scene", "TelneMex.ExplorerApp");

    // A capture taken by the step "shot NAME": one control a line, kind, rect and text.
    string[][] Shot(string name) => File.ReadAllLines(Path.Combine(home, name + ".txt")).Select(l => l.Split('\t')).ToArray();

    // A profile's text is drawn a word a label; joined back it reads as written, less line breaks.
    static string Joined(string[][] shot) => string.Concat(shot.Select(c => c[2]));

    List<JsonElement> People => island.Save.GetProperty("survivors").GetProperty("people").EnumerateArray().ToList();

    [Fact]
    public void RosterViewListsTheLandedPeople()
    {
        // The shot gets a full path under home, and Shot reads home/NAME.txt, so the capture is
        // view.txt.
        Player.Played(Continue(600, "click Survivors", "click View:", "click Arrival groups", "wait 1", "shot " + Path.Combine(home, "view")));
        var view = Shot("view");
        // The group's button label carries the number of people in the fixture's save.
        Assert.Contains(view, c => c[0] == "Button" && c[2] == "▾ Plane crash · group 1 (" + People.Count + ")");
        Assert.All(People, p => Assert.Contains(view, c => c[0] == "Button" && c[2].StartsWith(p.GetProperty("name").GetString() + " · ")));
    }

    [Fact]
    public void CharacterJournalHoldsTheirEntries()
    {
        var person = People[0];
        // The save's first person is opened by clicking their name in the Survivors panel.
        Player.Played(Continue(600, "click Survivors", "click " + person.GetProperty("name").GetString(), "click Personal journal", "wait 1", "shot " + Path.Combine(home, "journal")));
        string journal = Joined(Shot("journal"));
        Assert.Contains("Personal journal", journal);
        var notes = person.GetProperty("notes").EnumerateArray().ToList();
        Assert.NotEmpty(notes);
        // Line breaks are dropped from each note because Joined concatenates the labels with none.
        Assert.All(notes, n => Assert.Contains(n.GetProperty("text").GetString().Replace("\n", ""), journal));
    }

    [Fact]
    public void DragAcrossTheIslandSetsTheRegionFilter()
    {
        // The island is ready for the pointer some frames after Continue.
        Player.Played(Continue(600, "wait 40", "mouse 300 200", "drag 700 500", "wait 1", "shot " + Path.Combine(home, "region")));
        // The drag runs from (300, 200) to (700, 500) across the island view.
        Assert.Contains(Shot("region"), c => c[2].StartsWith("Region filter active."));
        // The region is read from the copy's own save, written by the Menu step after the drag,
        // and must hold four entries.
        Assert.Equal(4, JsonDocument.Parse(File.ReadAllText(Player.SavePath(home))).RootElement.GetProperty("sidebarRegion").GetArrayLength());
    }

    [Fact]
    public void IslandLogFindsAPersonsAction()
    {
        // The last person in the save is the one searched for.
        string name = People[^1].GetProperty("name").GetString();
        // These texts come from the fixture's save; since the copy continues from it, they must
        // still be listed in the log.
        var actions = island.Save.GetProperty("survivors").GetProperty("history").EnumerateArray()
            .Where(e => e.GetProperty("name").GetString() == name && e.GetProperty("kind").GetString() == "Action started").Select(e => e.GetProperty("text").GetString()).ToList();
        Assert.NotEmpty(actions);
        Player.Played(Continue(600, "click Island log", "type " + name, "click Actions", "wait 1", "shot " + Path.Combine(home, "log"), "click Close"));
        var log = Shot("log");
        Assert.Contains(log, c => c[0] == "Label" && actions.Contains(c[2]));
        Assert.Contains(log, c => c[0] == "Button" && c[2] == name);
        // Typing the name filters the log: no button may carry any other person's name.
        Assert.DoesNotContain(log, c => c[0] == "Button" && People.Any(p => p.GetProperty("name").GetString() == c[2] && c[2] != name));
    }

    [Fact]
    public void AuditReportsItsThreeYears()
    {
        // Three runs of 1095 days, three days a frame.
        Player.Played(Continue(2000, "click World", "click World systems", "click Audit", "click Run 3-year comparative audit", "wait 1110", "shot " + Path.Combine(home, "audit")));
        // Only the text column of each control is kept.
        var audit = Shot("audit").Select(c => c[2]).ToList();
        Assert.Contains("Comparative audit complete. No inhabitants added.", audit);
        // The label after "N people · " names each audited approach, and the three must appear in
        // this order.
        Assert.Equal(new[] { "Distributed managed budget (not survivor AI)", "One local harvesting area", "Strip harvesting" },
            audit.Select(t => Regex.Match(t, @"^\d+ people · (.+)$")).Where(m => m.Success).Select(m => m.Groups[1].Value));
        // One line per run, each over a 365-day final year. The wait of 1110 frames leaves 15
        // frames beyond the 1095 that three 1095-day runs need at three days a frame.
        Assert.Equal(3, audit.Count(t => t.StartsWith("Final-year energy-short days ") && t.Contains(" / 365 ")));
    }

    [Fact]
    public void ExportFileHoldsTheExperiments()
    {
        Player.Played(Continue(600, "click World", "click Routines and experiments", "click Export experiment log", "wait 1", "click Close"));
        string save = Player.SavePath(home);
        // The export sits in "Experiment exports" beside the save; Single fails unless exactly one
        // experiments file was written.
        var export = JsonDocument.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(save), "Experiment exports"), "experiments-*.json").Single())).RootElement;
        Assert.Equal(island.Save.GetProperty("seed").GetString(), export.GetProperty("world").GetString());
        // The ideas are read from the copy's save after the export run, which Menu saved again,
        // not from the fixture's save.
        var saved = JsonDocument.Parse(File.ReadAllText(save)).RootElement.GetProperty("survivors").GetProperty("people").EnumerateArray()
            .ToDictionary(p => p.GetProperty("id").GetInt32(), p => p.GetProperty("ideas").EnumerateArray().Select(i => i.GetProperty("id").GetString()).ToList());
        var exported = export.GetProperty("people").EnumerateArray()
            .ToDictionary(p => p.GetProperty("id").GetInt32(), p => p.GetProperty("ideas").EnumerateArray().Select(i => i.GetProperty("id").GetString()).ToList());
        // Guards against two empty idea lists passing the equality check below.
        Assert.NotEmpty(exported.Values.SelectMany(i => i));
        // Each person id must map to the same idea ids in the same order in both files.
        Assert.Equal(saved, exported);
    }

    [Fact]
    public void ReboundKeySurvivesARestart()
    {
        // D is Move right's key, so Move forward takes it and Move right gets W.
        Player.Played(Continue(600, "click World", "click Settings and controls", "click W", "key D", "click Switch to full screen", "click Low", "click Back"));
        // A second run from the title screen, without Continue, so the bindings and display
        // choices must be read back from the home.
        Player.Played(Player.Run(home, 600, Player.Lines("click Settings", "wait 1", "shot " + Path.Combine(home, "settings"), "click Back", "click Exit"), "--scene", "TelneMex.ExplorerApp"));
        var settings = Shot("settings").Select(c => c[2]).ToList();
        // In the capture, the control after an action's label is its key button.
        Assert.Equal("D", settings[settings.IndexOf("Move forward") + 1]);
        Assert.Equal("W", settings[settings.IndexOf("Move right") + 1]);
        Assert.Contains("Switch to windowed · F11", settings);
        Assert.Contains("[x] Low", settings);
    }

    [Fact]
    public void SubmittedNoteIsInNotesAndAnEmptyOneIsNot()
    {
        // Submit note stays disabled while the note is empty, so the first click is never taken.
        var r = Continue(1500, "click World", "click Animation preview", "click Digging", "click Submit note",
            "type Hands slip off the spade.", "click Submit note", "wait 1", "shot " + Path.Combine(home, "preview"),
            "key Escape", "key Escape", "wait 1", "shot " + Path.Combine(home, "back"));
        // The exit code is checked directly instead of through Played, because one step is meant
        // to go untaken.
        Assert.Equal(0, r.ExitCode);
        // The player reports exactly one untaken step, and the next assertion shows it is the
        // first Submit note click.
        Assert.Single(r.Output.Split('\n'), l => l.StartsWith("UnityPlayer: no control took"));
        Assert.Contains("no control took \"click Submit note\"", r.Output);
        string folder = Path.Combine(Path.GetDirectoryName(Player.SavePath(home)), "Animation feedback");
        var note = Assert.Single(JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "notes.json"))).RootElement.GetProperty("notes").EnumerateArray());
        Assert.Equal("Hands slip off the spade.", note.GetProperty("comment").GetString());
        // The Digging preview records its motion as "Dig".
        Assert.Equal("Dig", note.GetProperty("motion").GetString());
        // The snapshot is named relative to the feedback folder.
        Assert.True(File.Exists(Path.Combine(folder, note.GetProperty("snapshot").GetString())));
        Assert.Contains(Shot("preview"), c => c[2] == "Submitted for this action · 1");
        // The two Escapes return to a screen that shows the Island log button.
        Assert.Contains(Shot("back"), c => c[0] == "Button" && c[2] == "Island log");
    }
}
