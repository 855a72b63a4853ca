/*
 * Builds a tropical world and a survivor engine, lands one group, runs one world tick and then one
 * engine tick, and checks every living person's record of the hour. Exactly one considered action
 * must be marked selected, and it must hold the top score. Its key and the current hour must be
 * recorded, and the newest decision text must quote its score and its three largest factors.
 */
using UnityEngine;
using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// Every survivor's options come from SurvivorEngine's choice builder; one simulated hour must let
/// each living person rank them and record the pick.
/// </summary>
public class ChoicesTests
{
    [Fact]
    public void AnHourHasEveryLivingPersonChooseAndRecordTheWeightedPick()
    {
        RoutePopulation.Load();
        var world = new LivingWorld(new WorldGenerator(new WorldSettings { seed = "Choices-hour", mode = "Tropical" }), null);
        var engine = new SurvivorEngine(world, null);
        // The plan fixes minimum, maximum, capacity and aboard at four, with no crew and no
        // deaths.
        engine.Add(SurvivorGroups.Generate(new StrandingPlan { scenario = 9, min = 4, max = 4, capacity = 4, aboard = 4, crew = 0, deaths = 0, origin = RoutePopulation.locations[0], destination = RoutePopulation.locations[1] }, engine.state, world.state.hour));
        world.Tick(); engine.Tick();
        var living = engine.state.people.Where(p => !p.dead).ToList();
        Assert.NotEmpty(living);
        foreach (var p in living)
        {
            var pick = Assert.Single(p.consideredActions, a => a.selected);
            // Ties are allowed: the pick's score only has to equal the maximum, not exceed every
            // other score.
            Assert.Equal(p.consideredActions.Max(a => a.score), pick.score);
            Assert.Equal(pick.key, p.chosenActionKey);
            Assert.Equal(world.state.hour, p.lastChoiceHour);
            // Factors are ranked by magnitude, so a -3.0 factor outranks a +2.0 one. The format
            // writes 2.35 as "+2.4", -1 as "-1.0" and zero as "0".
            var top = pick.factors.OrderByDescending(f => Mathf.Abs(f.value)).Take(3).Select(f => f.key + " " + f.value.ToString("+0.0;-0.0;0"));
            Assert.Contains("[weighted score " + pick.score.ToString("0.0") + ": " + string.Join(", ", top) + "]", p.decisions[0].text);
        }
    }
}
