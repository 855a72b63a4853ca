using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TelneMex
{
    /// <summary>
    /// Deterministic qualification checks for development childhood and expert specialization.
    /// </summary>
    public static class DevelopmentChecks
    {
        /// <summary>
        /// Throws on the first false condition, so Run stops at the earliest failed expectation and
        /// the message carries the "Development check: " prefix.
        /// </summary>
        static void Check(bool ok, string text)
        {
            if (!ok) throw new Exception("Development check: " + text);
        }

        /// <summary>
        /// Runs all checks in sequence on one seeded world: it finds a separated child, isolates
        /// that child with one adult, then tests age and cognitive rules and occupational repair
        /// gates; the success marker is logged only if no Check threw.
        /// </summary>
        public static void Run()
        {
            // Must run before the plan is built, because origin and destination read the first two
            // entries of RoutePopulation.locations.
            RoutePopulation.Load();
            var clock = new LivingWorld(new WorldGenerator(new WorldSettings { seed = "Child-care-check", mode = "Tropical" }));
            var engine = new SurvivorEngine(clock);
            // min and max are both 20 and aboard is 40; the manifest check further down expects
            // exactly 40 entries.
            var plan = new StrandingPlan
            {
                scenario = 0,
                min = 20,
                max = 20,
                capacity = 50,
                aboard = 40,
                crew = 0,
                deaths = 0,
                origin = RoutePopulation.locations[0],
                destination = RoutePopulation.locations[1]
            };
            // Both stay null until a generated group contains a qualifying child; selected is
            // always the group that child came from.
            GeneratedGroup selected = null;
            Person child = null;
            // Retain focused test diversity by bounded local evaluation of the existing fixture.
            for (int attempt = 0; attempt < 80 && child == null; attempt++)
            {
                // Each attempt changes the engine seed, so up to 80 different groups are generated
                // and the loop exits at the first match.
                engine.state.seed = attempt;
                var group = SurvivorGroups.Generate(plan, engine.state, clock.state.hour);
                // A match is under 15, has a Parent relationship to someone in offIslandPeople,
                // and has a Parent relationship to someone whose manifest fate starts with
                // "Missing".
                child = group.people.FirstOrDefault(p => p.age < 15
                    && p.relationships.Any(b => b.family == "Parent" && group.offIslandPeople.Any(h => h.id == b.other))
                    && p.relationships.Any(b => b.family == "Parent"
                        && group.incident.manifest.Any(m => m.survivorId == b.other && m.fate.StartsWith("Missing"))));
                if (child != null) selected = group;
            }
            // Fails the run when none of the 80 seeds yields such a child.
            Check(child != null, "fixture with one missing parent and one parent at home");
            engine.Add(selected);
            // Passes only when the manifest has 40 entries and no off-island person's id appears
            // in it.
            Check(selected.incident.manifest.Count == 40 && selected.offIslandPeople.All(p => selected.incident.manifest.All(m => m.survivorId != p.id)),
                "home relatives must not occupy transport seats");
            // Resolves each parent id through engine.Find and keeps the first with a non-null
            // offIslandStatus; First throws if there is none.
            var homeParent = child.relationships.Where(b => b.family == "Parent").Select(b => engine.Find(b.other)).First(p => p.offIslandStatus != null);
            Check(engine.Fate(homeParent.id).Contains("at home"), "home parent fate remains distinct from missing");

            // The first person aged 26 or over becomes the caregiver candidate; First throws if
            // nobody qualifies.
            var adult = engine.state.people.First(p => p.age >= 26);
            // Marks everyone else dead, so this adult is the only living person who could give
            // care.
            foreach (var p in engine.state.people) p.dead = p != child && p != adult;
            child.age = 10;
            child.education = "Primary";
            child.cognitiveHealth = new CognitiveHealth();
            // The initialized flags are cleared before InitializeMind is called with the new age,
            // education and cognitive health.
            child.development.initialized = false; child.values.initialized = false; engine.InitializeMind(child);
            // The child shares the adult's position and site and has no pending route.
            child.position = adult.position; child.siteId = adult.siteId; child.route.Clear();
            child.energy = child.nutrition = child.hydration = 90f;
            // Zeroes every value weight first, so only Security and Family duty drive the child's
            // choices.
            foreach (var v in SurvivorEngine.ValueNames) Person.Set(child.values.weights, v, 0f);
            Person.Set(child.values.weights, "Security", 100f); Person.Set(child.values.weights, "Family duty", 80f);
            // Gives the adult only Community welfare, full Empathy, no Aggression and no Stress.
            foreach (var v in SurvivorEngine.ValueNames) Person.Set(adult.values.weights, v, 0f);
            Person.Set(adult.values.weights, "Community welfare", 100f); Person.Set(adult.traits, "Empathy", 100f);
            Person.Set(adult.traits, "Aggression", 0f); Person.Set(adult.conditions, "Stress", 0f);
            adult.energy = adult.nutrition = adult.hydration = 90f;
            // Recorded before the tick, so the later check can show that care added no Parent
            // relationship.
            int parentCount = child.relationships.Count(b => b.family == "Parent");
            // The world clock advances before the engine tick.
            clock.Tick(); engine.Tick();
            Check(child.development.temporaryCaregiver == adult.id, "separated ten-year-old can request and obtain temporary adult care");
            Check(child.relationships.Count(b => b.family == "Parent") == parentCount, "temporary care must not invent a parent");
            Check(child.development.planningHours < adult.development.planningHours, "child planning differs from adult planning");
            // Compares the 80 and 35 age bands directly, with no person involved.
            Check(AgeRules.MobilityBase(80) < AgeRules.MobilityBase(35) && AgeRules.InjuryFactor(80) > AgeRules.InjuryFactor(35), "age mobility and injury bands");
            // Captured before the adult is aged to 80 and given a cognitive condition, so the
            // later check can require Intelligence unchanged while adultDependence reaches at
            // least 70.
            float intelligence = adult.Trait("Intelligence");
            adult.age = 80;
            adult.cognitiveHealth = new CognitiveHealth { condition = "Dementia, unspecified type (simulation)", stage = "Moderate", recall = 40f, orientation = 60f, executiveFunction = 50f, supportNeed = 70f };
            adult.development.initialized = false; engine.InitializeMind(adult);
            Check(adult.Trait("Intelligence") == intelligence && adult.development.adultDependence >= 70f,
                "cognitive condition changes functional support needs rather than replacing intelligence");

            Person electrical = null;
            // Tries up to 100 profile seeds. Each profile gets the same age, career, education and
            // experience, and its specialty is drawn with System.Random(i), written out in full
            // because Random here is the UnityEngine alias.
            for (int i = 0; i < 100 && electrical == null; i++)
            {
                var p = ProfileCatalog.Generate(900, 0, i, false); p.age = 45; p.career = "Engineer";
                p.education = "Bachelor's"; p.experienceYears = 20; OccupationalSpecialties.Generate(p, new System.Random(i));
                if (p.careerSpecialty == "Electrical") electrical = p;
            }
            // The null test comes first, so Skill is never called on a missing profile.
            Check(electrical != null && electrical.Skill("Construction") < 50f, "electrical specialization must not grant construction competence");
            // The three repair checks cover a matching task with matching tools (allowed), an
            // unrelated task (refused), and a matching task with an empty tool list (refused).
            Check(OccupationalSpecialties.CanAttemptRepair(electrical, "Inspect electronics", new[] { "Electrical test kit" }, out _),
                "relevant specialist plus relevant tools passes preliminary gate");
            Check(!OccupationalSpecialties.CanAttemptRepair(electrical, "Repair aircraft engine", new[] { "Mechanical tool kit" }, out _),
                "electrical engineer does not qualify for aircraft engine repair");
            Check(!OccupationalSpecialties.CanAttemptRepair(electrical, "Inspect electronics", new string[0], out _), "skills do not conjure tools");
            // Any skill name the profile never recorded must read as 0.
            Check(electrical.Skill("Unrecorded skill") == 0f, "unrecorded skill defaults to zero");
            Debug.Log("SURVIVOR_DEVELOPMENT_SPECIALTIES_TEST_OK");
        }
    }

    /// <summary>
    /// Filled by EcologyAudit. Plain totals accumulate over every tested day, while the lastYear
    /// fields and finalYear values cover only the final 365 days.
    /// </summary>
    [Serializable]
    public class EcologyAuditResult
    {
        public string seed, climate, strategy, warning;
        public int years, people, testedDays, energyShortDays, nutritionShortDays, lastYearEnergyShortDays, lastYearNutritionShortDays;
        public double producedKcal, consumedKcal, proteinKg, fatKg, workHours;
        public double initialFoodKg, finalFoodKg, waterResidualL;
        public float finalYearSupportedPeople, renewalRatio, meanTravelHours, workHoursPerPerson, finalYearStockRatio;
    }

    /// <summary>Multi-year calibration harness for realised local ecology.</summary>
    public class EcologyAudit
    {
        /// <summary>
        /// Built from a JSON round-trip of the map settings, so ticking this model works on its own
        /// LivingWorld instance.
        /// </summary>
        public LivingWorld model;
        public EcologyAuditResult result;
        readonly int people, years;
        readonly bool clustered, overharvest;
        /// <summary>
        /// dayTravelHours resets at the start of each Day. workRemaining hands the labour pool to
        /// EnsureFuel and takes it back.
        /// </summary>
        float dayTravelHours, workRemaining;
        /// <summary>
        /// Baseline for finalYearStockRatio; it is replaced by a snapshot taken when the last year
        /// begins.
        /// </summary>
        double startLastYearStock;
        readonly float workAllowance;
        /// <summary>
        /// Daily harvest kcal, recorded only in the final year, for finalYearSupportedPeople.
        /// </summary>
        readonly List<float> lastYearKcal = new List<float>();

        public EcologyAudit(WorldGenerator map, int people = 50, int years = 3, bool clustered = false, bool overharvest = false, float workHoursPerPerson = 6f)
        {
            workAllowance = workHoursPerPerson;
            this.people = people; this.years = years; this.clustered = clustered; this.overharvest = overharvest;
            // Audit managed food budgets, not autonomous memory-bound parties or their
            // automatic local emergency destinations.
            var clonedSettings = JsonUtility.FromJson<WorldSettings>(JsonUtility.ToJson(map.settings));
            // Clears ecology only on the clone; map.settings keeps its own value.
            clonedSettings.ecology = null;
            model = new LivingWorld(new WorldGenerator(clonedSettings));
            // Every cell with any arable land is set to fully cultivated before the audit starts.
            foreach (var c in model.state.cells) if (c.arableHa > 0f) c.cultivatedFraction = 1f;
            // clustered takes precedence over overharvest when choosing the strategy label.
            result = new EcologyAuditResult
            {
                seed = clonedSettings.seed, climate = clonedSettings.resolved, years = years, people = people,
                // Energy, not mass alone, can be equalised across regions; route hours
                // bound the daily assumption explicitly.
                strategy = clustered ? "One local harvesting area" : overharvest ? "Strip harvesting" : "Distributed managed budget (not survivor AI)",
                workHoursPerPerson = workAllowance,
                warning = "Scenario calibration, not an empirical carrying-capacity claim. Generic processing and diet abstractions; no autonomous people."
            };
            // Both the initial stock and the last-year baseline start from the same standing-stock
            // sum.
            startLastYearStock = result.initialFoodKg = FoodStock();
        }

        double FoodStock()
        {
            // Sums in double across all cells. It counts standing plants, fallen fruit and fish
            // only; stored food lots and wood are excluded.
            return model.state.cells.Sum(c => (double)c.plantKg + c.fallenFruitKg + c.fishKg);
        }

        /// <summary>
        /// With three years the audit finishes after 1095 tested days.
        /// </summary>
        public bool Done { get { return result.testedDays >= years * 365; } }

        /// <summary>One daily harvesting, processing, storage and consumption pass.</summary>
        public void Day()
        {
            // Calls after completion return at once, so the finished result stays fixed.
            if (Done) return;
            // Run the real resource loop daily; hourly passes were only needed by tasks.
            for (int h = 0; h < 24; h++) model.Tick();
            // The daily labour pool is people times the hourly allowance, 50 × 6 = 300 hours by
            // default.
            float remaining = people * workAllowance, harvestKcal = 0f;
            // A fixed 0.25 h per arable hectare is deducted up front; 40 ha takes 10 of the
            // default 300 hours.
            remaining -= model.state.cells.Sum(c => c.arableHa) * 0.25f;
            dayTravelHours = 0f;
            // Drop points are the map centre plus eight points at 45° steps, each at 0.65 of the
            // boundary distance; every cell uses its nearest one.
            var drops = new List<Vector2> { Vector2.zero };
            for (int i = 0; i < 8; i++) drops.Add(model.map.Boundary(i * Mathf.PI / 4f) * 0.65f);
            // Arable cells are visited first, then coastal cells, then the rest; OrderBy is
            // stable, so each group keeps cell order.
            var order = model.state.cells.OrderBy(c => c.arableHa > 0f ? 0 : (c.coastal ? 1 : 2)).ToArray();
            for (int oi = 0; oi < order.Length; oi++)
            {
                var c = order[oi];
                Vector2 cp = new Vector2(c.x, c.z);
                // In clustered mode every cell uses one fixed point, and cells more than 650 units
                // from it are skipped.
                Vector2 drop = clustered ? new Vector2(1100, -800) : drops.OrderBy(p => (p - cp).sqrMagnitude).First();
                float distance = Vector2.Distance(drop, cp);
                if (clustered && distance > 650f) continue;
                // workRemaining carries the pool into EnsureFuel, and the next line takes back
                // whatever fuel hauling left.
                workRemaining = remaining;
                // Cells that may yield food for cooking are topped up toward 25 kg of fallen wood
                // first.
                if (c.arableHa > 0f || c.ripeKg > 3f || c.coastal) EnsureFuel(c, 25f);
                remaining = workRemaining;
                // Toxic berry cells skip plant harvesting but can still be fished below.
                if (c.species != "Unknown toxic berries")
                {
                    // Only ordinary wild abundance (below the enhancement line) is taken.
                    float reserve = overharvest ? 0f : c.plantCapacityKg * 0.48f;
                    // Ripe mass is capped by the plant mass above the reserve, and fallen fruit is
                    // added. With ripe 30, plant 100, capacity 150 (reserve 72) and fallen 5:
                    // min(30, 28) + 5 = 33 kg.
                    float available = Mathf.Min(c.ripeKg, Mathf.Max(0, c.plantKg - reserve)) + c.fallenFruitKg;
                    if (available > (c.arableHa > 0f ? 2f : 0.75f))
                    {
                        // Harvest rate in kg per hour: 12 on arable cells, 7 in biome 4, otherwise
                        // 5.
                        float rate = c.arableHa > 0f ? 12f : c.biome == 4 ? 7f : 5f;
                        float route = model.RouteHours(drop, c, 20f) * 2f;
                        // Labour left after the round trip is divided by hours per kilogram. At
                        // rate 12 that is 0.083 + 0.06 = 0.143 h; with 10 h left and a 2 h route,
                        // 8 / 0.143 ≈ 56 kg, which is then capped at 40.
                        float amount = Mathf.Min(available, Mathf.Max(0, remaining - route) / (1f / rate + 0.06f));
                        amount = Mathf.Min(amount, overharvest ? 200f : 40f);
                        // A load over 20 kg counts a second round trip. If the total then exceeds
                        // the remaining labour, the load drops to 20 kg on a single trip.
                        if (amount > 20f)
                        {
                            route *= 2f;
                            if (route + amount / rate + amount * 0.06f > remaining) { amount = 20f; route /= 2f; }
                        }
                        // Loads below 1.5 kg on arable cells, or 0.5 kg elsewhere, are not worth
                        // taking.
                        if (amount >= (c.arableHa > 0f ? 1.5f : 0.5f))
                        {
                            var lot = model.Harvest(c.id, amount);
                            // Labour and travel are charged only when Harvest returns a lot.
                            if (lot != null)
                            {
                                remaining -= route + amount / rate + amount * 0.06f;
                                result.workHours += route + amount / rate + amount * 0.06f;
                                dayTravelHours += route;
                                Prepare(lot);
                                harvestKcal += Energy(lot);
                            }
                        }
                    }
                }
                // Fishing needs at least one hour of labour left in the pool.
                if (c.coastal && remaining > 1f)
                {
                    // Fish and coastal nuts have separate exploitation caps, so uncapped
                    // shellfish cannot disguise an over-harvested fish bed. Rate can
                    // differ, but the shared residual labour allowance cannot.
                    float fishReserve = overharvest ? 0f : c.fishCapacityKg * 0.48f;
                    // Only fish above the 48% capacity reserve can be taken.
                    float bed = Mathf.Max(0f, c.fishKg - fishReserve);
                    float route = model.RouteHours(drop, c, 20f) * 2f;
                    // The divisor equals the per-kilogram charge applied below: 1/3 h catching
                    // plus 0.12 h processing.
                    float amount = Mathf.Min(bed, Mathf.Max(0, remaining - route) / 0.45333335f);
                    // Fish loads are capped at 20 kg, or 80 kg when overharvesting.
                    amount = Mathf.Min(amount, overharvest ? 80f : 20f);
                    if (amount >= 1f)
                    {
                        var lot = model.Harvest(c.id, amount, true, true);
                        if (lot != null)
                        {
                            remaining -= route + amount / 3f + amount * 0.12f;
                            result.workHours += route + amount / 3f + amount * 0.12f;
                            dayTravelHours += route;
                            Prepare(lot);
                            harvestKcal += Energy(lot);
                        }
                    }
                }
                // Cell scanning stops once the daily labour pool is spent.
                if (remaining <= 0) break;
            }
            result.producedKcal += harvestKcal;
            // request is the group's kcal need for the day; every consume call lowers it.
            float request = people * LivingWorld.KcalPerPersonDay, protein = 0f, fat = 0f, consumed = 0f;
            // Preserved staples and edible processed food are consumable; raw plants, fibre,
            // poisons and wraps are neither nourishment nor draught fuel.
            var diet = model.state.food.Where(f => LivingWorld.IsEdible(f) || (f.species == "Hardy grain" && f.storage == "Sealed dry" && !f.spoiled)).ToArray();
            // The kilograms eaten are limited by the lot size, the requested amount and the kcal
            // still needed. Raw hardy grain also burns 0.15 kg of wood per kg × (1 + moisture)
            // from its source cell, so 10 kg at moisture 0.4 needs 2.1 kg; if the cell lacks that
            // much wood, the lot is skipped.
            Action<FoodLot, float> consume = (lot, requested) =>
            {
                var p = LivingWorld.Species[lot.species];
                float kg = Mathf.Min(lot.kg, Mathf.Min(requested, Mathf.Max(0, request) / (p.kcal * lot.nutritionScale)));
                // Draught fuel uses provenance as well as speed: covered, low-moisture
                // material is measured far more favourably than uncovered wet material.
                if (lot.species == "Hardy grain" && lot.preparation == "Raw")
                {
                    var source = model.state.cells.Find(c => c.id == lot.cellId);
                    float fuel = kg * 0.15f * (1f + source.fuelMoisture);
                    if (source.fallenWoodKg < fuel) return;
                    source.fallenWoodKg -= fuel;
                    model.state.ledger.burnedKg += fuel;
                }
                lot.kg -= kg; float calories = kg * p.kcal * lot.nutritionScale; request -= calories; consumed += calories;
                protein += kg * p.protein * lot.nutritionScale; fat += kg * p.fat * lot.nutritionScale;
                // Eaten food is booked as mass exported from the ledger.
                model.state.ledger.foodExportedKg += kg;
            };
            // Fat is met first, from the foods with the most fat per kcal. Consume stops once the
            // kcal request is filled, so this pass can use up energy that later passes would
            // otherwise claim.
            foreach (var lot in diet.OrderByDescending(f => LivingWorld.Species[f.species].fat / LivingWorld.Species[f.species].kcal))
            {
                float need = people * LivingWorld.FatPerPersonDay - fat;
                float fatScale = LivingWorld.Species[lot.species].fat * lot.nutritionScale;
                // Asks for the fat shortfall converted to kilograms of this lot.
                if (need > 0 && fatScale > 0) consume(lot, need / fatScale);
            }
            foreach (var lot in diet.OrderByDescending(f => LivingWorld.Species[f.species].protein / LivingWorld.Species[f.species].kcal))
            {
                float need = people * LivingWorld.ProteinPerPersonDay - protein;
                float proteinScale = LivingWorld.Species[lot.species].protein * lot.nutritionScale;
                if (need > 0 && proteinScale > 0) consume(lot, need / proteinScale);
            }
            // The energy pass eats the lots with the least remaining shelf time first.
            foreach (var lot in diet.OrderBy(f => LivingWorld.RemainingFoodHours(f, model.state.temperatureC)))
                if (request > 0) consume(lot, lot.kg);
            // A shortfall above 1 kcal counts as an energy-short day.
            if (request > 1) result.energyShortDays++;
            if (protein < people * LivingWorld.ProteinPerPersonDay || fat < people * LivingWorld.FatPerPersonDay) result.nutritionShortDays++;
            result.consumedKcal += consumed;
            result.proteinKg += protein; result.fatKg += fat; result.testedDays++;
            // Stock is snapshotted on the day that completes year years − 1, as the baseline for
            // the final-year stock ratio; a one-year audit keeps the starting stock.
            if (result.testedDays == (years - 1) * 365) startLastYearStock = FoodStock();
            // The final year covers days beyond (years − 1) × 365; with three years that is days
            // 731 to 1095.
            if (result.testedDays > (years-1) * 365)
            {
                if (request > 1) result.lastYearEnergyShortDays++;
                if (protein < people * LivingWorld.ProteinPerPersonDay || fat < people * LivingWorld.FatPerPersonDay) result.lastYearNutritionShortDays++;
            }
            if (result.testedDays > (years-1) * 365) lastYearKcal.Add(harvestKcal);
            // Incremental running mean of daily travel hours, so no per-day history is stored.
            result.meanTravelHours += (dayTravelHours - result.meanTravelHours) / result.testedDays;
            if (Done)
            {
                result.finalFoodKg = FoodStock();
                // Math.Max(1, …) keeps the ratios finite when the baseline stock is zero.
                result.finalYearStockRatio = (float)(result.finalFoodKg / Math.Max(1, startLastYearStock));
                result.renewalRatio = (float)(result.finalFoodKg / Math.Max(1, result.initialFoodKg));
                // Mean final-year harvest kcal per day, divided by one person's daily need.
                result.finalYearSupportedPeople = lastYearKcal.Sum() / 365f / LivingWorld.KcalPerPersonDay;
                result.waterResidualL = model.WaterBalanceError();
            }
        }

        /// <summary>Move protected fuel to a cooking site only when labour allows it.</summary>
        void EnsureFuel(EcologyCell target, float buffer)
        {
            // Does nothing when the target already holds the buffer or under one hour of labour
            // remains.
            if (target.fallenWoodKg >= buffer || workRemaining < 1f) return;
            // Picks the nearest other cell holding more than 25 kg of fallen wood.
            var source = model.state.cells.Where(c => c.id != target.id && c.fallenWoodKg > 25f).OrderBy(c => (new Vector2(c.x, c.z) - new Vector2(target.x, target.z)).sqrMagnitude).FirstOrDefault();
            if (source == null) return;
            // Moves enough to reach the buffer plus 5 kg, up to 20 kg; a target holding 12 kg
            // toward a 25 kg buffer gets 18 kg.
            float movedKg = Mathf.Min(20f, buffer - target.fallenWoodKg + 5f);
            // The cost is a loaded round trip plus one hour of handling per 15 kg; if that exceeds
            // the remaining labour, nothing moves.
            float route = model.RouteHours(new Vector2(target.x, target.z), source, movedKg) * 2f + movedKg / 15f;
            if (route > workRemaining) return;
            source.fallenWoodKg -= movedKg;
            // Moisture becomes a mass-weighted mean taken before the wood is added: 10 kg at 0.2
            // plus 10 kg at 0.6 gives 0.4.
            target.fuelMoisture = (target.fallenWoodKg * target.fuelMoisture + movedKg * source.fuelMoisture) / (target.fallenWoodKg + movedKg);
            target.fallenWoodKg += movedKg; workRemaining -= route;
            // Include this separately from harvest hours in returned labour.
            result.workHours += route;
        }

        /// <summary>
        /// Picks processing steps from the species' preparation rule and the lot's remaining toxin.
        /// </summary>
        void Prepare(FoodLot lot)
        {
            var p = LivingWorld.Species[lot.species];
            // Hardy grain is drying-compatible raw material, not directly consumable.
            // Its stored grain or flour is cooked; remaining flour is preserved.
            if (lot.species == "Hardy grain")
            {
                // Hardy grain always goes straight to dry storage, whatever its toxin level.
                model.Prepare(lot, "Dry storage"); return;
            }
            if (p.preparation == "Not food") return;
            // Species that need preparation are detoxified or cooked before preservation is
            // considered.
            if (p.preparation != "None")
                model.Prepare(lot, p.preparation == "Verified detoxification" ? "Verified detoxification" : "Cook");
            // Only lots at or below 0.01 toxin are preserved further.
            if (lot.toxin <= 0.01f)
            {
                // Nuts and hardy grain can be shelf-preserved by dry sealed storage. Fruit
                // and greens are meaningfully preserved only by drying, not by bag-sealing
                // alone (they remain shorter-shelf-life food and contribute less energy).
                if (lot.species == "Hardy grain" || lot.species == "Hazel-type nuts" || lot.species == "Coastal nuts")
                {
                    model.Prepare(lot, "Dry storage"); return;
                }
                // Food eaten without preparation is air dried; prepared food is dried.
                if (p.preparation == "None") model.Prepare(lot, "Air dry"); else model.Prepare(lot, "Dried");
            }
        }

        static float Energy(FoodLot lot)
        {
            // Spoiled or toxic lots contribute no energy to the day's harvest total.
            return lot.spoiled || lot.toxin > 0.01f ? 0f : lot.kg * LivingWorld.Species[lot.species].kcal * lot.nutritionScale;
        }
    }
    /// <summary>A named, testable plan with utility and conservation-of-mass gates.</summary>
    [Serializable]
    public class ExperimentIdea
    {
        public string id;
        public string problem, hypothesis, method;
        public bool supported;
        public double proposed, tested, nextAttempt; public int attempts;
        /// <summary>
        /// Defaults keep a new idea's status at "Proposed" and its text fields non-null.
        /// </summary>
        public string status = "Proposed", result = "", limitation = "";
    }

    /// <summary>Conserved warm headcount in a named pact; no generated strength values.</summary>
    [Serializable]
    public class AllianceRecord
    {
        public int founder;
        public double createdSeconds;
        public int id; public string name;
        public string hierarchy = "";
        /// <summary>
        /// Lists start empty rather than null, so members can be added at once.
        /// </summary>
        public List<PactRole> roles = new List<PactRole>();
        public List<int> formerMembers = new List<int>();
        public List<int> members = new List<int>();
    }

    /// <summary>Mutable vision group. Occupants remain persons and surfaces remain assets.</summary>
    public class RosterGroup
    {
        public string key, name;
        /// <summary>
        /// Starts as an empty list, so people can be added without a null check.
        /// </summary>
        public List<Person> people = new List<Person>();
    }
}
