using System.Collections.Generic;
using System.Linq;

namespace TelneMex {
/// <summary>
/// Family names by home region, kept like the given-name pools in SurvivorGroups: unknown regions
/// fall back to the NA pool. A full name is the given name followed by the family name.
/// </summary>
public static class SurvivorNames {
 static readonly Dictionary<string,string[]> Surnames=new(){["EU"]=new[]{"Smith","Martin","Garcia","Rossi","Müller","Novak","Dubois","Kowalski"},["AS"]=new[]{"Sharma","Wang","Kim","Tanaka","Nguyen","Santoso","Chen","Patel"},["AF"]=new[]{"Mensah","Okafor","Diallo","Mwangi","Haddad","Abebe","Nkosi","Traoré"},["NA"]=new[]{"Smith","Johnson","Garcia","Brown","Williams","Martin","Lopez","Davis"},["SA"]=new[]{"Silva","Rodríguez","Gómez","Pereira","Fernández","Costa","Rojas","Torres"},["OC"]=new[]{"Wilson","Taylor","Ngata","Thompson","Anderson","Walker","Tuilagi","Campbell"}};
 public static string Surname(Person p,System.Random r){var pool=Surnames.ContainsKey(p.homeRegion)?Surnames[p.homeRegion]:Surnames["NA"];return pool[r.Next(pool.Length)];}
 public static string Full(Person p)=>string.IsNullOrEmpty(p.familyName)?p.givenName:p.givenName+" "+p.familyName;
 /// <summary>
 /// Saves from before family names hold only a display name such as "Alex 12". Its first word
 /// becomes the given name and the family name is drawn from the state seed and the person's id,
 /// so a person gets the same name on the island, off it and in the manifest, on every load.
 /// People who already have a family name keep their names as they are.
 /// </summary>
 public static void Normalize(SurvivorState state){
  bool Fix(Person p){if(p==null||!string.IsNullOrEmpty(p.familyName))return false;if(string.IsNullOrEmpty(p.givenName))p.givenName=(p.name??"").Split(' ')[0];p.familyName=Surname(p,new System.Random(state.seed^(p.id*7919)));p.name=Full(p);return true;}
  foreach(var p in state.people.Concat(state.offIslandPeople??new List<Person>()))Fix(p);
  foreach(var m in state.incidents.SelectMany(i=>i.manifest))if(Fix(m.profile))m.name=m.profile.name;
 }
}
}
