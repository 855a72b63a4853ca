/*
 * Defines serializable data shapes for analysis, uploads and history, plus a fixed table of
 * stranding asset profiles. Three MonoBehaviours poll a structure record from app.survivors every
 * frame and change their object's visuals or presence when that record changes. RoutePopulation
 * builds the survivor group for an incident: Generate lazily loads the location list, takes people
 * from sim.Prepare and redraws each one's home, name, role, age and background, sometimes adds a
 * guardian and child pair, then calls PopulateManifest. PopulateManifest records survivors and
 * lost travelers, ties some losses to survivors, and picks the crew again. Validate separately
 * checks an incident's counts and returns an error message, or null when they agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    /// <summary>
    /// [Serializable] lets Unity's JsonUtility write and read the public fields of this per-person
    /// snapshot.
    /// </summary>
    [Serializable]
    public class AnalysisPerson
    {
        public int id;
        public int age;
        public string name;
        public string action;
        public string project;
        public string direction;
        public string mostRepeatedAction;
        public int recentRepeats;
        public float health;
        public float hydration;
        public float nutrition;
        public float energy;
        public bool dead;
    }

    [Serializable]
    public class AnalysisSummary
    {
        public int people;
        public int living;
        public int hour;
        public int structures;
        /// <summary>
        /// Starts as an empty list, so a newly built summary can have people added without a null
        /// check.
        /// </summary>
        public List<AnalysisPerson> observed = new List<AnalysisPerson>();
    }

    [Serializable]
    public class SaveSubmission
    {
        public bool automatic;
        /// <summary>
        /// Defaults to true, so a new submission counts as consented unless a caller sets it to
        /// false.
        /// </summary>
        public bool consent = true;
        public string build;
        public string world;
        public string notes;
        public string sha256;
        public string clientId;
        public long bytes;
        public long rawBytes;
        public AnalysisSummary summary;
    }

    [Serializable]
    public class UploadTicket
    {
        public string id;
        public string token;
        public string error;
        public int chunkSize;
        public int chunks;
    }

    [Serializable]
    public class UploadReceipt
    {
        public bool saved;
        public string id;
        public string error;
    }

    [Serializable]
    public class SimulationHistoryEntry
    {
        public int id;
        public int person;
        public double seconds;
        public string name;
        public string kind;
        public string text;
        public Vector3 position;
        public bool imported;
    }

    /// <summary>
    /// Describes what one kind of stranding leaves behind: section and bag counts, food and water
    /// chances, a wood amount, a label and a gear list.
    /// </summary>
    public class StrandingAssetProfile
    {
        public int sections, bags;
        public float foodChance, waterChance, wood;
        public string label;
        public string[] gear;

        /// <summary>
        /// Stores the arguments by position. Because gear is a params array, a profile may list any
        /// number of items, and calling with none gives an empty array.
        /// </summary>
        public StrandingAssetProfile(int s, int b, float food, float water, float timber,
                                     string description, params string[] items)
        {
            sections = s;
            bags = b;
            foodChance = food;
            waterChance = water;
            wood = timber;
            label = description;
            gear = items;
        }
    }

    public static class StrandingAssets
    {
        /// <summary>
        /// Ten entries. Each one gives sections, bags, food chance, water chance, wood, label and
        /// then gear. The chances sit between 0 and 1, and the diving gear and floating debris
        /// entries give neither food nor water.
        /// </summary>
        public static readonly StrandingAssetProfile[] Profiles =
        {
            new StrandingAssetProfile(3, 6, 0.50f, 0.40f, 0, "Aircraft wreckage", "Scrap metal", "Cloth strips", "Damaged cabin fittings"),
            new StrandingAssetProfile(2, 3, 0.25f, 0.20f, 3, "Washed-up ship debris", "Rope fragments", "Cloth strips", "Floating cargo"),
            new StrandingAssetProfile(1, 1, 0.60f, 0.70f, 0, "Damaged emergency raft", "Raft fabric", "Cloth strips", "Emergency kit"),
            new StrandingAssetProfile(1, 3, 0.60f, 0.60f, 2, "Grounded sailboat", "Sailcloth", "Rope fragments", "Small hand tools"),
            new StrandingAssetProfile(1, 1, 0.50f, 0.50f, 2, "Fishing boat wreckage", "Fishing tackle", "Net fragments", "Rope fragments"),
            new StrandingAssetProfile(2, 2, 0.20f, 0.40f, 0, "Damaged kayaks", "Broken paddle", "Dry-bag fabric", "Cloth strips"),
            new StrandingAssetProfile(0, 1, 0, 0, 0, "Recovered diving gear", "Mask and fins", "Wetsuit fabric", "Empty diving cylinder"),
            new StrandingAssetProfile(1, 0, 0, 0, 1, "Scattered floating debris", "Cloth strips"),
            new StrandingAssetProfile(0, 1, 0.10f, 0.10f, 0, "Abandoned personal bag", "Cloth strips"),
            new StrandingAssetProfile(0, 2, 0.80f, 0.80f, 1, "Landing provisions", "Small hand tools", "Cloth strips", "Seed packet")
        };
    }

    /// <summary>Replaces remains with a grave mound once they are buried.</summary>
    public class RemainsVisual : MonoBehaviour
    {
        public ExplorerApp app;
        public int structure;

        private bool grave;

        /// <summary>
        /// Runs every frame but stops early until the record exists and is buried. The grave flag
        /// then makes the swap happen only once.
        /// </summary>
        private void Update()
        {
            StructureRecord record = app?.survivors?.Structure(structure);
            if (record == null || !record.buried || grave) return;

            grave = true;
            // GetComponentsInChildren includes this object's own renderer, so the original remains
            // are hidden entirely. The mound is created afterwards and stays visible.
            foreach (Renderer r in GetComponentsInChildren<Renderer>())
                r.enabled = false;

            GameObject mound = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The collider is removed so the mound is only a visual and takes no part in physics
            // or raycasts.
            Destroy(mound.GetComponent<Collider>());
            mound.transform.SetParent(transform, false);
            mound.transform.localScale = new Vector3(0.8f, 0.25f, 1.9f);
            mound.GetComponent<Renderer>().material = new Material(Shader.Find("Standard"))
            {
                color = new Color(0.28f, 0.23f, 0.16f)
            };
        }
    }

    /// <summary>Wood-fibre walls first appear on a third-tier shelter.</summary>
    public class ShelterTierVisual : MonoBehaviour
    {
        public ExplorerApp app;
        public int structure;

        private int tier;
        private GameObject walls;

        /// <summary>
        /// tier starts at 0, so the first record with a different tier triggers a build. After that
        /// it rebuilds only when the tier changes, and destroyed records are ignored.
        /// </summary>
        private void Update()
        {
            StructureRecord record = app?.survivors?.Structure(structure);
            if (record == null || record.destroyed || tier == record.tier) return;

            tier = record.tier;
            // Width and depth use the square root of TierPlaces, so the footprint area grows with
            // the number of places. The tier is clamped to 1..4, which requires TierPlaces to have
            // at least five entries. Height adds 0.12 per tier above 1, so tier 3 gives 1.24.
            transform.localScale = new Vector3(Mathf.Sqrt(SurvivorEngine.TierPlaces[Mathf.Clamp(tier, 1, 4)]), 1 + (tier - 1) * 0.12f,
                                               Mathf.Sqrt(SurvivorEngine.TierPlaces[Mathf.Clamp(tier, 1, 4)]));
            // Old walls are destroyed before any early return, so dropping below tier 3 removes
            // them.
            if (walls != null) Destroy(walls);
            if (tier < 3) return;

            walls = new GameObject("Wood and fibre shelter walls");
            walls.transform.SetParent(transform, false);
            Material material = new Material(Shader.Find("Standard")) { color = new Color(0.43f, 0.34f, 0.2f) };
            // Two side walls sit at x ±1.2 and a back wall at z 1.3. Two short front pieces sit at
            // x ±0.9, z -1.3, leaving a gap between them.
            Vector3[] pieces =
            {
                new Vector3(-1.2f, 0.5f, 0), new Vector3(1.2f, 0.5f, 0),
                new Vector3(0, 0.5f, 1.3f), new Vector3(-0.9f, 0.5f, -1.3f),
                new Vector3(0.9f, 0.5f, -1.3f)
            };
            foreach (Vector3 p in pieces)
            {
                GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
                Destroy(wall.GetComponent<Collider>());
                wall.transform.SetParent(walls.transform, false);
                wall.transform.localPosition = p;
                // Pieces with |x| > 1 are side walls: thin in x and 2.6 deep. Front pieces (z < 0)
                // are 0.65 wide, and the back wall is 2.4 wide.
                wall.transform.localScale = Mathf.Abs(p.x) > 1f ? new Vector3(0.12f, 1, 2.6f) : new Vector3(p.z < 0 ? 0.65f : 2.4f, 1, .12f);
                // The five pieces share one material rather than each getting a copy.
                wall.GetComponent<Renderer>().sharedMaterial = material;
            }
        }
    }

    /// <summary>Hides stale markers when a saved outpost was closed.</summary>
    public class StructurePresence : MonoBehaviour
    {
        public ExplorerApp app;
        public int structure;

        /// <summary>
        /// Once departed, the object is deactivated. A deactivated object no longer runs Update, so
        /// this never turns itself back on.
        /// </summary>
        private void Update()
        {
            StructureRecord record = app?.survivors?.Structure(structure);
            if (record != null && record.departed) gameObject.SetActive(false);
        }
    }

    /// <summary>Generates geographically coherent populations for a stranding incident.</summary>
    public static class RoutePopulation
    {
        /// <summary>
        /// Stays null until Load runs. After that it holds the parsed list, or an empty one.
        /// </summary>
        public static List<LocationData> locations;

        /// <summary>
        /// Keyed by continent code, and each pool holds exactly ten names. PopulateManifest relies
        /// on that when it draws with r.Next(10). Unknown continents fall back to the "NA" pool.
        /// </summary>
        private static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            { "EU", new[] { "Alex", "Sofia", "Luca", "Marta", "Daniel", "Eva", "Tomas", "Nina", "Amir", "Leila" } },
            { "AS", new[] { "Kai", "Mei", "Arjun", "Priya", "Min", "Hana", "Aditya", "Sari", "Amir", "Aisha" } },
            { "AF", new[] { "Amina", "Kwame", "Zainab", "Tariq", "Nia", "Kofi", "Miriam", "Yusuf", "Amara", "Daniel" } },
            { "NA", new[] { "Alex", "Morgan", "Elena", "Luis", "Maya", "James", "Sofia", "Daniel", "Avery", "Jordan" } },
            { "SA", new[] { "Ana", "Mateo", "Camila", "Lucas", "Valentina", "Diego", "Isabel", "Rafael", "Sofia", "Gabriel" } },
            { "OC", new[] { "Riley", "Amelia", "Oliver", "Isla", "Ari", "Leilani", "Noah", "Maya", "Leo", "Grace" } }
        };

        /// <summary>
        /// Only the first call reads the resource, because later calls see a non-null list. A
        /// missing "Locations" asset leaves an empty list.
        /// </summary>
        public static void Load()
        {
            if (locations != null) return;
            TextAsset text = Resources.Load<TextAsset>("Locations");
            locations = text == null ? new List<LocationData>()
                                     : JsonUtility.FromJson<LocationList>(text.text).locations;
        }

        /// <summary>
        /// Maps a two-letter country code to a language label. Any code not listed gets the generic
        /// fallback.
        /// </summary>
        private static string Language(LocationData l)
        {
            switch (l.country)
            {
                case "GB": case "US": case "AU": case "NZ": case "IE": return "English";
                case "PH": return "Filipino / English";
                case "SG": return "English / Mandarin";
                case "JP": return "Japanese";
                case "CN": return "Mandarin";
                case "IN": return "Hindi / English";
                case "FR": return "French";
                case "DE": return "German";
                case "ES": case "MX": case "AR": case "CO": case "CL": return "Spanish";
                case "BR": case "PT": return "Portuguese";
                case "NG": return "English / local language";
                case "ZA": return "English / local language";
                case "AE": return "Arabic / English";
                case "TH": return "Thai";
                case "ID": return "Indonesian";
                case "VN": return "Vietnamese";
                case "IT": return "Italian";
                case "KR": return "Korean";
                case "CA": return "English / French";
            }
            return "Local language / possible shared language";
        }

        /// <summary>
        /// The random seed combines the state seed with nextId * 137, so the same simulation state
        /// reproduces the same draws.
        /// </summary>
        public static List<Person> Generate(IslandSimulation sim, Incident incident, int scenario)
        {
            Load();
            List<Person> group = sim.Prepare(scenario, incident.survivors);
            System.Random r = new System.Random(sim.state.seed + sim.state.nextId * 137);
            bool boat = scenario == 4;
            for (int i = 0; i < group.Count; i++)
            {
                Person p = group[i];
                double draw = r.NextDouble();
                // Non-boat: a draw under .45 gives origin (45%), under .80 gives destination
                // (35%), otherwise a random location (20%). Boat (scenario 4): 80% origin, 15%
                // destination, 5% random.
                LocationData home = draw < (boat ? .80 : .45) ? incident.origin
                    : draw < (boat ? .95 : .80) ? incident.destination
                    : locations[r.Next(locations.Count)];
                p.homeCountry = home.countryName;
                p.homeRegion = home.continent;
                p.language = Language(home);
                string[] pool = Names.ContainsKey(home.continent) ? Names[home.continent] : Names["NA"];
                // The id is appended, so two people who draw the same first name still differ.
                p.name = pool[r.Next(pool.Length)] + " " + p.id;
                // On a boat everyone is crew. Otherwise only indices below incident.crew can be
                // crew, each with a 35% chance.
                p.travelRole = boat ? "Crew" : (i < incident.crew && r.NextDouble() < .35 ? "Crew" : "Passenger");
                int bracket = r.Next(100);
                // Upper bounds of Next are exclusive. The non-boat brackets are 18% aged 18–25,
                // 47% aged 26–49, 25% aged 50–65 and 10% aged 66–80. Boat ages are 21–65.
                p.age = boat ? r.Next(21, 66) : bracket < 18 ? r.Next(18, 26)
                      : bracket < 65 ? r.Next(26, 50) : bracket < 90 ? r.Next(50, 66) : r.Next(66, 81);
                // A career whose minimum age is above the redrawn age is replaced with Student.
                if (p.age < ProfileCatalog.CareerMinimum(p.career)) p.career = "Student";
                if (p.travelRole == "Crew")
                {
                    // Scenario 4 gives Fisher, and every other scenario gives Sailor.
                    p.career = scenario == 0 ? "Sailor" : scenario == 4 ? "Fisher" : "Sailor";
                    Person.Set(p.skills, "Navigation", r.Next(45, 86));
                }
                // The education must appear in ProfileCatalog.Educations, because its index
                // selects the finishing age; one not finished by the redrawn age becomes Secondary.
                if (p.age < ProfileCatalog.EducationAges[Array.IndexOf(ProfileCatalog.Educations, p.education)]) p.education = "Secondary";
                int eduAge = ProfileCatalog.EducationAges[Array.IndexOf(ProfileCatalog.Educations, p.education)];
                // Experience is capped at the years since the later of the education finishing age
                // and the career minimum, and never goes below 0. Example: age 30, education age
                // 22, career minimum 18 allows at most 8 years.
                p.experienceYears = Math.Min(p.experienceYears,
                    Math.Max(0, p.age - Math.Max(eduAge, ProfileCatalog.CareerMinimum(p.career))));
                // Someone under 24 cannot keep a parent household, so children and dependents are
                // cleared with it.
                if (p.age < 24 && p.household.Contains("parent"))
                {
                    p.household = "Shared household"; p.children = 0; p.dependents = 0;
                }
            }
            // A deliberate rare legal-care relationship without inventing a parent.
            if (group.Count >= 3 && !boat && incident.passengers > 0 && r.NextDouble() < .45)
            {
                Person adult = group[0], kid = group[2];
                adult.age = Math.Max(35, adult.age);
                kid.age = r.Next(6, 17); kid.career = "Student"; kid.education = kid.age < 16 ? "Primary" : "Secondary";
                kid.experienceYears = 0;
                kid.homeCountry = adult.homeCountry; kid.homeRegion = adult.homeRegion; kid.language = adult.language;
                kid.household = "Extended family";
                kid.familyStatus = "Single"; kid.dependents = kid.children = 0;
                adult.children = Math.Max(1, adult.children); adult.dependents = Math.Max(1, adult.dependents);
                adult.household = "Single-parent family"; adult.familyStatus = "Single";
                // The child's strength is scaled to 55% and clamped to 10..55, and every skill is
                // capped at 25.
                Person.Set(kid.traits, "Strength", Mathf.Clamp(kid.Trait("Strength") * .55f, 10, 55));
                foreach (string name in ProfileCatalog.SkillNames)
                    Person.Set(kid.skills, name, Math.Min(kid.Skill(name), 25));
                // The bond is set from both sides, so each person sees the other with the matching
                // family label.
                adult.BondWith(kid).family = "Parent";
                kid.BondWith(adult).family = "Child";
            }
            PopulateManifest(incident, group, r);
            return group;
        }

        /// <summary>
        /// Rebuilds the manifest from scratch: all survivors first, then n confirmed dead and then
        /// m missing. The first n lost entries are the dead.
        /// </summary>
        private static void PopulateManifest(Incident incident, List<Person> group, System.Random r)
        {
            incident.manifest.Clear();
            foreach (Person p in group)
                incident.manifest.Add(new ManifestRecord
                {
                    survivorId = p.id, name = p.name, age = p.age, role = p.travelRole, fate = "Reached island"
                });
            int n = incident.deaths, m = incident.missing;
            for (int i = 0; i < n + m; i++)
            {
                string fate = i < n ? "Confirmed dead" : "Missing — fate unknown";
                // Each lost traveler has a 22% chance of being tied to a random survivor. The tie
                // only applies if that survivor has fewer than three losses.
                Person bereaved = group.Count > 0 && r.NextDouble() < .22 ? group[r.Next(group.Count)] : null;
                string relation = "";
                string person = "Traveler " + (i + 1);
                int age = r.Next(18, 81);
                if (bereaved != null && bereaved.losses.Count < 3)
                {
                    // A parent is only possible when the bereaved person is under 60 and has fewer
                    // than two parent losses, and then only with a 50% chance.
                    bool parent = bereaved.age < 60 && bereaved.losses.Count(x => x.relationship == "Parent") < 2
                        && r.NextDouble() < .5;
                    relation = parent ? "Parent" : "Sibling";
                    // A parent's age is the bereaved age plus 18–34, capped at 90. A sibling's age
                    // is within ±8 of the bereaved age, clamped to 6..90.
                    age = parent ? Math.Min(90, bereaved.age + r.Next(18, 35)) : Mathf.Clamp(bereaved.age + r.Next(-8, 9), 6, 90);
                    person = (Names.ContainsKey(bereaved.homeRegion) ? Names[bereaved.homeRegion] : Names["NA"])[r.Next(10)] + " ("
                        + relation.ToLower() + " of " + bereaved.name + ")";
                    bereaved.losses.Add(new Loss { name = person, relationship = relation, age = age, fate = fate });
                    // Base grief is 18 for a death and 12 for a missing person, scaled by 0.6 +
                    // Attachment * 0.008. With Attachment 50 and a death, grief rises by 18,
                    // stress by 10.8 and morale falls by 9.
                    float load = (fate == "Confirmed dead" ? 18 : 12) * (0.6f + bereaved.Trait("Attachment") * .008f);
                    Person.Set(bereaved.conditions, "Grief", bereaved.Condition("Grief") + load);
                    bereaved.Change("Stress", load * .6f); bereaved.Change("Morale", -load * .5f);
                }
                incident.manifest.Add(new ManifestRecord { name = person, age = age, role = "Passenger", fate = fate });
            }
            // Every manifest role and survivor's role is reset to Passenger here, so crew are
            // chosen again below, whatever Generate assigned.
            foreach (var row in incident.manifest) row.role = "Passenger";
            foreach (Person p in group) p.travelRole = "Passenger";
            // Ordering by a fresh random key shuffles the adults before crew are taken.
            List<ManifestRecord> adults = incident.manifest.Where(x => x.age >= 18).OrderBy(x => r.Next()).ToList();
            // If there are too few adults, children are promoted in manifest order (survivors come
            // first). Each one is set to age 25 on the manifest and on the person, and given
            // Secondary education.
            if (adults.Count < incident.crew)
                foreach (var child in incident.manifest.Where(x => x.age < 18).Take(incident.crew - adults.Count))
                {
                    child.age = 25;
                    var person = group.Find(x => x.id == child.survivorId);
                    if (person != null) { person.age = 25; person.education = "Secondary"; }
                    adults.Add(child);
                }
            foreach (var crew in adults.Take(incident.crew))
            {
                crew.role = "Crew";
                var person = group.Find(x => x.id == crew.survivorId);
                if (person != null)
                {
                    person.travelRole = "Crew";
                    // Plane crews get Pilot at age 21 or over and Cabin crew otherwise. Fishing
                    // boat accidents give Fisher, and every other transport gives Sailor.
                    // Experience is then capped at age minus 21.
                    person.career = incident.transport == "Plane crash"
                        ? (person.age >= 21 ? "Pilot" : "Cabin crew")
                        : incident.transport == "Fishing boat accident" ? "Fisher" : "Sailor";
                    person.experienceYears = Math.Min(person.experienceYears, Math.Max(0, person.age - 21));
                }
            }
        }

        /// <summary>
        /// Returns the first failing message, or null when valid. Example: 8 passengers and 2 crew
        /// (10 aboard), capacity 12, 7 survivors, 2 dead and 1 missing passes if room is at least
        /// 7.
        /// </summary>
        public static string Validate(Incident e, int room)
        {
            if (e.origin == null || e.destination == null) return "Choose both departure and intended destination.";
            if (e.origin.code == e.destination.code) return "Departure and destination must differ.";
            int total = e.passengers + e.crew;
            if (e.capacity < 1 || e.capacity > 1000 || total < 1 || total > e.capacity)
                return "Aboard must be between one and the transport's capacity (maximum 1,000).";
            if (e.passengers < 0 || e.crew < 0 || e.survivors < 1 || e.survivors > room ||
                e.deaths < 0 || e.missing < 0) return "Check the survivor, crew and outcome counts.";
            if (e.survivors + e.deaths + e.missing != total)
                return "Island survivors + confirmed deaths + missing must equal everyone aboard.";
            return null;
        }
    }
}
