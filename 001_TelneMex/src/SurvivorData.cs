/*
 * Defines the save model for stranded survivors, plus the lists and rules used to create and check
 * them. IslandSave holds the hour, the people, the events and the incidents. A Person keeps its
 * traits, skills and conditions as key/value Score lists that are read and written through Get and
 * Set. Writes are clamped to 0–100. ProfileCatalog.Generate builds a Person from one seeded random
 * stream, and Validate applies the age, career, education and household rules to an edited Person.
 * SurvivorDecisionChecks.Run sets up a three-person world, changes only value weights, and throws
 * on the first expectation that fails; it logs a marker line when every check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#pragma warning disable CS0414

namespace TelneMex
{
    /// <summary>
    /// Name/value pair used for traits, skills, conditions and value weights. The constructor
    /// stores the value as given; clamping happens only when a value goes through Person.Set.
    /// </summary>
    [Serializable] public class Score { public string key; public float value; public Score(string k, float v) { key = k; value = v; } }
    [Serializable] public class Entry
    {
        public double seconds; public int hour; public string text;
        public string format = "text"; public string sketch = "";
        /// <summary>
        /// Only hour and text come from the constructor. Format starts as "text", sketch starts
        /// empty, and seconds stays 0 unless it is set afterwards.
        /// </summary>
        public Entry(int h, string t) { hour = h; text = t; }
    }
    // Personal relationship model: each person keeps their own view of the other, so it is asymmetric.
    [Serializable] public class Bond
    {
        /// <summary>
        /// Other holds the other person's id, not a reference. lastSeenHour starts at -10000 and
        /// lastSeenSite at -1 until something updates them.
        /// </summary>
        public int other, helpGiven, helpReceived, lastSeenHour = -10000, lastSeenSite = -1;
        public string family = "";
        /// <summary>
        /// These defaults apply only when a Bond is built directly. Person.BondWith replaces the
        /// starting trust with the owner's Trust trait.
        /// </summary>
        public float friendship = 10f, trust = 50f, resentment, gratitude, rivalry;
        public string careRole = "";
    }
    [Serializable] public class Loss { public string name, relationship, fate; public int age; }
    [Serializable] public class LocationData
    {
        public string code;
        public string name, city, country, countryName, continent;
        public double latitude, longitude;
        /// <summary>
        /// Joins city, a middle dot, country and code. For example, city "A", country "B" and code
        /// "C" give "A · B C"; a null field adds nothing.
        /// </summary>
        public override string ToString() { return city + " · " + country + " " + code; }
    }
    [Serializable] public class LocationList { public List<LocationData> locations = new List<LocationData>(); }
    [Serializable] public class ManifestRecord
    {
        public int survivorId;
        public string name, role, fate;
        public int age;
        public Person profile;
    }
    [Serializable] public class Incident
    {
        public int id, hour, capacity, passengers, crew, survivors, deaths, missing;
        public string transport;
        public LocationData origin, destination;
        /// <summary>
        /// True only when passengers plus crew equal capacity exactly. Capacity 3 with 3 passengers
        /// and 0 crew is full, but 2 aboard is not.
        /// </summary>
        public bool Full { get { return passengers + crew == capacity; } }
        public bool bodiesPlaced;
        public bool wreckageGenerated;
        public bool navigationInitialized;
        public bool routeCardPresent;
        public float routeDistanceKm;
        public float journeyProgress;
        public float estimatedJourneyHours;
        public string impactType = "";
        public int wreckSite = -1;
        public List<ManifestRecord> manifest = new List<ManifestRecord>();
    }
    [Serializable] public class TaskData { public string kind, title, reason; public float duration, elapsed; public Vector3 from, to; }
    [Serializable] public class Person
    {
        public int id, group, age = 36, experienceYears, children, dependents;
        public string name = "Survivor", sex = "Unspecified", gender = "Unspecified", orientation = "Unspecified",
            career = "Office worker", education = "Secondary", household = "Lives alone", familyStatus = "Single", previousCareer = "", homeCountry = "Unspecified", homeRegion = "Unspecified", language = "Unspecified", travelRole = "Passenger";
        public float health = 88, hydration = 76, nutrition = 78, energy = 65, food, water, wood;
        public bool dead, salvaged, shelter, signal, fire, scouted;
        public string givenName = "", familyName = "";
        public int raft, fireTries; public string scenario = "Plane crash", activity = "Recovering", reason = "Trying to survive"; public float bodyHeight = 1.75f, bodyWidth = 1f;
        /// <summary>
        /// lastJournal and lastSocial start at -100, well before hour 0.
        /// </summary>
        public int siteId, lastJournal = -100, lastSocial = -100, arrivalHour;
        public bool hasNotebook = true;
        public float expectedRescueHours = 72;
        public Vector3 position;
        public TaskData task;
        /// <summary>
        /// Every new person starts out knowing "Beach", the same place Generate uses as the origin
        /// for their position.
        /// </summary>
        public List<string> known = new List<string> { "Beach" };
        public List<Score> traits = new List<Score>(), skills = new List<Score>(), conditions = new List<Score>();
        public List<Entry> notes = new List<Entry>(), decisions = new List<Entry>(), thoughts = new List<Entry>();
        public List<Bond> relationships = new List<Bond>();
        public List<Loss> losses = new List<Loss>();
        public Vector3 previousPosition, shelterPosition;
        public List<Vector3> route = new List<Vector3>();
        public bool mindInitialized;
        public List<PersonalBelief> beliefs = new List<PersonalBelief>();
        public List<PersonalGoal> goals = new List<PersonalGoal>();
        public List<PersonalMotivation> motivations = new List<PersonalMotivation>();
        public List<SiteMemory> siteMemories = new List<SiteMemory>();
        public List<int> knownSites = new List<int>();
        public string chosenActionKey = "", journalVoice = "narrative", routePurpose = "";
        public int lastBeliefReviewHour = -1;
        public int lastChoiceHour;
        public float stalledTravelSeconds, routeBestDistance = -1;
        public string modelKey;
        public int palette;
        public float shelterQuality = .5f;
        public string careerSpecialty = "Unspecified (older save)", previousSpecialty = "";
        public List<string> qualifications = new List<string>(), hobbies = new List<string>();
        public List<PracticalExperience> practicalExperience = new List<PracticalExperience>();
        public string offIslandStatus;
        public CognitiveHealth cognitiveHealth = new CognitiveHealth();
        public DevelopmentProfile development = new DevelopmentProfile();
        public PersonalValues values = new PersonalValues();
        public List<ConsideredAction> consideredActions = new List<ConsideredAction>();
        public List<Disclosure> disclosures = new List<Disclosure>();
        public double lastGroupTalkSeconds = -10000;
        public string visualAction = "", activeActionKey = "";
        public double visualUntilSeconds;
        public int visualPartner;
        public float actionRemainingSeconds;
        public bool activeMovement;
        public double nextReviewSeconds;
        public FaithProfile faith = new FaithProfile();
        public double lastOpenIdea = -86400, lastUrgentReview = -10000, careWaitStarted = -1;
        public List<ExperimentIdea> ideas = new List<ExperimentIdea>();
        public LivingRoutine routine = new LivingRoutine();
        public HorizonPlan plan = new HorizonPlan();
        public List<int> knownBodies = new List<int>(), knownCaches = new List<int>(), depletedCaches = new List<int>(), knownFires = new List<int>(), knownShelters = new List<int>();
        public List<SupplyItem> gear = new List<SupplyItem>();
        public string departureCargo = "";
        public bool hasTorch, torchLit, resourceArrival;
        public float torchFuelKg, charcoalKg, ashKg, careWaitDistance;
        public LocationTheory locationTheory = new LocationTheory();
        public Vector3 resourceDestination, routeProgressTarget;
        public int shelterStructureId, careWaitPerson;
        public List<AttemptMemory> attemptMemory = new List<AttemptMemory>();

        /// <summary>
        /// Trait and Condition fall back to 50 when the key is absent, but Skill falls back to 0.
        /// An unlisted skill therefore reads as the bottom of the range, while an unlisted trait or
        /// condition reads as the midpoint.
        /// </summary>
        public float Trait(string k) { return Get(traits, k); }
        public float Skill(string k) { return skills.Find(s => s.key == k)?.value ?? 0; }
        public float Condition(string k) { return Get(conditions, k); }
        /// <summary>
        /// List.Find returns the first entry with a matching key, so a later duplicate key is never
        /// read.
        /// </summary>
        public static float Get(List<Score> list, string key) { return list.Find(v => v.key == key)?.value ?? 50; }
        /// <summary>
        /// Updates the first entry with the key, or appends a new one. The value is clamped to
        /// 0–100 either way, so out-of-range input is never stored.
        /// </summary>
        public static void Set(List<Score> list, string key, float value)
        {
            var b = list.Find(x => x.key == key);
            if (b == null) { list.Add(new Score(key, Mathf.Clamp(value, 0, 100))); return; }
            b.value = Mathf.Clamp(value, 0, 100);
        }
        /// <summary>
        /// Adds delta to the current value, starting from 50 if the condition is missing, then
        /// clamps through Set. Change("Stress", 70) on a person with no Stress entry stores 100,
        /// not 120.
        /// </summary>
        public void Change(string key, float delta) { Set(conditions, key, Condition(key) + delta); }
        /// <summary>
        /// Returns this person's own bond toward other, creating and storing it on first use. A new
        /// bond's trust copies this person's Trust trait (50 if absent). The other person's list is
        /// not touched, so each side gets its own bond only when its own BondWith runs.
        /// </summary>
        public Bond BondWith(Person other)
        {
            var b = relationships.Find(x => x.other == other.id);
            if (b == null) { b = new Bond { other = other.id, trust = Trait("Trust") }; relationships.Add(b); }
            return b;
        }
    }
    [Serializable]
    public class IslandSave
    {
        public int hour, version = 1, nextId = 2, seed = 49281;
        public List<Person> people = new List<Person>();
        public List<Entry> events = new List<Entry>();
        public List<Incident> incidents = new List<Incident>();
    }
    public static class ProfileCatalog
    {
        /// <summary>
        /// Each inner array starts with a group heading followed by its traits. Generate starts at
        /// index 1, so headings never become traits and each person gets 35 traits.
        /// </summary>
        public static readonly string[][] TraitGroups = {
            new[] {"Thinking","Intelligence","Memory","Creativity","Practical judgment","Attention","Adaptability"},
            new[] {"Temperament","Aggression","Caution","Curiosity","Resilience","Patience","Impulsiveness","Optimism","Stubbornness","Emotional stability"},
            new[] {"Social behavior","Cooperation","Empathy","Honesty","Trust","Generosity","Sociability"},
            new[] {"Group dynamics","Leadership","Independence","Ambition","Fairness","Conflict resolution"},
            new[] {"Physical ability","Fitness","Strength","Endurance","Dexterity","Swimming"},
            new[] {"Motivations","Desire for rescue","Willingness to leave","Loyalty","Attachment"}
        };
        /// <summary>
        /// Career boosts in Generate apply only to names listed here. "Swimming" is a trait rather
        /// than a skill, so the Sailor boost for it is dropped.
        /// </summary>
        public static readonly string[] SkillNames = {
            "First aid","Fishing","Farming","Construction","Navigation","Cooking","Toolmaking","Foraging","Firecraft","Electrical systems","Electronics","Mechanical repair",
            "Engine maintenance","Aircraft systems","Aircraft operation","Marine systems","Structural design","Software","Chemical processes","Childcare","Elder care"
        };
        public static readonly string[] ConditionNames = {"Stress", "Fear", "Morale", "Injury", "Illness", "Confidence", "Grief", "Loneliness"};
        public static readonly string[] Sexes = {"Male", "Female", "Intersex", "Unspecified"};
        public static readonly string[] Genders = {"Man", "Woman", "Nonbinary", "Unspecified"};
        public static readonly string[] Orientations = {"Heterosexual", "Gay / lesbian", "Bisexual", "Pansexual", "Asexual", "Questioning", "Unspecified"};
        /// <summary>
        /// Generate draws only from the first ten entries, Office worker through Sailor. The last
        /// five appear only through editing, which Validate accepts.
        /// </summary>
        public static readonly string[] Careers = {
            "Office worker", "Teacher", "Nurse", "Carpenter", "Fisher", "Mechanic", "Cook", "Student", "Hiking guide",
            "Sailor", "Unemployed", "Retired", "Pilot", "Cabin crew", "Engineer"
        };
        public static readonly string[] Educations = {"Primary", "Secondary", "Vocational", "Bachelor's", "Master's", "Doctorate"};
        /// <summary>
        /// Parallel to Educations by index: the minimum age for each level. For example, Bachelor's
        /// at index 3 needs age 21.
        /// </summary>
        public static readonly int[] EducationAges = {6, 16, 18, 21, 23, 26};
        public static readonly string[] Households = {"Lives alone", "Partner household", "Single-parent family", "Two-parent family", "Extended family", "Shared household"};
        public static readonly string[] Statuses = {"Single", "Partnered", "Married", "Separated", "Widowed"};
        /// <summary>
        /// Scenario indices 0–9 also index the health, food, water and wood tables in Generate, and
        /// Descriptions follows the same order. These lists must keep the same length and order.
        /// </summary>
        public static readonly string[] Scenarios = {
            "Plane crash","Shipwreck","Lifeboat / life raft","Disabled sailboat","Fishing boat accident","Storm-separated kayakers","Lost divers",
            "Washed overboard","Deliberate castaways","Voluntary settlers"
        };
        public static readonly string[] Descriptions = {
            "Near-shore crash. Scattered wreckage, no provisions.", "Wreck offshore. A little floating cargo reaches shore.",
            "Emergency raft with limited food and water.", "Damaged sailboat with provisions and materials; not seaworthy.",
            "A grounded fishing boat with some provisions and gear.", "Paddlers blown off course. Damaged kayaks; few supplies.",
            "Divers separated from their boat. Almost no land supplies.", "Washed ashore with debris. Exhausted and without provisions.",
            "Abandoned with minimal supplies. No working vessel.", "Prepared settlers with provisions and tools. Transport departs."
        };
        static readonly string[] Names = { "Alex", "Morgan", "Sam", "Jordan", "Riley", "Casey", "Taylor", "Robin", "Jamie", "Avery", "Quinn", "Drew", "Cameron", "Jess", "Charlie", "Blair", "Rowan", "Skyler", "Finley", "Reese" };
        /// <summary>
        /// Builds one person from a single System.Random seeded with seed, where next(a, b)
        /// includes b. All draws come from one stream in a fixed order, so adding, removing or
        /// reordering a next call changes every later value for the same seed. With original set,
        /// the age, career and health draws are skipped and fixed values are used. Scenario must be
        /// 0–9, or the array lookups throw.
        /// </summary>
        public static Person Generate(int id, int scenario, int seed, bool original = false)
        {
            var r = new System.Random(seed); Func<int, int, int> next = (a, b) => r.Next(a, b + 1);
            var person = new Person {
                id = id, name = original ? "Original survivor" : Names[Math.Abs(id - 2) % Names.Length] + " " + id,
                age = original ? 36 : next(18, 75), scenario = Scenarios[scenario]
            };
            person.career = original ? "Office worker" : Careers[next(0, 9)];
            int min = CareerMinimum(person.career);
            // Generated ages start at 18, so only careers with a higher minimum are affected. A
            // 20-year-old Nurse or a 21-year-old Teacher becomes a Student.
            if (person.age < min) person.career = "Student";
            // Teachers get Bachelor's and the five listed trades get Vocational. Everyone else,
            // Students included, gets Secondary.
            person.education = person.career == "Teacher" ? "Bachelor's"
                : new[] { "Nurse", "Carpenter", "Mechanic", "Cook", "Sailor" }.Contains(person.career) ? "Vocational" : "Secondary";
            // Experience has to fit after the later of the career minimum and the education age. A
            // 30-year-old Teacher has 30 - max(22, 21) = 8 years available; a 19-year-old Student
            // has 19 - max(6, 16) = 3.
            int available = Math.Max(0, person.age - Math.Max(CareerMinimum(person.career), EducationAges[Array.IndexOf(Educations, person.education)]));
            person.experienceYears = next(0, available);
            // Only Male or Female is drawn, and gender follows sex. The 1-in-20 Nonbinary draw is
            // made for everyone, so the stream stays in step whatever the result.
            person.sex = Sexes[next(0, 1)]; person.gender = person.sex == "Male" ? "Man" : "Woman"; if (next(0, 19) == 0) person.gender = "Nonbinary";
            person.orientation = Orientations[next(0, Orientations.Length - 1)];
            person.household = Households[next(0, Households.Length - 1)];
            // Contains is case-sensitive here, so "parent" matches only the single-parent and
            // two-parent households, not "Partner household". Anyone under 24 is moved out of
            // those two.
            if (person.age < 24 && person.household.Contains("parent")) person.household = "Shared household";
            // Single-parent households force Single and partner or two-parent households force
            // Partnered. Every other household draws any status from Statuses.
            person.familyStatus = person.household == "Single-parent family" ? "Single" : person.household == "Two-parent family" || person.household == "Partner household" ? "Partnered" : Statuses[next(0, Statuses.Length - 1)];
            // Parent households get 1–3 children, under-24s get none, and others get 0–2.
            // Dependents start equal to children.
            person.children = person.household.Contains("parent") ? next(1, 3) : person.age < 24 ? 0 : next(0, 2);
            person.dependents = person.children;
            foreach (var group in TraitGroups) for (int index = 1; index < group.Length; index++) person.traits.Add(new Score(group[index], next(20, 80)));
            // Impulsiveness is overwritten as the inverse of Caution plus noise, then clamped by
            // Set: Caution 70 gives 30 ± 12, which is 18–42. Emotional stability follows
            // Resilience within ±16 in the same way.
            Person.Set(person.traits, "Impulsiveness", 100 - person.Trait("Caution") + next(-12, 12));
            Person.Set(person.traits, "Emotional stability", person.Trait("Resilience") + next(-16, 16));
            if (original) { Person.Set(person.traits, "Intelligence", 50); Person.Set(person.traits, "Aggression", 35); Person.Set(person.traits, "Cooperation", 60); }
            // Every skill first gets a base of 5–30.
            foreach (var n in SkillNames) person.skills.Add(new Score(n, next(5, 30)));
            // A career skill replaces that base with 40 + 2 per experience year ± 8, clamped to
            // 20–90. Ten years gives 52–68; thirty years gives 100 ± 8, stored as 90. Office
            // workers, Teachers and Students get no boost.
            foreach (var n in person.career == "Nurse" ? new[] { "First aid" } : person.career == "Carpenter" ? new[] { "Construction", "Toolmaking" }
                : person.career == "Fisher" ? new[] { "Fishing", "Navigation" } : person.career == "Mechanic" ? new[] { "Toolmaking" }
                : person.career == "Cook" ? new[] { "Cooking" } : person.career == "Hiking guide" ? new[] { "Foraging", "Navigation", "Firecraft" }
                : person.career == "Sailor" ? new[] { "Navigation", "Swimming" } : new string[0])
                if (SkillNames.Contains(n)) Person.Set(person.skills, n, Mathf.Clamp(40 + person.experienceYears * 2 + next(-8, 8), 20, 90));
            // Illness and Grief start at 0 and the other conditions draw 25–65. The Injury value
            // of 12 is always overwritten further down by 100 - health.
            foreach (var n in ConditionNames) person.conditions.Add(new Score(n, n == "Illness" || n == "Grief" ? 0 : n == "Injury" ? 12 : next(25, 65)));
            // These tables are indexed by scenario in Scenarios order. Scenario 9 starts at health
            // 100 ± 6 (capped at 100) with 5 food, 4 water and 4 wood; scenario 0 starts with none
            // of the three.
            var health = new[] { 76, 82, 87, 94, 88, 85, 83, 73, 90, 100 };
            var food = new[] { 0, 1, 2, 3, 2, 1, 0, 0, 1, 5 };
            var water = new[] { 0, 1, 2, 3, 1, 1, 0, 0, 1, 4 };
            var wood = new[] { 0, 2, 0, 3, 2, 0, 0, 1, 0, 4 };
            person.health = original ? 88 : Mathf.Clamp(health[scenario] + next(-6, 6), 30, 100);
            person.food = food[scenario]; person.water = water[scenario]; person.wood = wood[scenario];
            // Salvaged is true for scenarios 2–9 except 7. Scenario 7 is also the only one that
            // starts with energy 39.
            person.salvaged = scenario >= 2 && scenario != 7;
            person.energy = scenario == 7 ? 39 : 65;
            // Injury mirrors missing health, so health 82 gives Injury 18.
            Person.Set(person.conditions, "Injury", 100 - person.health);
            // Offsets from the "Beach" point in IslandSimulation.Places on a small grid: id 7
            // lands at (6, 0, 3). The offsets repeat every 15 ids, so ids 1 and 16 share a spot.
            person.position = IslandSimulation.Places["Beach"] + new Vector3(id % 5 * 3, 0, id % 3 * 3);
            return person;
        }
        /// <summary>
        /// Retired needs 60 and Student needs 6. Any other string, including an empty
        /// previousCareer, falls through to 18.
        /// </summary>
        public static int CareerMinimum(string c) => c == "Teacher" ? 22 : c == "Engineer" || c == "Nurse" || c == "Hiking guide" || c == "Pilot" ? 21 : c == "Student" ? 6 : c == "Retired" ? 60 : 18;
        /// <summary>
        /// Returns the message of the first rule that fails, or null if every check passes. The
        /// checks must stay in this order, because later ones use the education index found before
        /// them.
        /// </summary>
        public static string Validate(Person p)
        {
            if (p.age < 6 || p.age > 90) return "Age must be 6–90.";
            if (!Careers.Contains(p.career)) return "Choose a career.";
            if (p.age < CareerMinimum(p.career)) return "That career does not fit this age. Use Student for children.";
            int index = Array.IndexOf(Educations, p.education);
            // && binds tighter than ||. This rejects an unknown education, an age below that
            // level's minimum, or anyone under 16 with more than Primary.
            if (index < 0 || p.age < EducationAges[index] || p.age < 16 && p.education != "Primary") return "Education does not fit this age.";
            // Retired people are measured against previousCareer. A 65-year-old Retired former
            // Teacher with a Bachelor's may claim up to 65 - max(22, 21) = 43 years.
            if (p.experienceYears < 0 || p.experienceYears > Math.Max(0, p.age - Math.Max(CareerMinimum(p.career == "Retired" ? p.previousCareer : p.career), EducationAges[index]))) return "Career years exceed the available years after education.";
            if (p.children < 0 || p.children > 10 || p.dependents < 0 || p.dependents > 20) return "Check children and dependent counts.";
            if (p.household.Contains("parent") && p.children < 1) return "A parent household needs at least one child.";
            // Minors must have no children, Single status, and neither a parent nor a partner
            // household.
            if (p.age < 18) {
                if (p.children > 0 || p.familyStatus != "Single" || p.household.Contains("parent") || p.household == "Partner household")
                    return "For minors use Student, Single and an age-appropriate household. Counts mean dependents they support.";
            }
            if (string.IsNullOrWhiteSpace(p.name)) return "Enter a name.";
            return null;
        }
    }

    public static class SurvivorDecisionChecks
    {
        /// <summary>
        /// Throws on the first failed expectation, which ends Run at once. The prefix on the
        /// message marks it as coming from these checks.
        /// </summary>
        static void Assert(bool condition, string reason)
        {
            if (!condition) throw new Exception("Decision check: " + reason);
        }
        /// <summary>
        /// Sets every weight in SurvivorEngine.ValueNames to 0, then applies alternating
        /// name/number pairs, so any value not named stays at 0. Set clamps each weight, and
        /// Convert.ToSingle accepts int literals. Pairs must have an even length, or the value
        /// lookup runs past the array.
        /// </summary>
        static void Weights(Person person, params object[] pairs)
        {
            foreach (var name in SurvivorEngine.ValueNames) Person.Set(person.values.weights, name, 0);
            for (int index = 0; index < pairs.Length; index += 2) Person.Set(person.values.weights, (string)pairs[index], Convert.ToSingle(pairs[index + 1]));
        }
        /// <summary>
        /// Uses a fixed-seed world with a three-person stranding. In order, it checks value-driven
        /// choice, the effect of a tick, dietary exceptions, selective sharing, the distance limit
        /// on sharing, a JSON round trip and typed-number validation. Each stage reuses people
        /// changed by the stage before, so reordering stages changes their inputs.
        /// </summary>
        public static void Run()
        {
            RoutePopulation.Load();
            var world = new LivingWorld(new WorldGenerator(new WorldSettings { seed = "Weighted-decisions", mode = "Tropical" }), null);
            var engine = new SurvivorEngine(world, null);
            var group = SurvivorGroups.Generate(new StrandingPlan { scenario = 9, min = 3, max = 3, capacity = 3, aboard = 3, crew = 0, deaths = 0, origin = RoutePopulation.locations[0], destination = RoutePopulation.locations[1] }, engine.state, world.state.hour);
            engine.Add(group); var faithful = group.people[0]; var anchor = group.people[1]; var affiliate = group.people[2];
            // Makes all three people identical in age, needs, faith practice and food, with only
            // one 2 kg banana lot each. After this, only the value weights set next can explain
            // different choices.
            foreach (var person in group.people) {
                person.age = 35; person.cognitiveHealth = new CognitiveHealth(); person.development.initialized = false;
                person.hydration = 80; person.nutrition = 35; person.energy = 90; person.route.Clear();
                person.faith.tradition = "Christian"; person.faith.observance = person.faith.importance = 100; person.faith.diet = "No religious food restriction"; person.faith.lastPracticeHour = world.state.hour - 48;
                foreach (var lot in world.state.food.Where(f => f.ownerId == person.id)) lot.kg = 0;
                world.state.food.Add(new FoodLot { id = world.state.nextLot++, ownerId = person.id, cellId = person.siteId, hour = world.state.hour, species = "Banana fruit", kg = 2 });
            }
            // Faithful and anchor now differ only in how conviction and self-preservation are
            // weighted. The next two asserts read the first entry from EvaluateChoices for each.
            Weights(faithful, "Religious conviction", 100, "Self-preservation", 20);
            Weights(anchor, "Religious conviction", 5, "Self-preservation", 90);
            Weights(affiliate, "Comfort", 50);
            Assert(engine.EvaluateChoices(faithful)[0].key == "faith", "high conviction should outweigh moderate hunger");
            Assert(engine.EvaluateChoices(anchor)[0].key == "eat", "different values should produce a different action in the same circumstances");
            // One world tick and one engine tick must turn the choices into effects: nutrition has
            // to fall for the person who chose faith and rise for the person who ate.
            world.Tick(); engine.Tick();
            Assert(faithful.chosenActionKey == "faith" && faithful.nutrition < 35, "conviction action must actually postpone eating");
            Assert(anchor.chosenActionKey == "eat" && anchor.nutrition > 35, "food-oriented action must actually consume food");
            Assert(faithful.consideredActions.Count(x => x.selected) == 1, "exactly one chosen action recorded");
            // The faithful person is now starving but well hydrated, with practice overdue again
            // and self-preservation weighted 1. Over one tick they must still choose faith and
            // lose health.
            faithful.nutrition = 0; faithful.hydration = 95; faithful.faith.lastPracticeHour = world.state.hour - 48;
            Weights(faithful, "Religious conviction", 100, "Self-preservation", 1);
            float restingHealth = faithful.health; world.Tick(); engine.Tick();
            Assert(faithful.chosenActionKey == "faith" && faithful.health < restingHealth, "conviction must be able to carry a real survival cost");
            // Marks practice as just done and leaves only 1 kg of cooked fish, which conflicts
            // with a personal vegetarian diet. Only the weights change between the two checks that
            // follow.
            faithful.faith.diet = "Personally vegetarian"; faithful.faith.lastPracticeHour = world.state.hour;
            foreach (var lot in world.state.food.Where(f => f.ownerId == faithful.id)) lot.kg = 0;
            world.state.food.Add(new FoodLot { id = world.state.nextLot++, ownerId = faithful.id, cellId = faithful.siteId, hour = world.state.hour, species = "Coastal fish", preparation = "Cooked", kg = 1 });
            Assert(engine.EvaluateChoices(faithful)[0].key != "eat-exception", "strong personal conviction should reject restricted food");
            Weights(faithful, "Religious conviction", 1, "Self-preservation", 100);
            Assert(engine.EvaluateChoices(faithful)[0].key == "eat-exception", "personal survival value can outweigh the same dietary conflict");
            // Revives all three and moves faithful and anchor to affiliate's position. The chained
            // assignment gives all three the same vector.
            faithful.dead = anchor.dead = affiliate.dead = false;
            faithful.position = anchor.position = affiliate.position;
            faithful.disclosures.Clear(); anchor.disclosures.Clear(); affiliate.disclosures.Clear();
            anchor.siteMemories.Clear(); affiliate.siteMemories.Clear(); anchor.knownSites.Clear(); affiliate.knownSites.Clear();
            faithful.siteMemories.Clear();
            // Uses the last cell as the remembered site, with an observation ten hours old,
            // floored at hour 0.
            int site = world.state.cells.Last().id; int observedHour = Mathf.Max(0, world.state.hour - 10);
            faithful.siteMemories.Add(new SiteMemory { id = site, hour = observedHour, waterHour = observedHour, foodHour = observedHour, waterSeen = true, foodSeen = .1f, waterConfidence = .9f, foodConfidence = .8f, waterSource = faithful.id, foodSource = faithful.id });
            var link = faithful.BondWith(anchor); link.family = ""; link.trust = 60; link.resentment = 0;
            anchor.BondWith(faithful).trust = 80; anchor.hydration = 0; anchor.nutrition = 90;
            // With Security high and community and reciprocity weights low, water must reach
            // anchor but the food fact must not. The refusal must be logged in faithful's own
            // disclosure list.
            Weights(faithful, "Community welfare", 60, "Privacy", 20, "Security", 90, "Reciprocity", 20);
            engine.ShareInformation(faithful, anchor);
            var inferred = anchor.siteMemories.Single(m => m.id == site);
            Assert(inferred.waterSeen && inferred.foodSeen == 0, "sharing water must not leak food at the same site");
            Assert(faithful.disclosures.Any(d => d.other == anchor.id && d.topic == "Food location" && d.outcome == "Withheld"), "withholding must be recorded privately");
            Assert(inferred.waterHour == observedHour && inferred.waterSource == faithful.id && inferred.waterConfidence <= .9f, "reports preserve observation time, source and bounded confidence");
            // Uses the same memory, but the receiver is now a fully trusted child with no food or
            // water, and Family duty is at 100. The food fact must now be passed on.
            var kin = faithful.BondWith(affiliate); kin.family = "Child"; kin.trust = 100; kin.resentment = 0;
            affiliate.BondWith(faithful).trust = 100;
            affiliate.nutrition = affiliate.hydration = 0;
            Weights(faithful, "Community welfare", 90, "Family duty", 100, "Security", 20, "Reciprocity", 20);
            engine.ShareInformation(faithful, affiliate);
            Assert(affiliate.siteMemories.Any(m => m.id == site && m.foodSeen > .05f), "a trusted hungry relative can receive a fact withheld from another person");
            int disclosureCount = faithful.disclosures.Count;
            // After moving affiliate 1000 units away, sharing must add no disclosure record at
            // all.
            affiliate.position += Vector3.right * 1000;
            engine.ShareInformation(faithful, affiliate);
            Assert(faithful.disclosures.Count == disclosureCount, "no remote information transfer");
            // Round-trips the engine state through JsonUtility. The weights for every value name
            // and the whole disclosure log must come back.
            var restored = JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(engine.state));
            Assert(restored.people[0].values.weights.Count == SurvivorEngine.ValueNames.Length && restored.people[0].disclosures.Count == faithful.disclosures.Count, "values and disclosure history survive serialization");
            int parsed;
            // ValidateNumberText returns null on success and an error text otherwise. Parsed keeps
            // the typed number even when the input is out of range, as with 200 and 8.
            Assert(ExplorerApp.ValidateNumberText("2", 1, 80, out parsed) == null && parsed == 2, "first typed digit remains 2");
            Assert(ExplorerApp.ValidateNumberText("20", 1, 80, out parsed) == null && parsed == 20, "completed entry remains 20");
            Assert(ExplorerApp.ValidateNumberText("", 1, 80, out parsed) != null, "blank entry must block preview");
            Assert(ExplorerApp.ValidateNumberText("200", 1, 80, out parsed) != null && parsed == 200, "out-of-range input must report error rather than snap to 80");
            Assert(ExplorerApp.ValidateNumberText("8", 20, 80, out parsed) != null && parsed == 8, "partial input below minimum remains editable");
            UnityEngine.Debug.Log("SURVIVOR_VALUES_SHARING_INPUT_TEST_OK");
        }
    }

    [Serializable]
    public class DevelopmentProfile
    {
        /// <summary>
        /// Run sets this to false for each person after forcing their age to 35.
        /// </summary>
        public bool initialized;
        public int initializedAge;
        public string ageBand;
        public float mobility, injuryVulnerability, illnessVulnerability, recklessness, planningHours, emotionRegulation, adultDependence;
        public int temporaryCaregiver;
        public float separationDistress;
        public string familyContext = "Other family circumstances not recorded";
    }
}
