/*
 * Runs the remains, incident and storage logic of the survivor engine, plus two self-checks that
 * throw or assert when that logic misbehaves. A death or a confirmed incident fatality becomes one
 * "Human remains" structure through CreateBody. That structure absorbs the person's carried lots,
 * wood and gear. AdvanceRemains then decays it, ObserveBodies records who has found it, and
 * RemainsChoices offers salvage, burial or desperate food recovery, which BuryBody and
 * RecoverRemainsFood carry out. The storage helpers at the end decide when retrieving from, or
 * depositing into, a store or cover structure is worth doing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public partial class SurvivorEngine
    {
        /// <summary>
        /// Self-check that throws on the first failed expectation. It works on the live engine
        /// state: it needs at least two people, clears every structure and overwrites shelter,
        /// weather, wood and positions.
        /// </summary>
        public void CheckFirePitReuse()
        {
            Person a = state.people[0], b = state.people[1];
            state.structures.Clear();
            a.shelter = b.shelter = false; a.shelterStructureId = b.shelterStructureId = 0;
            // Dry weather and light wind. a carries wood to build the pit while b carries none, so
            // any relight by b can only draw on wood already in the pit.
            world.state.rainMmHour = 0; world.state.windMS = 1; a.wood = 20; b.wood = 0;
            Cell(a).burningKg = 0;
            var first = CreateCampfire(a); if (first == null) throw new Exception("Initial test fire site unavailable");
            // The id and owner are kept so the later checks can prove the relit pit is the same
            // record.
            int id = first.id, owner = first.owner; first.woodKg = 10;
            ExtinguishCampfire(first, "test extinguished site");
            // b stands 2 m from the pit with its height snapped to terrain, so Observe should add
            // the unlit pit to knownFires.
            b.position = first.position + Vector3.right * 2; b.position.y = world.map.Height(b.position.x, b.position.z);
            b.siteId = first.cellId; b.knownFires.Clear(); Observe(b);
            if (!b.knownFires.Contains(id)) throw new Exception("Unlit pit is not observed");
            b.nutrition = 15; world.state.food.Add(new FoodLot { id = world.state.nextLot++, ownerId = b.id, cellId = b.siteId, species = "Hardy grain", kg = .5f });
            if (!EvaluateChoices(b).Any(x => x.key == "relight-pit-" + id)) throw new Exception("Relighting old pit is not considered");
            float beforeFuel = FireFuel(first);
            // LightCampfire returns whether it succeeded, so it is retried up to 30 times and the
            // loop stops at the first success.
            bool relit = false; for (int i = 0; i < 30 && !relit; i++) relit = LightCampfire(b);
            // The pit must be lit, still the only campfire, keep its id and owner, leave b's wood
            // at zero, and have less fuel than before lighting.
            if (!relit || !first.lit || state.structures.Count(s => s.kind == "Campfire") != 1 || first.id != id || first.owner != owner ||
                b.wood != 0 || FireFuel(first) >= beforeFuel) throw new Exception("Relighting did not reuse the original pit and actual remaining fuel");
            // a stands 4 m from the extinguished pit, and CreateCampfire must reuse it rather than
            // add a second campfire.
            ExtinguishCampfire(first, "test moved actor"); a.position = first.position + Vector3.back * 4; a.position.y = world.map.Height(a.position.x, a.position.z);
            CreateCampfire(a);
            if (state.structures.Count(s => s.kind == "Campfire") != 1) throw new Exception("Small position changes create duplicate pits");
            // At 25 m the pit is out of local reach, so only b's memory of it can produce the
            // "seek-pit-" return choice.
            ExtinguishCampfire(first, "test remembered return"); b.position = first.position + Vector3.right * 25; b.position.y = world.map.Height(b.position.x, b.position.z);
            if (!EvaluateChoices(b).Any(x => x.key == "seek-pit-" + id)) throw new Exception("Remembered pit is not considered for a return trip");
            // A shelter placed on the pit's own position must make LocalReusablePit refuse the
            // pit.
            var shelter = new StructureRecord { id = state.nextStructure++, kind = "Shelter", position = first.position, cellId = first.cellId, materialKg = 5 }; state.structures.Add(shelter);
            b.position = first.position + Vector3.right * 2; b.position.y = world.map.Height(b.position.x, b.position.z);
            if (LocalReusablePit(b) != null) throw new Exception("Unsafe pit next to a shelter was reused");
            state.structures.Remove(shelter);
            // A JSON round trip of the whole state must keep the pit's id and owner and b's
            // knowledge of it.
            var restored = JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(state));
            if (!restored.structures.Any(s => s.id == id && s.owner == owner) || !restored.people.First(x => x.id == b.id).knownFires.Contains(id))
                throw new Exception("Pit identity or knowledge lost in save");
        }

        #region Human remains as finite personal-history consequences
        /// <summary>
        /// Safe to call repeatedly, for example after loading, because CreateBody returns the
        /// existing remains for a person instead of adding another.
        /// </summary>
        void NormalizeBodies()
        {
            // Death creates one physical object at death. Reloading preserves identity and decay.
            foreach (Person p in state.people.Where(p => p.dead)) CreateBody(p, p.position);
        }

        /// <summary>
        /// Returns the existing remains for this person if there are any; otherwise it builds one
        /// and moves the person's carried possessions into it.
        /// </summary>
        public StructureRecord CreateBody(Person deceased, Vector3 point)
        {
            var existing = state.structures.Find(s => s.kind == "Human remains" && s.remainsPerson == deceased.id);
            if (existing != null) return existing;
            // Mass is height squared × 24 × width, clamped to 10–130 kg. For height 1.75 and width
            // 1.0 that gives 3.0625 × 24 = 73.5 kg, so bone is 8.82 kg and edible mass 22.05 kg.
            float mass = Mathf.Clamp(deceased.bodyHeight * deceased.bodyHeight * 24 * deceased.bodyWidth, 10, 130);
            // Picks the cell nearest to the point by squared distance over every cell; First
            // throws if the world has no cells.
            var cell = world.state.cells.OrderBy(c => (At(c) - point).sqrMagnitude).First();
            var body = new StructureRecord {
                id = state.nextStructure++, owner = deceased.id, remainsPerson = deceased.id, kind = "Human remains",
                name = deceased.name + "'s remains", position = point, cellId = cell.id,
                bodyMassKg = mass, initialBoneMass = mass * .12f, edibleRemainsKg = mass * .30f, remainsQuality = 1, capacityKg = 0
            };
            state.structures.Add(body);
            // Food and water the person carried (structureId 0) now belong to the body, so they
            // show up as salvageable belongings.
            foreach (FoodLot f in world.state.food.Where(f => f.ownerId == deceased.id && f.structureId == 0)) f.structureId = body.id;
            foreach (WaterLot w in world.state.water.Where(w => w.ownerId == deceased.id && w.structureId == 0)) w.structureId = body.id;
            // Carried wood and torch fuel are pooled into the body's woodKg and the torch is put
            // out.
            body.woodKg = deceased.wood + deceased.torchFuelKg; deceased.wood = deceased.torchFuelKg = 0; deceased.torchLit = false;
            // Each gear item is copied through a JSON round trip before the person's gear list is
            // cleared.
            foreach (SupplyItem s in deceased.gear) body.items.Add(JsonUtility.FromJson<SupplyItem>(JsonUtility.ToJson(s)));
            deceased.gear.Clear(); world.state.ledger.initialHumanRemainsKg += mass;
            Record(deceased, "Remains", deceased.name + "'s body remains at the death location. It can be discovered, mourned or buried and will decompose.");
            return body;
        }

        /// <summary>
        /// Places bodies for an incident at most once, guarded by bodiesPlaced. The RNG is seeded
        /// from the state seed XOR the incident id × 33177, so the same save always gives the same
        /// placement.
        /// </summary>
        void IncidentBodies(Incident i)
        {
            if (i.bodiesPlaced) return; i.bodiesPlaced = true;
            var rng = new System.Random(state.seed ^ (i.id * 33177));
            bool inland = i.impactType == "Inland crash";
            int n = 0;
            foreach (ManifestRecord m in i.manifest.Where(m => m.fate == "Confirmed dead" && m.profile != null))
            {
                // In an inland crash every confirmed dead person with a profile is placed.
                // Otherwise a plane crash places each with 40% chance and a shipwreck with 25%;
                // any other transport places none.
                bool atSite = inland || (i.transport == "Plane crash" && rng.NextDouble() < 0.4) ||
                    (i.transport == "Shipwreck" && rng.NextDouble() < 0.25);
                if (!atSite) continue;
                // Bodies are laid out in rows of five, 3 m apart, starting 5 m and 10 m from the
                // wreck cell. For n = 7 the offset is (11, 0, 13).
                Vector3 p = At(world.state.cells[i.wreckSite]) + new Vector3(5 + (n % 5) * 3, 0, 10 + (n / 5) * 3);
                // An offset that falls off land reverts to the wreck cell centre, and the height
                // is then always snapped to terrain.
                if (!world.map.Land(p.x, p.z)) p = At(world.state.cells[i.wreckSite]); p.y = world.map.Height(p.x, p.z);
                CreateBody(m.profile, p); n++;
            }
        }

        /// <summary>
        /// Decays every body by exponential loss of soft tissue, with the rate set by air
        /// temperature and burial.
        /// </summary>
        void AdvanceRemains(float seconds)
        {
            float hours = seconds / 3600;
            foreach (StructureRecord body in state.structures.Where(s => s.kind == "Human remains"))
            {
                // Exposure accelerates autolysis and dehydration; burial substantially slows both.
                float rate = .006f * Mathf.Pow(2, (world.state.temperatureC - 15) / 12) * (body.buried ? .35f : 1);
                // Only mass above the initial bone mass decays, so bodyMassKg approaches the bone
                // mass and never reaches zero.
                float before = Mathf.Max(0, body.bodyMassKg - body.initialBoneMass);
                // For 64.68 kg of soft tissue at rate 0.006 over one hour, loss = 64.68 × (1 −
                // e^−0.006) ≈ 0.387 kg.
                float loss = before * (1 - Mathf.Exp(-rate * hours));
                body.bodyMassKg -= loss;
                // Edible mass is capped at 30% of the current mass, so it can only shrink as the
                // body decays.
                body.edibleRemainsKg = Mathf.Min(body.edibleRemainsKg, body.bodyMassKg * .30f);
                // Quality decays four times as fast as mass, so remains become unusable long
                // before they are gone.
                body.remainsQuality *= Mathf.Exp(-rate * hours * 4);
                // The lost mass goes to the cell's litter and the ledger, so it is moved rather
                // than deleted.
                world.state.cells[body.cellId].litterKg += loss;
                world.state.ledger.humanRemainsDecayKg += loss;
            }
        }

        /// <summary>
        /// Registers each body within 8 m once per observer. The stress and grief it causes are
        /// larger when the observer had a relationship with the dead person.
        /// </summary>
        void ObserveBodies(Person p)
        {
            p.knownBodies ??= new List<int>();
            foreach (StructureRecord body in state.structures.Where(s => s.kind == "Human remains" && Vector3.Distance(p.position, s.position) <= 8))
            {
                if (p.knownBodies.Contains(body.id)) continue; p.knownBodies.Add(body.id);
                bool bond = p.relationships.Any(b => b.other == body.remainsPerson);
                p.Change("Grief", bond ? 20 : 4); p.Change("Stress", bond ? 8 : 2);
                // A buried body gives a burial thought; an unburied one names the dead person, or
                // "someone" when Find returns nothing.
                Thought(p, body.buried ? "There is a burial here." : "I found " + (Find(body.remainsPerson)?.name ?? "someone") + "'s body. We may need to decide how to treat their remains.", true, "people");
            }
        }

        /// <summary>
        /// Requires an unburied body within 5 m and soil at least 15 cm deep. The body stays a
        /// structure and keeps decaying at the buried rate.
        /// </summary>
        public bool BuryBody(Person p, StructureRecord body)
        {
            if (body == null || body.buried || Vector3.Distance(p.position, body.position) > 5 || Cell(p).soilDepthCm < 15) return false;
            body.buried = true; body.buriedBy = p.id; Record(p, "Burial", p.name + " buried " + (Find(body.remainsPerson)?.name ?? "an unidentified person") + ". The remains persist underground and continue decomposing.");
            Thought(p, "I buried " + (Find(body.remainsPerson)?.name ?? "the person we found") + ". " + p.faith.griefPractice, true, "people");
            SetAction(p, "Burying the dead", "I chose to give time and effort to burial."); return true;
        }

        /// <summary>
        /// Base 60 plus a quarter of Empathy plus 15% of faith importance, clamped to 60–100.
        /// Empathy 80 and importance 50 give 60 + 20 + 7.5 = 87.5.
        /// </summary>
        float RemainsAversion(Person p) => Mathf.Clamp(60 + p.Trait("Empathy") * .25f + p.faith.importance * .15f, 60, 100);

        /// <summary>
        /// Takes at most 0.5 kg per call from an unburied body within 5 m that still has edible
        /// mass ≥ 0.05 and quality ≥ 0.2. It does not check the person's hunger; RemainsChoices
        /// applies that gate.
        /// </summary>
        public bool RecoverRemainsFood(Person p, StructureRecord body)
        {
            if (body == null || body.buried || body.edibleRemainsKg < .05f || body.remainsQuality < .2f || Vector3.Distance(p.position, body.position) > 5) return false;
            const float maxRecovery = .5f; float k = Mathf.Min(maxRecovery, body.edibleRemainsKg); body.edibleRemainsKg -= k; body.bodyMassKg -= k;
            // The new lot takes the body's current quality, is raw, carries a fixed biological
            // risk of 0.35 and is placed at the taker's site.
            world.state.food.Add(new FoodLot { id = world.state.nextLot++, ownerId = p.id, cellId = p.siteId, species = "Human remains", kg = k, quality = body.remainsQuality, biologicalRisk = .35f, preparation = "Raw", hour = world.state.hour });
            world.state.ledger.humanRemainsProcessedKg += k;
            p.Change("Stress", 10); p.Change("Grief", 5); Record(p, "Action completed", "Obtained " + k.ToString("0.00") + " kg from human remains under extreme starvation. This carries health risks and personal consequences; it is not ordinary forage.");
            SetAction(p, "Considering desperate survival measures", "I crossed a personal boundary to obtain food from the dead.");
            return true;
        }

        /// <summary>
        /// Offers actions for each remembered body through the add callback. It expects knownBodies
        /// to be non-null, which ObserveBodies ensures, and skips bodies that no longer exist or
        /// are buried.
        /// </summary>
        void RemainsChoices(Person p, Action<string, string, string, Action, bool, Dictionary<string, float>, float> add)
        {
            foreach (int bodyId in p.knownBodies)
            {
                StructureRecord body = Structure(bodyId); if (body == null || body.buried) continue; bool near = Vector3.Distance(p.position, body.position) <= 5;
                if (near && (body.items.Count > 0 || body.woodKg > 0 || world.state.food.Any(f => f.structureId == body.id && f.kg > 0) || world.state.water.Any(w => w.structureId == body.id && w.litres > 0)))
                    add("recover-belongings-" + bodyId, "Recover belongings from the deceased", "The body may still have finite carried supplies. This is separate from using human remains as food.", () => SalvageCache(p, body), false,
                        ValueWeights("Self-preservation", Mathf.Max(1 - p.hydration / 100, 1 - p.nutrition / 100) * .5f, "Security", .15f, "Community welfare", -.1f), 8);
                bool family = p.relationships.Any(b => b.other == body.remainsPerson && !string.IsNullOrEmpty(b.family));
                // The soil test repeats BuryBody's own 15 cm precondition, so an offered burial
                // does not fail on soil depth. Family duty only counts when the relationship names
                // a family tie.
                if (near && Cell(p).soilDepthCm >= 15) add("bury-" + bodyId, "Bury " + (Find(body.remainsPerson)?.name ?? "the dead"), "Burial costs time that could be spent surviving; my values and relationship affect that choice.", () => BuryBody(p, body), false,
                    ValueWeights("Family duty", family ? .7f : 0, "Community welfare", .25f, "Religious conviction", p.faith.importance / 150, "Self-preservation", -.15f), 12);
                // Offered only in extreme need: age 15 or over, nutrition below 3, health below 40
                // and almost no other potential food. The edible mass and quality limits are
                // slightly stricter than RecoverRemainsFood's.
                if (near && p.age >= 15 && p.nutrition < 3 && p.health < 40 && PotentialFood(p) < .05f && body.edibleRemainsKg > .05f && body.remainsQuality > .2f)
                    add("desperate-remains-" + bodyId, "Consider human remains as food", "Extreme starvation does not remove health risks, grief or personal prohibitions. I may refuse this option.", () => RecoverRemainsFood(p, body), false,
                        ValueWeights("Self-preservation", 2.5f, "Community welfare", -RemainsAversion(p) / 65, "Religious conviction", -1.5f, "Comfort", -1), 20);
            }
        }
        #endregion

        #region Scenario-specific stranding wreckage
        /// <summary>
        /// Static self-check that builds one tropical world per scenario index 0–9, each with two
        /// survivors and one death. It checks the wreckage sections and baggage counts against
        /// StrandingAssets.Profiles, with scenario 0 expected to have exactly two bags.
        /// </summary>
        public static void CheckIncidentProfiles()
        {
            RoutePopulation.Load();
            for (int scenario = 0; scenario < 10; scenario++)
            {
                var world = new LivingWorld(new WorldGenerator(new WorldSettings { seed = "Incident-check-" + scenario, mode = "Tropical", islandSize = 2 }), null);
                var engine = new SurvivorEngine(world, null);
                var group = SurvivorGroups.Generate(new StrandingPlan { scenario = scenario, min = 2, max = 2, capacity = 8, aboard = 4, crew = scenario == 4 ? 4 : 1, deaths = 1, origin = RoutePopulation.locations[0], destination = RoutePopulation.locations[1] }, engine.state, world.state.hour);
                engine.Add(group); var p = StrandingAssets.Profiles[scenario];
                var sections = engine.state.structures.Where(s => s.kind == "Aircraft wreckage" || s.kind == "Vessel wreckage").ToArray();
                engine.ExpansionAssert(sections.Length == p.sections, "scenario-specific section count " + scenario);
                engine.ExpansionAssert(scenario == 0 || !sections.Any(s => s.kind == "Aircraft wreckage"), "non-plane scenario must not produce aircraft debris");
                var bags = engine.state.structures.Where(s => s.kind == "Baggage").ToArray();
                engine.ExpansionAssert(bags.Length == (scenario == 0 ? 2 : p.bags), "scenario-specific container count " + scenario);
                if (scenario == 6)
                {
                    engine.ExpansionAssert(bags.All(b => b.items.Any(i => i.name == "Mask and fins")), "divers must have relevant recovered gear");
                    engine.ExpansionAssert(!world.state.food.Any(f => f.structureId > 0) && !world.state.water.Any(w => w.structureId > 0), "lost divers must not acquire passenger provisions");
                }
                if (scenario == 4)
                    engine.ExpansionAssert(sections.Any(s => s.items.Any(i => i.name == "Fishing tackle")), "fishing crew equipment");
                if (scenario == 9)
                    engine.ExpansionAssert(sections.Length == 0, "voluntary arrivals leave supplies, not a crashed transport");
                // Only confirmed deaths may become bodies; no remains may carry the id of a
                // survivor listed as missing.
                engine.ExpansionAssert(!group.incident.manifest.Where(m => m.fate.StartsWith("Missing")).Any(m => engine.state.structures.Any(s => s.remainsPerson == m.survivorId)), "missing people cannot automatically become bodies");
            }
            var remainsWorld = new LivingWorld(new WorldGenerator(new WorldSettings { seed = "Remains-check", mode = "Tropical", islandSize = 2 }), null);
            var remainsEngine = new SurvivorEngine(remainsWorld, null);
            var plan = new StrandingPlan { scenario = 0, min = 3, max = 3, capacity = 8, aboard = 6, crew = 1, deaths = 2, origin = RoutePopulation.locations[0], destination = RoutePopulation.locations[1] };
            var incident = SurvivorGroups.Generate(plan, remainsEngine.state, remainsWorld.state.hour);
            // The impact is forced to inland and the placement flag reset, so IncidentBodies runs
            // again and must place both deaths at the site.
            remainsEngine.Add(incident); incident.incident.impactType = "Inland crash"; incident.incident.bodiesPlaced = false;
            remainsEngine.IncidentBodies(incident.incident);
            remainsEngine.ExpansionAssert(remainsEngine.state.structures.Count(s => s.kind == "Human remains") == 2, "inland confirmed fatalities must remain at the site");
            var survivor = incident.people[0];
            var cover = remainsEngine.state.structures.First(s => s.kind == "Aircraft wreckage" && s.name.Contains("fuselage"));
            // The fuselage is made intact, non-burning usable cover so sheltering succeeds;
            // setting it burning afterwards must block occupancy.
            cover.usableCover = true; cover.coverHazard = false; cover.burning = false; cover.integrity = 1; cover.occupantCapacity = 4;
            survivor.position = cover.position; survivor.siteId = cover.cellId;
            remainsEngine.ExpansionAssert(remainsEngine.UseExistingShelter(survivor, cover) && survivor.shelterStructureId == cover.id, "safe fuselage can serve as shelter");
            cover.burning = true; remainsEngine.ExpansionAssert(!remainsEngine.ShelterAvailable(incident.people[1], cover), "burning fuselage cannot be occupied");
            cover.burning = false;
            var body = remainsEngine.state.structures.First(s => s.kind == "Human remains");
            // A healthy, fed survivor standing on the body must not be offered the desperate
            // option, yet a direct RecoverRemainsFood call still succeeds because that method has
            // no hunger check.
            survivor.position = body.position; survivor.siteId = body.cellId; survivor.health = 100; survivor.nutrition = 50; survivor.knownBodies.Add(body.id);
            remainsEngine.ExpansionAssert(!remainsEngine.EvaluateChoices(survivor).Any(c => c.key.StartsWith("desperate-remains")), "human remains must not be ordinary forage");
            float before = body.bodyMassKg;
            remainsEngine.ExpansionAssert(remainsEngine.RecoverRemainsFood(survivor, body) && body.bodyMassKg < before, "remains as a finite biological stock");
            FoodLot food = remainsWorld.state.food.Last(f => f.species == "Human remains");
            remainsEngine.ExpansionAssert(!LivingWorld.IsEdible(food), "raw remains are not ordinary edible food");
            survivor.wood = 5; remainsWorld.state.rainMmHour = 0; remainsEngine.CreateCampfire(survivor);
            // Cooking needs a fire, so a campfire is built first; the cooked lot must keep some
            // biological risk.
            remainsEngine.ExpansionAssert(remainsEngine.Fuel(survivor, () => remainsWorld.Prepare(food, "Cook")) && food.biologicalRisk > 0, "cooking does not erase all biological risk");
            // Soil depth is set to 40 cm to pass BuryBody's 15 cm limit; one simulated hour must
            // then reduce the buried mass without removing the structure.
            remainsWorld.state.cells[survivor.siteId].soilDepthCm = 40; remainsEngine.ExpansionAssert(remainsEngine.BuryBody(survivor, body) && body.buried, "burial persists");
            before = body.bodyMassKg; remainsEngine.AdvanceRemains(3600); remainsEngine.ExpansionAssert(body.bodyMassKg < before && remainsEngine.state.structures.Contains(body), "buried remains continue decomposing without disappearing immediately");
            var restored = JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(remainsEngine.state));
            remainsEngine.ExpansionAssert(restored.structures.Any(s => s.id == body.id && s.buried && s.remainsPerson == body.remainsPerson), "body identity and burial serialization");
            bool inland = false, nearShore = false;
            // Tries up to 16 seeds and stops as soon as both inland and near-shore plane outcomes
            // have appeared.
            for (int i = 1; i <= 16 && (!inland || !nearShore); i++)
            {
                var test = new SurvivorEngine(new LivingWorld(new WorldGenerator(new WorldSettings { seed = "Impact-" + i, mode = "Tropical", islandSize = 1 }), null), null);
                test.Add(SurvivorGroups.Generate(plan, test.state, test.world.state.hour));
                inland |= test.state.incidents[0].impactType == "Inland crash"; nearShore |= test.state.incidents[0].impactType == "Near-shore ditching";
            }
            remainsEngine.ExpansionAssert(inland && nearShore, "plane crashes must support inland and near-shore outcomes");
            Debug.Log("INCIDENT_REMAINS_TEST_OK");
        }
        #endregion

        // Public-storage retrieval is intentionally strict: a survivor may take only what is useful now
        // and may deposit only finite valuable stock that can be provided for again after routine use.
        bool StorageKind(StructureRecord s) => s.kind == "Storage" || ProvidesCover(s);
        /// <summary>
        /// Access requires a store or cover structure that is not burning and that the person
        /// either owns or shelters in.
        /// </summary>
        bool StorageAccess(Person p, StructureRecord s) => StorageKind(s) && !s.burning && (s.owner == p.id || p.shelterStructureId == s.id);
        /// <summary>
        /// Calories are kg × species kcal × nutritionScale, summed over the carried (structureId
        /// 0), unspoiled, edible lots the person owns.
        /// </summary>
        float CarriedCalories(Person p) => world.state.food.Where(f => f.ownerId == p.id && f.structureId == 0 && !f.spoiled && LivingWorld.IsEdible(f)).Sum(f => f.kg * LivingWorld.Species[f.species].kcal * f.nutritionScale);
        float SafeWater(Person p) => world.state.water.Where(w => w.ownerId == p.id && w.structureId == 0 && w.Eligible).Sum(w => w.litres);
        float StoredCalories(Person p, StructureRecord s) => world.state.food.Where(f => f.ownerId == p.id && f.structureId == s.id && !f.spoiled && LivingWorld.IsEdible(f)).Sum(f => f.kg * LivingWorld.Species[f.species].kcal * f.nutritionScale);

        /// <summary>
        /// True when the store can meet a current need for food, water or wood, subject to access
        /// and the per-store retry check.
        /// </summary>
        public bool CanRetrieveUseful(Person p, StructureRecord s)
        {
            if (!StorageAccess(p, s) || !CanRetry(p, "retrieve-" + s.id)) return false;
            // Food remains only if it is genuinely needed; clean carried water can exist without
            // creating useless repeated travel. Wood is retrieved only for immediate fuel need.
            bool food = p.nutrition < 65 && CarriedCalories(p) < 120 && (StoredCalories(p, s) > 5 || (PotentialFood(p) < .05f && world.state.food.Any(f => f.ownerId == p.id && f.structureId == s.id && !f.spoiled && f.kg > .025f)));
            // Because && binds tighter than ||, water is useful when the person carries under 0.1
            // L of eligible water and the store holds eligible water, or carries under 0.1 L of
            // any water and the store holds over 0.05 L.
            bool water = p.hydration < 65 && (SafeWater(p) < .1f && world.state.water.Any(w => w.ownerId == p.id && w.structureId == s.id && w.litres > .02f && w.Eligible) || (Water(p) < .1f && world.state.water.Any(w => w.ownerId == p.id && w.structureId == s.id && w.litres > .05f)));
            bool wood = p.wood < 1 && s.woodKg > .1f;
            return food || water || wood;
        }
        /// <summary>
        /// Wood the person keeps back instead of depositing: 10 kg while working on a raft, the
        /// wood for the next shelter tier while upgrading one below tier 4, otherwise 3 kg.
        /// </summary>
        float WoodReserve(Person p)
        {
            if (p.chosenActionKey == "escape-raft-wood" || p.chosenActionKey == "build-escape-raft") return 10;
            StructureRecord s = Structure(p.shelterStructureId);
            if (p.chosenActionKey == "upgrade-wood" && s != null && s.tier < 4) return TierWood[s.tier + 1] - TierWood[s.tier];
            return 3;
        }
        /// <summary>
        /// Needs more than 0.025 kg of free capacity and a real surplus. Wood must exceed max(7,
        /// reserve + 1): 7 kg normally, 11 kg during raft work.
        /// </summary>
        public bool CanDepositUseful(Person p, StructureRecord s)
        {
            return StorageAccess(p, s) && !s.destroyed && s.capacityKg - StoredMass(s) > .025f && CanRetry(p, "deposit-" + s.id) &&
                (Food(p) > 1.8f || Water(p) > 2.5f || p.wood > Mathf.Max(7, WoodReserve(p) + 1));
        }
        /// <summary>
        /// Scores a retrieval from the person's need levels, taking the highest of the food, water
        /// and wood values.
        /// </summary>
        float RetrievalValue(Person p, StructureRecord s, float hunger, float thirst)
        {
            // Food value saturates at 480 stored kcal, so 240 kcal at hunger 0.8 gives 0.4.
            // Ineligible water counts at 60%, and the water factor is clamped at 1 L.
            float edible = Mathf.Clamp01(StoredCalories(p, s) / 480) * hunger; float clean = world.state.water.Where(w => w.ownerId == p.id && w.structureId == s.id && w.litres > 0).Sum(w => w.litres * (w.Eligible ? 1 : .6f));
            // Wood counts only when the store has more than 0.1 kg and the person carries under 1
            // kg, and then gives half the larger need.
            return Mathf.Max(s.woodKg > .1f && p.wood < 1 ? Mathf.Max(thirst, hunger) * .5f : 0, Mathf.Max(edible, thirst * Mathf.Clamp01(clean)));
        }
    }
}
