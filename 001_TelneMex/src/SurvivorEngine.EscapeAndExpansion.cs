/*
 * Runs a survivor's escape from the island by raft, and checks that the simulation's newer systems
 * work together. Rafts are built elsewhere, then given a near-shore trial that succeeds at random,
 * then used for a departure that moves the person from the island population into the off-island
 * list. EscapeChoices offers each of these steps as a weighted choice only when the person meets
 * the same kind of gates that the action methods check. CheckExpansion changes the live shared
 * state step by step, and each later section depends on the positions, cells and structures that
 * earlier ones left behind.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelneMex
{
    public partial class SurvivorEngine
    {
        /// <summary>
        /// The trial needs a raft with at least 120 kg of material within 12 m. The pass chance is
        /// .25 plus .005 per Construction point plus .003 per Navigation point, clamped to 0–1. For
        /// example, Construction 40 and Navigation 20 give .25 + .2 + .06 = .51. Every call rolls
        /// again, so a failed trial clears an earlier pass. A failure also records a six-hour
        /// (21600 s) cooldown for "raft-trial".
        /// </summary>
        public bool TestEscapeCraft(Person p, StructureRecord raft) { if (raft == null || raft.materialKg < 120f || Vector3.Distance(raft.position, p.position) > 12f) return false; raft.seaworthyTested = rng.NextDouble() < Mathf.Clamp01(.25f + p.Skill("Construction") * .005f + p.Skill("Navigation") * .003f); Record(p, raft.seaworthyTested ? "Action completed" : "Action failed", "Near-shore raft trial " + (raft.seaworthyTested ? "passed; this is not proof of ocean safety." : "failed. More checking or repair is needed.")); if (!raft.seaworthyTested) RememberFailedAttempt(p, "raft-trial", 6 * 3600f, "The raft trial did not establish a usable craft."); SetAction(p, "Testing the raft", "I checked flotation and lashings close to shore."); return raft.seaworthyTested; }
        /// <summary>
        /// Only carried lots (structureId 0) count toward cargo. Water must be Eligible and food
        /// must be edible. Cargo is summed before any lot is emptied, so the departure record keeps
        /// the real amounts. After the gates pass, every carried lot is zeroed into the export
        /// ledger, including ineligible ones. Carried wood and torch fuel are taken off the
        /// personal-wood ledger. The person is then removed from state.people, added to
        /// offIslandPeople once, marked at sea in every incident manifest, and camps are rebuilt
        /// without them.
        /// </summary>
        public bool AttemptDeparture(Person p, StructureRecord raft) { float cargoW = world.state.water.Where(w => w.ownerId == p.id && w.structureId == 0 && w.Eligible).Sum(w => w.litres); float cargoF = world.state.food.Where(f => f.ownerId == p.id && f.structureId == 0 && LivingWorld.IsEdible(f)).Sum(f => f.kg); if (raft == null || !raft.seaworthyTested || p.age < 18 || p.health < 50 || p.energy < 50 || cargoW < 2 || cargoF < 1 || world.state.windMS > 7 || world.state.rainMmHour > 1 || Vector3.Distance(raft.position, p.position) > 12f) return false; string cargo = "Departed with " + cargoW.ToString("0.0") + " L safe water and " + cargoF.ToString("0.0") + " kg edible food. Offshore position and outcome are unknown."; foreach (var w in world.state.water.Where(w => w.ownerId == p.id && w.structureId == 0)) { world.state.ledger.waterExportedL += w.litres; w.litres = 0; } foreach (var f in world.state.food.Where(f => f.ownerId == p.id && f.structureId == 0)) { world.state.ledger.foodExportedKg += f.kg; f.kg = 0; } world.state.ledger.personalWoodKg -= p.wood + p.torchFuelKg; p.wood = p.torchFuelKg = 0; p.torchLit = false; raft.departed = true; p.offIslandStatus = "At sea — attempted escape; outcome unknown"; p.departureCargo = cargo; p.activeActionKey = ""; p.activeMovement = false; p.route.Clear(); Record(p, "Departure", p.name + " launched an escape attempt. " + cargo); QueueNotable(p, "escape-departure", p.name + " has left on an escape raft. Their fate offshore is unknown.", true); foreach (var inc in state.incidents) { var record = inc.manifest.Find(m => m.survivorId == p.id); if (record != null) record.fate = "At sea — outcome unknown"; } state.people.Remove(p); if (!state.offIslandPeople.Any(q => q.id == p.id)) state.offIslandPeople.Add(p); RefreshCamps(); return true; }
        /// <summary>
        /// Escape is weighted by low faith in rescue and by willingness to leave, and the Security
        /// penalty grows with location uncertainty. That uncertainty is .5 with no analysed theory,
        /// .4 above 100 km and .2 otherwise. For example, rescue belief 20 and willingness 80 give
        /// Independence .8 × .65 × .8 = .416 and Rescue and home .448. Building needs a coastal
        /// cell, 10 kg of wood and 1 kg of litter; without them, gathering is offered if fallen
        /// wood exceeds 1 kg. The trial and departure options also need the raft within 12 m.
        /// </summary>
        private void EscapeChoices(Person p, Action<string, string, string, Action, bool, Dictionary<string, float>, float> add) { if (p.age < 18) return; float faithRescue = Belief(p, "rescue") / 100f; var raft = EscapeCraft(p); float uncertainty = p.locationTheory != null && p.locationTheory.analyzed ? p.locationTheory.uncertaintyKm > 100 ? .4f : .2f : .5f; float leave = p.Trait("Willingness to leave") / 100f; Dictionary<string, float> v = ValueWeights("Independence", (1 - faithRescue) * .65f * leave, "Rescue and home", (1 - faithRescue) * .7f * leave, "Security", -uncertainty); if (Cell(p).coastal) { if (raft == null || raft.materialKg < 120f) { if (p.wood >= 10 && Cell(p).litterKg >= 1) add("build-escape-raft", "Assemble an escape raft", "A possible way to leave requires substantial materials, work and trials, not just optimism.", () => WorkOnEscapeCraft(p), false, v, 18); else if (Cell(p).fallenWoodKg > 1) add("escape-raft-wood", "Gather wood for an escape craft", "I could invest in a way off the island rather than permanent shelter.", () => Gather(p), false, v, 12); } } if (raft == null || Vector3.Distance(raft.position, p.position) > 12f) return; if (raft.materialKg >= 120f && !raft.seaworthyTested && CanRetry(p, "raft-trial")) { add("trial-escape-raft", "Trial the raft close to shore", "Flotation and lashings need checking before a departure can even be considered.", () => TestEscapeCraft(p, raft), false, v, 12); } if (raft.seaworthyTested && p.health >= 50 && p.energy >= 50 && Water(p) >= 2 && Food(p) >= 1 && world.state.windMS <= 7 && world.state.rainMmHour <= 1) add("attempt-departure", "Attempt to leave the island", "My provisions and raft may allow a departure, but I have no verified safe passage or guaranteed destination.", () => AttemptDeparture(p, raft), false, v, 25); }
        /// <summary>
        /// Any failed check stops the whole run with an exception that names the broken
        /// expectation.
        /// </summary>
        private void ExpansionAssert(bool ok, string reason) { if (!ok) throw new Exception("Expansion check: " + reason); }
        /// <summary>
        /// Each section reuses p, q, y, the chosen unknown cell and the structures made earlier, so
        /// reordering sections changes what later assertions test.
        /// </summary>
        public void CheckExpansion()
        {
            // At least three people must exist, or indexing throws before any check runs.
            var p = state.people[0]; var q = state.people[1]; var y = state.people[2];
            // The scenario clock is aligned with the world hour, in seconds; for example, hour 14
            // gives 50400.
            state.simulationSeconds = world.state.hour * 3600d;
            // Everyone becomes a 35-year-old adult with full energy, nutrition and hydration and
            // no active plan, so earlier history cannot sway the choices tested below.
            foreach (var person in state.people) { person.age = 35; person.development.initialized = false; InitializeDevelopment(person); InitializeValues(person); person.activeMovement = false; person.activeActionKey = ""; person.route.Clear(); person.energy = person.nutrition = person.hydration = 100; }
            // The journey estimate is kept so the two recollections below can be set as fractions
            // of it.
            var j = Journey(p);
            // Exactly three wreckage pieces and at least one bag are expected.
            ExpansionAssert(state.structures.Count(s => s.kind == "Aircraft wreckage") == 3 && state.structures.Any(s => s.kind == "Baggage"), "plane crash must create wreckage and bags");
            var bag = state.structures.First(s => s.kind == "Baggage"); p.position = bag.position; p.siteId = bag.cellId;
            // Gear is counted first so the assertion can prove the salvage added items. A second
            // salvage of the emptied bag must return false.
            int before = p.gear.Count(); ExpansionAssert(SalvageCache(p, bag) && p.gear.Count() > before && bag.items.Count == 0, "bag contents must transfer once"); ExpansionAssert(!SalvageCache(p, bag), "depleted baggage must not generate more loot");
            // p remembers 20% of the journey hours and q remembers 80%, which should place their
            // estimated route progress more than .4 apart.
            InitializeLocationKnowledge(p); InitializeLocationKnowledge(q); p.locationTheory.routeKnown = q.locationTheory.routeKnown = true; p.locationTheory.rememberedHours = j.estimatedJourneyHours * .2f; q.locationTheory.rememberedHours = j.estimatedJourneyHours * .8f; AnalyzeLocation(p); AnalyzeLocation(q);
            ExpansionAssert(p.locationTheory.analyzed && q.locationTheory.analyzed && Mathf.Abs(p.locationTheory.routeProgress - q.locationTheory.routeProgress) > .4f, "personal recollections must produce different hypotheses");
            // The analysed theory must keep some uncertainty, stay at or below 75 confidence, and
            // list the nearest coast as evidence.
            ExpansionAssert(p.locationTheory.confidence <= 75 && p.locationTheory.uncertaintyKm > 0 && p.locationTheory.evidence.Contains("nearest coast"), "geographic estimates must retain uncertainty");
            // Social location disagreement and inertia.
            q.position = p.position + Vector3.right * 3; p.BondWith(q).trust = q.BondWith(p).trust = 80; foreach (var n in ValueNames) Person.Set(p.values.weights, n, 0); Person.Set(p.values.weights, "Community welfare", 100); float unchanged = q.locationTheory.routeProgress; ExpansionAssert(DiscussLocation(p, q) && q.locationTheory.reports.Last().response.Contains("somewhere else"), "people must be able to disagree about location"); ExpansionAssert(Mathf.Approximately(unchanged, q.locationTheory.routeProgress), "a report must not overwrite an existing personal theory");
            // Unknown water route and urgent re-evaluation.
            var unknown = world.state.cells.First(c => !Fresh(c) && edges[c.id].Count > 0);
            // p now knows only one cell. That cell must not be Fresh and must have at least one
            // neighbour edge, so there is somewhere to search.
            p.position = At(unknown); p.siteId = unknown.id; p.siteMemories.Clear(); p.knownSites = new List<int> { unknown.id };
            foreach (var w in world.state.water.Where(w => w.ownerId == p.id && w.structureId == 0)) w.litres = 0;
            // Carried water is emptied, caches are forgotten and Self-preservation is the only
            // value, so thirst is the single pressure on the choice.
            p.knownCaches.Clear(); foreach (var n in ValueNames) Person.Set(p.values.weights, n, 0); Person.Set(p.values.weights, "Self-preservation", 100); p.hydration = 0; p.energy = p.nutrition = 100; p.activeActionKey = ""; p.shelter = false;
            ExpansionAssert(EvaluateChoices(p).First().key == "search-water", "a thirsty person without known water needs an unknown-water search option");
            // The search target must be a cell p does not already know.
            int target = WaterSearchFrontier(p); ExpansionAssert(target >= 0 && !p.knownSites.Contains(target), "search target must be unknown, not an omniscient water location");
            // With zero energy, an active exploration route and the last urgent review pushed far
            // back, ReviewActivePlan is expected to drop the plan.
            p.energy = 0; p.nutrition = p.hydration = 100; p.activeActionKey = "explore"; p.activeMovement = true; p.chosenActionKey = "explore"; p.route = new List<Vector3> { At(world.state.cells[target]) }; p.lastUrgentReview = -10000; ReviewActivePlan(p);
            ExpansionAssert(p.activeActionKey == "" && !p.activeMovement, "urgent fatigue must allow plan reconsideration");
            // Forage selectivity and meal consolidation.
            p.energy = 100; p.nutrition = 0; unknown.species = "Banana fruit"; unknown.plantCapacityKg = 30; unknown.ripeKg = .6f; unknown.fallenFruitKg = 0;
            // A plant with .6 kg ripe must not yield a forage option.
            ExpansionAssert(!EvaluateChoices(p).Any(c => c.key == "forage"), "protected produce must not be offered");
            // At .63 kg the option may be absent, in which case -999 stands in for it. At 2 kg its
            // score must beat that value by more than 20.
            unknown.ripeKg = .63f; float thin = EvaluateChoices(p).FirstOrDefault(c => c.key == "forage")?.score ?? -999; unknown.ripeKg = 2; float useful = EvaluateChoices(p).First(c => c.key == "forage").score; ExpansionAssert(useful > thin + 20, "food choices must account for expected yield");
            foreach (var f in world.state.food.Where(f => f.ownerId == p.id && f.structureId == 0)) f.kg = 0;
            // Twenty lots of .002 kg total only .04 kg, after all other carried food has been
            // zeroed.
            for (int i = 0; i < 20; i++) world.state.food.Add(new FoodLot { id = world.state.nextLot++, ownerId = p.id, cellId = p.siteId, species = "Banana fruit", kg = .002f });
            // Eating the last tiny lot must raise nutrition by more than 1, which only happens if
            // the other small lots are eaten together with it.
            float before_meal = p.nutrition; EatChosen(p, world.state.food.Last(), false); ExpansionAssert(p.nutrition > before_meal + 1, "small edible lots should combine into a meal");
            // Truthful responsive follow.
            y.age = 10; y.development.initialized = false; InitializeDevelopment(y); y.position = p.position + Vector3.right * 6; y.siteId = p.siteId; y.activeActionKey = "follow-care-" + p.id; y.route = new List<Vector3> { p.position - Vector3.right * 100 }; y.activeMovement = true;
            // The child is 6 m from the parent but routed toward a point 100 m behind, so reaching
            // the destination must be judged by the parent's current position, not by that route.
            ExpansionAssert(FollowDestinationReached(y), "a child near their parent must stop chasing an old position");
            // Shelter upgrade/capacity/privacy expansion.
            p.shelter = true; p.shelterPosition = p.position; var shelter = EnsureShelter(p); p.wood = 200; unknown.litterKg = 100;
            // With 200 kg of wood and 100 kg of litter available, each of three upgrades must
            // succeed.
            for (int i = 0; i < 3; i++) ExpansionAssert(UpgradeShelter(p, shelter), "shelter upgrade must consume supplied materials");
            // Three upgrades must end at tier 4, capacity 6 and 60 kg of material.
            ExpansionAssert(shelter.tier == 4 && shelter.occupantCapacity == 6 && shelter.materialKg == 60, "shelter tiers must change real size/capacity/material");
            // Low trust, no family tie and a pure Privacy preference must refuse q, despite the
            // spare capacity.
            q.position = p.position + Vector3.right * 2; p.BondWith(q).family = ""; p.BondWith(q).trust = 10; Person.Set(p.values.weights, "Community welfare", 0); Person.Set(p.values.weights, "Privacy", 100); ExpansionAssert(!ShelterAdmission(q, shelter), "larger capacity must not grant automatic sharing");
            // Cave randomness.
            var sizes = new HashSet<int>(); for (int seed = 1; seed <= 30 && sizes.Count < 3; seed++) { state.structures.RemoveAll(s => s.kind == "Cave"); state.cavesGenerated = false; int savedSeed = state.seed; state.seed = seed; GenerateCaves(); state.seed = savedSeed; foreach (var c in state.structures.Where(s => s.kind == "Cave")) sizes.Add(c.occupantCapacity); }
            // Seeds 1 to 30 are tried, stopping at three distinct cave capacities. The real seed
            // is restored after each try. At least two distinct capacities, all within 1–8, must
            // appear.
            ExpansionAssert(sizes.Count >= 2 && sizes.All(size => size >= 1 && size <= 8), "chance-based caves must have varied habitable capacities");
            // People-based camp data.
            RefreshCamps(); var camp = Camps().First(g => g.structures.Contains(shelter.id)); ExpansionAssert(CampResidents(camp).Any(a => a.id == p.id), "camp overview must include actual shelter residents");
            // Social alliance persistence.
            ExpansionAssert(AllianceOf(p.id) == null, "physical grouping must not create an alliance");
            // Torches: craftable carried light and standing light with finite fuel.
            p.position = shelter.position; p.siteId = shelter.cellId; p.wood = 20; unknown.litterKg = 20; world.state.rainMmHour = 0; world.state.windMS = 1;
            // The fire is placed 2 m from p, close enough to light torches.
            var camp_fire = CreateCampfire(p); camp_fire.position = p.position + Vector3.right * 2;
            // A carried torch is crafted and lit; the null target selects p's own torch.
            ExpansionAssert(CraftTorch(p, false) && LightTorch(p, null), "a carried torch must be craftable and lightable from fire");
            // Fuel must drop over a 60-unit advance.
            float carried = p.torchFuelKg; AdvanceTorches(60); ExpansionAssert(p.torchFuelKg < carried, "a carried torch must burn finite fuel");
            ExpansionAssert(CraftTorch(p, true), "standing torch creation");
            var standing = state.structures.Last(s => s.kind == "Standing torch");
            ExpansionAssert(LightTorch(p, standing), "standing torch ignition from a nearby fire");
            float standingFuel = standing.woodKg; AdvanceTorches(60); ExpansionAssert(standing.woodKg < standingFuel, "standing torch finite fuel");
            // 5 mm/h of rain must put out both the carried and the standing torch; rain is reset
            // just after.
            world.state.rainMmHour = 5; AdvanceTorches(1); ExpansionAssert(!p.torchLit && !standing.lit, "rain extinguishes both torch types");
            world.state.rainMmHour = 0;
            // Wooden structure ignition/progress and fire injury.
            unknown.fuelMoisture = .1f;
            // The cell's fuel moisture is dropped to .1 before the fire tries to spread to the
            // shelter.
            ExpansionAssert(IgniteWoodenStructure(camp_fire, shelter), "campfire can ignite a nearby wooden shelter");
            // After 3600 units of burning, the shelter must lose material and integrity.
            float structureBefore = shelter.materialKg; AdvanceStructureFires(3600); ExpansionAssert(shelter.materialKg < structureBefore && shelter.integrity < 1, "structure fires must consume and damage real material");
            float healthBefore = q.health, injuryBefore = q.Condition("Injury");
            // q stands exactly on the fire.
            q.position = camp_fire.position; AdvanceCampfires(5);
            ExpansionAssert(q.health < healthBefore && q.Condition("Injury") > injuryBefore, "direct fire exposure must injure people");
            // At 10 m away, health must stay exactly unchanged.
            q.position = camp_fire.position + Vector3.right * 10; healthBefore = q.health; AdvanceCampfires(1); ExpansionAssert(q.health == healthBefore, "distant people must not receive contact burns");
            // Elevated visibility and smoke signals at a real 50 m fire.
            bool observed = false; var fireOld = camp_fire.position; var personOld = q.position;
            // Only the 30 highest cells are tried as fire sites.
            var highCells = world.state.cells.OrderByDescending(c => c.height).Take(30);
            foreach (var cell in highCells)
            {
                camp_fire.position = At(cell);
                for (int offset = 0; offset < 16 && !observed; offset++)
                {
                    // Sixteen observer points sit 200 m from the fire, spaced π/8 (22.5°) apart.
                    float angle = offset * Mathf.PI / 8; var observerPosition = camp_fire.position + new Vector3(Mathf.Cos(angle) * 200, 0, Mathf.Sin(angle) * 200);
                    // Points over water are skipped. Land points are dropped to terrain height.
                    if (!world.map.Land(observerPosition.x, observerPosition.z)) continue;
                    observerPosition.y = world.map.Height(observerPosition.x, observerPosition.z);
                    q.position = observerPosition;
                    // personOld is overwritten here, so the later restore leaves q at this
                    // observing spot, not at the earlier position.
                    if (CanSeeFire(q, camp_fire)) { personOld = observerPosition; observed = true; }
                }
                if (observed) break;
            }
            ExpansionAssert(observed, "smoke must be detectable from a real land position 200 m away");
            // Seeing the fire must also add it to q's own knownFires list.
            q.knownFires.Clear(); ObserveFireSignals(q); ExpansionAssert(q.knownFires.Contains(camp_fire.id), "distant detection must enter the observer's personal knowledge");
            // From the same spot, 8 mm/h of rain must hide the fire.
            world.state.rainMmHour = 8; ExpansionAssert(!CanSeeFire(q, camp_fire), "heavy rain must reduce signal range"); world.state.rainMmHour = 0;
            // The fire goes back beside the shelter.
            camp_fire.position = fireOld; q.position = personOld;
            // Raft preparation, destination state, and safe departure.
            p.position = At(world.state.cells.First(c => c.coastal)); p.siteId = world.state.cells.First(c => c.coastal).id; p.wood = 200; Cell(p).litterKg = 100;
            // Twelve construction calls must each succeed and together reach exactly 120 kg.
            for (int i = 0; i < 12; i++) ExpansionAssert(WorkOnEscapeCraft(p), "escape craft needs actual repeated construction");
            var raft = EscapeCraft(p); ExpansionAssert(raft.materialKg == 120, "escape craft material budget");
            // TestEscapeCraft does not check the trial cooldown, so up to 40 rolls can run back to
            // back until one passes.
            for (int i = 0; i < 40 && !raft.seaworthyTested; i++) TestEscapeCraft(p, raft); ExpansionAssert(raft.seaworthyTested, "a completed craft can pass a near-shore trial");
            p.energy = p.health = 100; p.position = raft.position;
            // 2 kg of cooked grain clears the 1 kg food gate.
            world.state.food.Add(new FoodLot { id = world.state.nextLot++, ownerId = p.id, cellId = p.siteId, species = "Hardy grain", preparation = "Cooked", kg = 2 });
            // 3 L of sealed water clears the 2 L water gate.
            world.state.water.Add(new WaterLot { id = world.state.nextLot++, ownerId = p.id, cellId = p.siteId, source = "Test voyage supplies", process = "Sealed drinking water", litres = 3 });
            // The supplies are recorded as ledger arrivals, matching the exports that departure
            // adds. A wind of 20 m/s exceeds the 7 m/s limit, so this departure must fail.
            world.state.ledger.arrivalWaterL += 3; world.state.ledger.arrivalFoodKg += 2; world.state.windMS = 20; ExpansionAssert(!AttemptDeparture(p, raft), "dangerous weather must block departure readiness");
            // With calm wind, the same person and raft must leave: removed from people, present
            // off-island, and the raft marked departed.
            world.state.windMS = 1; ExpansionAssert(AttemptDeparture(p, raft) && !state.people.Contains(p) && state.offIslandPeople.Contains(p) && raft.departed, "a prepared person can attempt escape without a guaranteed success outcome");
            // The fate text must read "At sea", which is distinct from rescue or death.
            ExpansionAssert(Fate(p.id).Contains("At sea"), "departure must remain distinguishable from rescue or death");
            // Serialization includes new state.
            var copy = JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(state)); ExpansionAssert(copy.people.Any(a => a.locationTheory.analyzed) && copy.structures.Any(s => s.kind == "Standing torch") && copy.offIslandPeople.Any(a => a.id == p.id), "new state must serialize");
            // This log marker is reached only after every assertion has passed.
            Debug.Log("EXPANSION_SYSTEMS_TEST_OK");
        }
    }
}
