/*
 * Simulates island survivors on top of a LivingWorld. The constructor repairs saved state, builds
 * a land-only neighbour graph between ecology cells, and prepares every person's mind and
 * observations. Add lands a generated group at a chosen cell and gives each arrival provisions.
 * Tick advances one hour: needs decay, decisions, movement, health, death, and then Social every
 * sixth hour. Go plans routes by breadth-first search over the graph built in the constructor, and
 * rng is reseeded from the saved seed at the start of every Tick.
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
        /// edges maps every cell id to the ids of cells reachable over land. It is built once in
        /// the constructor, and both Add (landing sites) and Go (routing) read it, so every cell
        /// has an entry, even if that entry is an empty list.
        /// </summary>
        int campCacheFrame=-1; List<CampGroup> campCache=new List<CampGroup>(); readonly Dictionary<int, List<int>> edges = new Dictionary<int, List<int>>();
        public SurvivorEngine(LivingWorld w, SurvivorState saved = null)
        {
            world = w;
            // A fresh engine derives its seed from the island's map seed plus "/people", so the
            // same island produces the same people randomness.
            state = saved ?? new SurvivorState { seed = WorldGenerator.Hash(w.map.settings.seed + "/people") };
            // Saved states that lack these lists get empty ones, so later code can add to them
            // without null checks.
            if (state.structures == null) state.structures = new List<StructureRecord>();
            if (state.offIslandPeople == null) state.offIslandPeople = new List<Person>();
            if (state.notableEvents == null) state.notableEvents = new List<NotableEventRecord>();
            NormalizePactNotices();
            SurvivorNames.Normalize(state);
            InitializeHistory();
            // World log lines are routed into this engine's Record as "World" entries.
            world.logObserver = text => Record(null, "World", text);
            rng = new System.Random(state.seed);
            SeparateExistingSurvivors();
            GenerateCaves();
            NormalizeShelters();
            NormalizeCampfires();
            // This is an all-pairs pass, so its cost grows with the square of the cell count. Two
            // cells are linked when their distance is between 1 and 250 × LinearScale, and all
            // seven interior samples at eighths along the line are land. The endpoints themselves
            // are not sampled. For example, with LinearScale 2 the reach is 500 units.
            foreach (var c in w.state.cells)
            {
                var near = new List<int>();
                foreach (var o in w.state.cells)
                {
                    float d = Vector2.Distance(CellPoint(c), CellPoint(o));
                    if (d < 1 || d > 250f * w.map.LinearScale) continue;
                    bool land = true;
                    for (int i = 1; i < 8; i++) { var p = Vector2.Lerp(CellPoint(c), CellPoint(o), i / 8f); if (!w.map.Land(p.x, p.y)) { land = false; break; } }
                    if (land) near.Add(o.id);
                }
                edges[c.id] = near;
            }
            NormalizeWreckage();
            NormalizeBodies();
            InitializeParadise();
            world.ApplyTestRules();
            foreach (var p in state.people)
            {
                // For someone loaded mid-journey toward a resource, the destination is reset to
                // the cell nearest the route's last waypoint.
                if (p.route.Count > 0 && IsResourceJourney(p)) { p.resourceArrival = true; var end = p.route.Last(); p.resourceDestination = At(w.state.cells.OrderBy(c => (At(c) - end).sqrMagnitude).First()); }
                p.previousPosition = p.position;
                InitializeMind(p); Observe(p);
            }
        }
        static Vector2 CellPoint(EcologyCell c) => new Vector2(c.x, c.z);
        Vector3 At(EcologyCell c) => new Vector3(c.x, world.map.Height(c.x, c.z), c.z);
        EcologyCell Cell(Person p) => world.state.cells[p.siteId];
        /// <summary>
        /// Searches people on the island (alive or dead) first, then off-island people, then the
        /// profiles stored in incident manifests.
        /// </summary>
        public Person Find(int id) => state.people.Find(p => p.id == id) ??
                                      state.offIslandPeople.Find(p => p.id == id) ??
                                      state.incidents.SelectMany(e => e.manifest).FirstOrDefault(m => m.survivorId == id)?.profile;
        /// <summary>
        /// Uses the same lookup order as Find and returns a readable status. Off-island people
        /// without a recorded status get a default text.
        /// </summary>
        public string Fate(int id)
        {
            var living = state.people.Find(q => q.id == id);
            if (living != null) return living.dead ? "Died on island" : "On island";
            var away = state.offIslandPeople.Find(q => q.id == id);
            if (away != null) return away.offIslandStatus ?? "Off island — last known location uncertain";
            return state.incidents.SelectMany(e => e.manifest).FirstOrDefault(m => m.survivorId == id)?.fate ?? "Unknown";
        }
        /// <summary>
        /// Counts only food the person carries: lots they own that are not stored in a structure
        /// (structureId 0) and are not spoiled.
        /// </summary>
        public float Food(Person p) => world.state.food.Where(f => f.ownerId == p.id && f.structureId == 0 && !f.spoiled).Sum(f => f.kg);
        public float Water(Person p) => world.state.water.Where(f => f.ownerId == p.id && f.structureId == 0 && f.litres > 0f).Sum(f => f.litres);

        public void Add(GeneratedGroup group)
        {
            // Both checks run before anything is changed, so a rejected group leaves the state
            // untouched.
            if (state.people.Count + group.people.Count > SurvivorGroups.PopulationLimit) throw new Exception("Prototype population limit reached.");
            // A preview is valid only while its incident id equals nextIncident. That counter
            // increments at the end of this method, so reusing an old preview throws.
            if (group.incident.id != state.nextIncident) throw new Exception("Preview is stale; generate it again.");
            // Preferred landings are coastal cells with slope under 30 and at least one neighbour.
            // If none exist, any connected cell is accepted.
            var spots = world.state.cells.Where(c => c.coastal && c.slope < 30 && edges[c.id].Count > 0).ToArray();
            if (spots.Length == 0) spots = world.state.cells.Where(c => edges[c.id].Count > 0).ToArray();
            if (spots.Length == 0) throw new InvalidOperationException("No accessible landing site was generated. Save and reopen this island to rebuild its resource map.");
            // The choice is deterministic. With seed 10, nextIncident 2 and 5 spots, (10 + 194) %
            // 5 = 4. Math.Abs keeps a negative remainder from a negative seed inside the array
            // bounds.
            var spot = spots[Math.Abs((state.seed + state.nextIncident * 97) % spots.Length)];
            int type = Array.IndexOf(ProfileCatalog.Scenarios, group.incident.transport);
            // Scenario 0 uses its own generator, keyed by seed and incident id. That gives a 55%
            // chance of moving the site to a raised, gentle, inland cell.
            if (type == 0)
            {
                var inlandRng = new System.Random(state.seed ^ (group.incident.id * 88331));
                var inland = world.state.cells.Where(c => !c.coastal && c.height > 8 && c.slope < 25 && edges[c.id].Count > 0).ToArray();
                if (inland.Length > 0 && inlandRng.NextDouble() < 0.55)
                {
                    spot = inland[inlandRng.Next(inland.Length)];
                    group.incident.impactType = "Inland crash";
                }
                else group.incident.impactType = "Near-shore ditching";
            }
            else group.incident.impactType = "Shore arrival";
            // Provision kilograms per person, indexed by scenario type; water is twice this
            // amount. For example, type 2 gives 0.6 kg of food and 1.2 L of water.
            float[] food = { 0, .25f, .6f, .8f, .3f, .15f, 0, 0, .1f, 2 };
            // In paradise mode the site becomes the cell nearest the origin, overriding the choice
            // above but keeping the impact type already set.
            if (world.map.settings.paradise) spot = world.state.cells.OrderBy(c => CellPoint(c).sqrMagnitude).First();
            group.incident.wreckSite = spot.id;
            InitializeJourney(group.incident);
            state.offIslandPeople.AddRange(group.offIslandPeople);
            foreach (var p in group.people)
            {
                p.siteId = spot.id;
                // Paradise arrivals start near the fixed point (0, -18). Others start at the site
                // cell, and FindOpenPosition picks the final spot from there.
                p.position = FindOpenPosition(p, world.map.settings.paradise
                    ? new Vector3(0, world.map.Height(0, -18), -18)
                    : At(spot));
                // Re-snaps the height to the terrain at the final x and z.
                p.position.y = world.map.Height(p.position.x, p.position.z);
                p.previousPosition = p.position;
                // Knowledge and routes from generation are cleared so the person only knows what
                // Observe shows them here.
                p.knownSites.Clear(); p.route.Clear();
                state.people.Add(p);
                float kg = food[type];
                // Types with 0 kg receive neither food nor water.
                if (kg > 0)
                {
                    world.state.food.Add(new FoodLot { id = world.state.nextLot++, ownerId = p.id, cellId = spot.id, hour = world.state.hour, species = "Hardy grain", preparation = "Cooked", storage = "Sealed dry", waterActivity = .55f, kg = kg });
                    world.state.ledger.arrivalFoodKg += kg;
                    float water = kg * 2f;
                    world.state.water.Add(new WaterLot { id = world.state.nextLot++, ownerId = p.id, cellId = spot.id, source = "Transport provisions", litres = water, process = "Sealed drinking water" });
                    world.state.ledger.arrivalWaterL += water;
                }
                Thought(p, "I reached shore after " + p.scenario.ToLower() + ". I do not know this island or whether anyone is coming.", true, "horizon");
                foreach (var l in p.losses) Thought(p, l.fate == "Confirmed dead" ? "I know that " + l.name + " did not survive. I cannot stop thinking about them." : "I cannot find " + l.name + ". I do not know what happened to them.", true, "horizon");
                Observe(p);
            }
            // The incident is registered before wreckage is created. Minds are initialized in a
            // second loop only after the whole group is in state.people.
            state.incidents.Add(group.incident);
            if (!world.map.settings.paradise) CreateWreckage(group.incident);
            foreach (var p in group.people)
            {
                InitializeMind(p);
                PrepareParadiseArrival(p);
                Reconsider(p);
            }
            // Advancing nextIncident here invalidates this preview for any later call.
            state.nextIncident++; state.nextId = group.nextId;
            Event(group.people.Count + " people reached shore: " + group.incident.transport + ". Added by the observer.");
        }
        /// <summary>
        /// Events are kept newest first and trimmed to 150.
        /// </summary>
        public void Event(string text) { Record(null, "World", text); state.events.Insert(0, new Entry(world.state.hour, text)); if (state.events.Count > 150) state.events.RemoveAt(150); }
        /// <summary>
        /// ChildVoice rewrites the text first, and a repeat of the newest thought is dropped.
        /// Thoughts are capped at 100. A journal entry also needs a notebook, a gap since the last
        /// entry (3 hours if important, 12 otherwise) and a random pass. For example, an
        /// unimportant thought with Attention 50 passes with probability 0.16 + 0.05 = 0.21.
        /// </summary>
        public void Thought(Person p, string text, bool important = false, string sketch = "horizon")
        {
            text = ChildVoice(p, text);
            if (p.thoughts.Count > 0 && p.thoughts[0].text == text) return;
            Record(p, "Thought", text);
            p.thoughts.Insert(0, new Entry(world.state.hour, text) { seconds = state.simulationSeconds }); if (p.thoughts.Count > 100) p.thoughts.RemoveAt(100);
            if (!p.hasNotebook) return;
            if (world.state.hour - p.lastJournal < (important ? 3 : 12) || rng.NextDouble() > (important ? .8 : .16) + p.Trait("Attention") * .001) return;
            p.lastJournal = world.state.hour;
            var note = new Entry(world.state.hour, text) { seconds = state.simulationSeconds, format = p.journalVoice, sketch = sketch };
            // Each format reshapes the text. Note that "sketch" keeps the words only when
            // Attention is above 60 and otherwise leaves them empty.
            if (note.format == "notes") note.text = "• " + text + "\n" + (p.Condition("Stress") > 65 ? "Focus poor. Check this again." : "Keep track of where and when.");
            if (note.format == "narrative") note.text = (p.Trait("Optimism") > 65 ? "I am trying to hold onto hope. " : p.Condition("Stress") > 65 ? "I can barely settle my thoughts. " : "Today I wanted to remember this. ") + text + (p.Condition("Grief") > 30 ? " My thoughts keep returning to the people who are missing from my life." : " I have to get through the next part of the day.");
            if (note.format == "sketch") note.text = p.Trait("Attention") > 60 ? text : "";
            if (p.age < 12 && StyleForChild(note.format)) note.text = note.format == "notes" ? "• " + text : note.format == "sketch" ? note.text : "I wanted to write this down. " + text;
            // Shows a writing action for 45 simulated seconds.
            p.visualAction = "write"; p.visualUntilSeconds = state.simulationSeconds + 45d;
            Record(p, "Journal", note.format + ": " + note.text);
            p.notes.Insert(0, note);
            // The journal is capped at 600 entries, dropping the oldest.
            if (p.notes.Count > 600) p.notes.RemoveAt(600);
        }
        static bool StyleForChild(string format) => format == "notes" || format == "narrative" || format == "mixed";
        /// <summary>
        /// A cell counts as fresh water if the map finds freshwater within 125 units of it.
        /// </summary>
        bool Fresh(EcologyCell c) => world.map.FreshwaterAt(c.x, c.z, 125f);
        /// <summary>
        /// Everything within 180 units is seen: living partners get their last-seen hour and site
        /// updated, and nearby cells are remembered. New cells log a discovery, and each freshwater
        /// site triggers its thought only once, tracked through the "Freshwater site" strings in
        /// p.known.
        /// </summary>
        void Observe(Person p)
        {
            if (p.dead) return;
            InitializeMind(p);
            ObserveShelters(p);
            RememberFireSites(p);
            ObserveFireSignals(p);
            ObserveCaches(p); ObserveBodies(p);
            foreach (var bond in p.relationships)
            {
                var other = state.people.Find(q => q.id == bond.other && !q.dead);
                if (other != null && Vector3.Distance(other.position, p.position) < 180f)
                { bond.lastSeenHour = world.state.hour; bond.lastSeenSite = other.siteId; }
            }
            foreach (var c in world.state.cells)
            {
                if (Vector3.Distance(At(c), p.position) > 180f) continue;
                Remember(p, c);
                bool knew = p.knownSites.Contains(c.id); if (!knew) p.knownSites.Add(c.id);
                if (!knew) Record(p, "Discovery", "Observed site " + c.id + ": " + c.species + ", produce " + c.ripeKg.ToString("0.0") + " kg; fresh water " + Fresh(c) + ".");
                if (Fresh(c) && !p.known.Contains("Freshwater site " + c.id)) { p.known.Add("Freshwater site " + c.id); Thought(p, "I found fresh water here. It may need treatment.", true, "stream"); }
                if (!knew && c.ripeKg > 2) Thought(p, "There are plants bearing food here. I need to be careful about what I eat.", false, "plants");
            }
        }
        /// <summary>
        /// A death queues a notable event. A decision is logged only when it differs from the
        /// newest one, with 80 kept, and its reason also becomes a thought.
        /// </summary>
        void SetAction(Person p, string activity, string reason)
        {
            if (activity == "Deceased") QueueNotable(p, "death", p.name + " died on the island. " + reason, true);
            p.activity = activity; p.reason = reason;
            if (p.decisions.Count == 0 || p.decisions[0].text != activity + ": " + reason)
            {
                Record(p, "Decision", activity + ": " + reason);
                p.decisions.Insert(0, new Entry(world.state.hour, activity + ": " + reason) { seconds = state.simulationSeconds }); if (p.decisions.Count > 80) p.decisions.RemoveAt(80); Thought(p, reason, false, "horizon");
            }
        }
        /// <summary>
        /// One Tick is one simulated hour; campfires advance 3600 seconds. Reseeding from seed +
        /// hour × 7919 makes each hour's random draws reproducible.
        /// </summary>
        public void Tick()
        {
            AdvanceCampfires(3600f);
            rng = new System.Random(state.seed + world.state.hour * 7919);
            // Iterates a snapshot of those alive at the start, so deaths during the loop do not
            // disturb the enumeration.
            foreach (var p in state.people.Where(q => !q.dead).ToArray())
            {
                p.previousPosition = p.position;
                // Hydration falls 4.5 per hour above 28 °C and 3.3 otherwise.
                Cell(p); p.hydration = Mathf.Max(0, p.hydration - (world.state.temperatureC > 28 ? 4.5f : 3.3f));
                // Nutrition falls 100/24 ≈ 4.17 per hour, or about 2.92 for people under 16.
                p.nutrition = Mathf.Max(0, p.nutrition - 100f / 24f * (p.age < 16 ? .7f : 1));
                p.energy = Mathf.Max(0, p.energy - 1.6f); p.Change("Loneliness", .08f);
                // Carried lots move with their owner's current site.
                foreach (var f in world.state.food.Where(f => f.ownerId == p.id && f.structureId == 0)) f.cellId = p.siteId;
                foreach (var w in world.state.water.Where(f => f.ownerId == p.id && f.structureId == 0)) w.cellId = p.siteId;
                Reconsider(p);
                UpdateDependence(p);
                ChooseByValues(p, false);
                if (p.route.Count > 0) AdvanceMovement(p);
                UpdateAgeAndCognition(p);
                // Cold scales with degrees below 14. A nearby shelter reduces it by quality, fire
                // warmth reduces it further, and rain multiplies it by 1.5. For example, at 4 °C
                // with no shelter, no warmth and rain: 10 × 0.5 × 1 × 1.5 = 7.5, which adds about
                // 0.34 damage.
                float cold = Mathf.Max(0, 14 - world.state.temperatureC) * (p.shelter && Vector3.Distance(p.position, p.shelterPosition) < 8 ? Mathf.Lerp(.5f, .1f, p.shelterQuality) : .5f) * Mathf.Lerp(1f, .3f, FireWarmth(p)) * (world.state.rainMmHour > 0 ? 1.5f : 1);
                float damage = (p.hydration < 10 ? 1.8f : 0) + (p.nutrition < 6 ? .45f : 0) + cold * .045f + p.Condition("Illness") * .003f;
                // Health recovers 0.12 only in an hour with no damage and energy above 45.
                p.health = Mathf.Clamp(p.health - damage + (damage == 0 && p.energy > 45 ? .12f : 0), 0, 100);
                p.Change("Stress", p.hydration < 25 || p.nutrition < 20 ? .5f : -.1f);
                p.Change("Fear", damage > 0 ? .15f : -.05f); p.Change("Injury", p.health > 65 ? -.03f : 0);
                // Runs once per simulated day, when the hour is a multiple of 24.
                if (world.state.hour % 24 == 0)
                {
                    p.Change("Grief", -.2f * (.5f + p.Trait("Resilience") / 100));
                    if (p.losses.Count > 0) Thought(p, p.losses[0].fate == "Confirmed dead" ? "I keep thinking about " + p.losses[0].name + ". Surviving does not make the loss go away." : "I still do not know what happened to " + p.losses[0].name + ".", true, "people");
                }
                // Death leaves a body, clears the route, and goes through SetAction so the death
                // is queued as a notable event.
                if (p.health <= 0)
                {
                    p.dead = true; CreateBody(p, p.position);
                    p.route.Clear(); SetAction(p, "Deceased", "This person did not survive.");
                    Event(p.name + " died on the island.");
                }
                // Refreshes the cached totals after this hour's eating, sharing or moving.
                p.food = Food(p); p.water = Water(p);
            }
            Social();
        }
        /// <summary>
        /// Runs an operation that expects fallen wood in the cell, with the fire's fuel temporarily
        /// put in its place. Whatever the operation consumes is charged to the fire, and the cell's
        /// wood is restored. For example, with 5 kg in the cell, 3 kg in the fire and 1 kg used,
        /// the cell ends at 5 and the fire at 2.
        /// </summary>
        bool Fuel(Person p, Func<bool> operation)
        {
            var fire = NearbyFire(p, 6f); if (fire == null) return false;
            foreach (var box in world.state.food.Where(f => f.ownerId == p.id && f.structureId == 0)) box.cellId = p.siteId;
            foreach (var box in world.state.water.Where(f => f.ownerId == p.id && f.structureId == 0)) box.cellId = p.siteId;
            var cell = Cell(p); float old = cell.fallenWoodKg; cell.fallenWoodKg = FireFuel(fire);
            float before = cell.fallenWoodKg; bool result = operation();
            float used = before - cell.fallenWoodKg; cell.fallenWoodKg = old; ConsumeFireFuel(fire, used, false);
            // A fire left with almost no fuel is put out, and p.fire is then recomputed.
            if (FireFuel(fire) <= .001f) ExtinguishCampfire(fire, "Fuel used for preparation");
            p.fire = NearbyFire(p, 6f) != null;
            return result;
        }
        void Gather(Person p)
        {
            world.ApplyTestRules();
            // Takes at most 2 kg per call, and less if the cell holds less.
            var c = Cell(p); float pick = Mathf.Min(2, c.fallenWoodKg);
            c.fallenWoodKg -= pick; p.wood += pick; world.state.ledger.personalWoodKg += pick;
            SetAction(p, "Gathering fallen wood", "I need fuel and materials close at hand.");
        }
        void TryFire(Person p) { LightCampfire(p); }
        /// <summary>
        /// Returns false if retries to this target are blocked, if no path exists, or if the person
        /// is already standing within 3 units of a target on their own site.
        /// </summary>
        bool Go(Person p, EcologyCell target, string why)
        {
            if (!CanRetry(p, "route-" + target.id)) return false;
            p.stalledTravelSeconds = 0; p.routeBestDistance = -1;
            p.resourceArrival = IsResourceJourney(p);
            p.resourceDestination = At(target);
            if (target.id == p.siteId)
            {
                if (Vector3.Distance(p.position, At(target)) > 3f) { p.route = new List<Vector3> { At(target) }; SetAction(p, "Walking", why); return true; }
                return false;
            }
            // Breadth-first search from the current site, recording each cell's predecessor. It
            // stops as soon as the target is reached and skips neighbours whose retry is blocked.
            var q = new Queue<int>(); var from = new Dictionary<int, int>(); q.Enqueue(p.siteId); from[p.siteId] = -1;
            while (q.Count > 0 && !from.ContainsKey(target.id))
            {
                int id = q.Dequeue();
                foreach (int n in edges[id]) if (!from.ContainsKey(n) && CanRetry(p, "route-" + n)) { from[n] = id; q.Enqueue(n); }
            }
            // A failed search is remembered with the value 1800, which later CanRetry calls for
            // this target check.
            if (!from.ContainsKey(target.id)) { RememberFailedAttempt(p, "route-" + target.id, 1800, "I could not find a usable route to site " + target.id + "."); return false; }
            var ids = new List<int>(); int cur = target.id;
            while (cur != p.siteId) { ids.Add(cur); cur = from[cur]; } ids.Reverse();
            p.route = ids.Select(id => At(world.state.cells[id])).ToList();
            // For resource trips, the last waypoint becomes an approach point chosen by
            // ResourceApproach instead of the cell centre.
            if (p.resourceArrival && p.route.Count > 0) p.route[p.route.Count - 1] = ResourceApproach(p, target);
            p.routePurpose = p.chosenActionKey;
            SetAction(p, "Walking", why); return true;
        }
        /// <summary>
        /// Runs every 6th hour unless immediate. Each pair of living people within 35 units meets
        /// once per call, with introductions only on first contact.
        /// </summary>
        void Social(bool immediate = false)
        {
            if (!immediate && world.state.hour % 6 != 0) return;
            var living = state.people.Where(p => !p.dead).ToArray();
            for (int i = 0; i < living.Length; i++) for (int j = i + 1; j < living.Length; j++)
            {
                var a = living[i]; var b = living[j];
                if (Vector3.Distance(a.position, b.position) > 35f) continue;
                bool alreadyMet = a.relationships.Any(q => q.other == b.id);
                var ab = a.BondWith(b); var ba = b.BondWith(a);
                ab.lastSeenHour = ba.lastSeenHour = world.state.hour; ab.lastSeenSite = b.siteId; ba.lastSeenSite = a.siteId;
                if (!alreadyMet)
                { Dialogue(a, b, "Introductions", "I am " + a.name + ". Are you hurt?", b.Condition("Injury") > 30 ? "I am hurt and trying to work out what to do." : "I am trying to get my bearings."); Thought(a, "Met " + b.name + " nearby.", true, "people"); Thought(b, "Met " + a.name + " nearby.", true, "people"); }
                ShareInformation(a, b); ShareInformation(b, a);
                // For example, aggression 50 and 50 gives 50, trust 50 adds 15, and stress 40 and
                // 40 adds 16, so 81 − 80 = 1. An argument needs more than 20 plus a 20% roll;
                // otherwise only a's side gains friendship and relief.
                float friction = (a.Trait("Aggression") + b.Trait("Aggression")) / 2f + (100 - ab.trust) * .3f + (a.Condition("Stress") + b.Condition("Stress")) * .2f - 80;
                if (friction > 20 && rng.NextDouble() < .2) { ab.resentment = Mathf.Min(100, ab.resentment + 3); ba.trust = Mathf.Max(0, ba.trust - 2); Thought(a, "An argument with " + b.name + " about what we each need.", true, "people"); }
                else { ab.friendship = Mathf.Min(100, ab.friendship + .3f); a.Change("Loneliness", -.8f); a.Change("Stress", -b.Trait("Empathy") * .008f); }
            }
        }
        /// <summary>
        /// Gives 0.25 L of water if the recipient's hydration is below 60 and a carried lot holds
        /// more than 0.25 L. It gives 0.1 kg of food if their nutrition is below 55 and a carried
        /// edible lot holds more than 0.1 kg and is one they would accept.
        /// </summary>
        void ShareSupplies(Person from, Person to, Bond bond)
        {
            bool shared = false;
            var water = world.state.water.FirstOrDefault(q => q.ownerId == from.id && q.structureId == 0 && q.Eligible && q.litres > .25f);
            if (to.hydration < 60 && water != null)
            {
                // The new water lot carries over the source's process, salt, pathogens and
                // chemicals.
                float v = .25f; water.litres -= v; world.state.water.Add(new WaterLot { id=world.state.nextLot++, ownerId=to.id, cellId=to.siteId, litres=v, source="Shared by " + from.name, process=water.process, saltGPerL=water.saltGPerL, pathogens=water.pathogens, chemicals=water.chemicals });
                shared=true;
            }
            var food = world.state.food.FirstOrDefault(q => q.ownerId == from.id && q.structureId == 0 && q.kg > .1f && LivingWorld.IsEdible(q) && AcceptSharedFood(to, q));
            if (to.nutrition < 55 && food != null)
            {
                // Copy the whole data object so every property of the lot is
                // kept, not only the commodity name.
                food.kg -= .1f; var copy = JsonUtility.FromJson<FoodLot>(JsonUtility.ToJson(food)); copy.id = world.state.nextLot++; copy.ownerId = to.id; copy.kg = .1f; world.state.food.Add(copy);
                shared = true;
            }
            if (shared)
            {
                from.BondWith(to).helpGiven++; to.BondWith(from).helpReceived++;
                Dialogue(from, to, "Sharing supplies", "I can spare some supplies for you.", "Thank you. I needed that.");
                Evidence(to, "sharing", 3, from.name + " shared actual supplies with me.");
                to.BondWith(from).gratitude = Mathf.Min(100, to.BondWith(from).gratitude + 3);
                to.BondWith(from).trust = Mathf.Min(100, to.BondWith(from).trust + 1);
                Thought(to, from.name + " shared supplies with me.", true, "people");
            }
            // The giver's action is set whether or not anything was shared.
            SetAction(from, "Offering help", shared ? "I chose to give supplies to " + to.name + " despite my other priorities." : "I could not offer usable supplies this time.");
        }
        /// <summary>
        /// Human remains are accepted only below 3 nutrition, and only when self-preservation × 250
        /// outweighs community aversion plus religious weight. A restricted species is accepted
        /// when self-preservation, scaled by the square of hunger, beats religious conviction times
        /// the diet conflict. At nutrition 20 the hunger factor is 0.8² × 2.5 = 1.6.
        /// </summary>
        bool AcceptSharedFood(Person p, FoodLot food)
        {
            InitializeValues(p);
            if (food.species == "Human remains") return p.nutrition < 3 && Weight(p,"Self-preservation") * 250 > Weight(p,"Community welfare") * RemainsAversion(p) + Weight(p,"Religious conviction") * 150;
            return !Restricted(p,food.species) || Weight(p,"Self-preservation") * Mathf.Pow(1 - p.nutrition / 100f,2) * 2.5f > Weight(p,"Religious conviction") * DietConflict(p);
        }
    }
}
