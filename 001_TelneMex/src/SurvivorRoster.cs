/*
 * Sorts survivors into named roster groups according to a numeric mode, and formats one display
 * line per person. Groups first filters people by an optional predicate and a search string. In
 * the family mode it links relatives with a union-find over id roots. Every mode then builds a key
 * and a display name for each person and collects people under shared keys. SurvivorHit holds a
 * person id on a Unity object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public static class SurvivorRoster
    {
        /// <summary>
        /// The mode values that Groups tests match these indexes: 1 is family, 2 arrival, 3 age, 4
        /// care, 5 alliances, 6 ID order and 7 camps. Any other value leaves everyone in the single
        /// "all" group.
        /// </summary>
        public static readonly string[] Modes = { "All", "Family groups", "Arrival groups", "Age groups", "Care and needs", "Alliances", "ID order", "Camps & compounds", "Structures & items" };

        public static List<RosterGroup> Groups(SurvivorEngine engine, int mode, string search = "", Func<Person, bool> include = null, Func<CampGroup, bool> includeCamp = null)
        {
            var all = engine.state.people;
            // Search is a case-insensitive substring match over name, gender, age, activity and
            // career joined by spaces, and a blank search keeps everyone. Living people sort
            // before dead ones, then by name.
            var people = all.Where(p => (include == null || include(p)) && (string.IsNullOrWhiteSpace(search) || (p.name + " " + p.gender + " " + p.age + " " + p.activity + " " + p.career).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)).OrderBy(p => p.dead).ThenBy(p => p.name).ToArray();
            // ID order drops the living-first sort, but everyone still lands in one group.
            if (mode == 6) people = people.OrderBy(p => p.id).ToArray();
            var groups = new Dictionary<string, RosterGroup>();
            var familyRoots = new Dictionary<int, int>();
            Func<int, int> root = null;
            // Finds the root of an id's family, registering unseen ids as their own root and
            // compressing the path on the way back.
            root = id => { if (!familyRoots.ContainsKey(id)) familyRoots[id] = id; if (familyRoots[id] != id) familyRoots[id] = root(familyRoots[id]); return familyRoots[id]; };
            if (mode == 1)
            {
                // Links relatives among island, off-island and incident manifest profiles, keeping
                // the first profile for each id. Ties that pass through people who are not on the
                // island can therefore still join island relatives.
                foreach (var p in new[] { all, engine.state.offIslandPeople, engine.state.incidents.SelectMany(e => e.manifest).Select(m => m.profile) }.SelectMany(x => x).Where(p => p != null).GroupBy(p => p.id).Select(g => g.First()).ToArray())
                    foreach (var b in p.relationships.Where(b => !string.IsNullOrEmpty(b.family)))
                    {
                        var a = root(p.id); var c = root(b.other);
                        // The larger root points at the smaller one, so each family's root is its
                        // lowest id. For example, 5→3 and then 3→2 gives root(5) = 2.
                        familyRoots[Math.Max(a, c)] = Math.Min(a, c);
                    }
            }
            // Camps are created before any people are placed, so a camp that passes the filter
            // still appears with no one in it.
            if (mode == 7)
                foreach (var c in engine.Camps().Where(c => includeCamp == null || includeCamp(c)))
                    groups["camp-" + c.id] = new RosterGroup { key = "camp-" + c.id, name = c.name };
            foreach (var p in people)
            {
                var key = "all"; var name = "All island survivors";
                // In care mode the checks run in order. Dead comes first; then health below 35,
                // hydration below 20 or nutrition below 15 counts as urgent. For example, health
                // 50 with hydration 10 is "Urgent needs".
                if (mode == 1)
                {
                    bool family = p.relationships.Any(b => !string.IsNullOrEmpty(b.family));
                    key = family ? "family-" + root(p.id) : "no-family";
                    // The family is named after an adult if one is present, otherwise after the
                    // member with the lowest id. Only island people are considered.
                    var senior = all.Where(q => root(q.id) == root(p.id)).OrderByDescending(q => q.age >= 18).ThenBy(q => q.id).FirstOrDefault() ?? p;
                    name = family ? (string.IsNullOrEmpty(senior.familyName) ? senior.name + "'s family" : senior.familyName + " family") : "No recorded family ties";
                }
                else if (mode == 2)
                { key = "arrival-" + p.group; var e = engine.state.incidents.Find(x => x.id == p.group); name = e == null ? "Arrival group " + p.group : e.transport + " · group " + p.group; }
                else if (mode == 3)
                { name = AgeRules.Band(p.age); key = "age-" + name; }
                else if (mode == 4)
                { name = p.dead ? "Deceased" : p.health < 35 || p.hydration < 20 || p.nutrition < 15 ? "Urgent needs" : p.development.adultDependence > 40 && p.development.temporaryCaregiver == 0 && !p.relationships.Any(b => b.family == "Parent" && engine.Fate(b.other) == "On island") ? "Needs a caregiver" : p.development.temporaryCaregiver > 0 ? "Receiving support" : "Managing for now"; key = name; }
                else if (mode == 5)
                { var a = engine.state.alliances?.FirstOrDefault(x => x.members.Contains(p.id)); key = a == null ? "unaffiliated" : "alliance-" + a.id; name = a == null ? "Unaffiliated" : a.name; }
                if (mode == 7)
                {
                    // Residence is checked in every allowed camp before presence, so someone who
                    // lives in one camp and is visiting another is grouped under their home camp.
                    var camp = engine.Camps().Where(c => includeCamp == null || includeCamp(c)).FirstOrDefault(c => engine.CampResidents(c).Any(q => q.id == p.id)) ?? engine.Camps().Where(c => includeCamp == null || includeCamp(c)).FirstOrDefault(c => engine.CampPresent(c).Any(q => q.id == p.id));
                    key = camp == null ? "outside-camps" : "camp-" + camp.id;
                    name = camp == null ? "Away from camps" : camp.name;
                }
                // People are added in the order of the sorted array, so that order holds within
                // each group.
                if (!groups.ContainsKey(key)) groups[key] = new RosterGroup { key = key, name = name }; groups[key].people.Add(p);
            }
            // "no-family" and "unaffiliated" sort last, and all other groups sort by name.
            return groups.Values.OrderBy(g => g.key == "no-family" || g.key == "unaffiliated").ThenBy(g => g.name).ToList();
        }
        /// <summary>
        /// Produces text such as "#12 · name · gender · 34 yr", with the activity, or "Deceased",
        /// on a second line.
        /// </summary>
        public static string Row(Person p, bool showId = false)
        {
            return (showId ? "#" + p.id + " · " : "") + p.name + " · " + p.gender + " · " + p.age + " yr\n" + (p.dead ? "Deceased" : p.activity);
        }
    }
    public class SurvivorHit : MonoBehaviour
    {
        public int personId;
    }
}
