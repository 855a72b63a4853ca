/*
 * Turns a validated stranding plan into a reproducible group of survivors. Generate seeds one
 * random source from the state and builds a profile for every seat aboard. Each profile is shaped
 * by Coherent and filed in the incident manifest with a fate taken from one shuffled order, and
 * only seats that reached the island join the returned people. Adults are then paired with child
 * companions, and absent partners and children who stay ashore are added. Finally AgeRules
 * allocates outcomes, and each survivor gets losses for relatives who did not arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex {
/// <summary>
/// With origin and destination set, the defaults pass Validate for method 0 while at most 116
/// people already exist.
/// </summary>
[Serializable] public class StrandingPlan{public int scenario,min=1,max=4,capacity=180,aboard=100,crew=6,deaths;public LocationData origin,destination;}
public class StrandingDefinition{public int max,minAge,maxAge;public bool families;public string people;public StrandingDefinition(int count,int youngest,int oldest,bool family,string label){max=count;minAge=youngest;maxAge=oldest;families=family;people=label;}}
public class GeneratedGroup{public Incident incident;public List<Person> people=new(),offIslandPeople=new();public int nextId;}
public static class SurvivorGroups {
 public const int PopulationLimit=120;
 /// <summary>
 /// Indexed by plan.scenario, which also selects ProfileCatalog.Scenarios and the special cases in
 /// Generate (0 pilot, 4 fishing crew, 6 divers). Every minimum age is 18, so minors appear only
 /// through family pairing.
 /// </summary>
 public static readonly StrandingDefinition[] Methods={new StrandingDefinition(80,18,85,true,"Passengers and adult flight crew"),new StrandingDefinition(120,18,85,true,"Passengers and adult ship crew"),new StrandingDefinition(30,18,85,true,"Evacuees from a passenger vessel"),new StrandingDefinition(12,18,80,true,"Leisure sailors; possible family trip"),new StrandingDefinition(12,18,70,false,"Adult fishing crew"),new StrandingDefinition(10,18,70,false,"Adult sea-kayaking party"),new StrandingDefinition(12,18,65,false,"Adult recreational dive party"),new StrandingDefinition(6,18,80,false,"Adults washed from a vessel"),new StrandingDefinition(30,18,80,true,"Abandoned travelers; possible relatives"),new StrandingDefinition(40,18,80,true,"Prepared migrants; possible families")};
 /// <summary>
 /// Each pool lists four male names then four female ones; Name adds 4 for females.
 /// </summary>
 static readonly Dictionary<string,string[]> Names=new(){["EU"]=new[]{"Luca","Daniel","Tomas","Amir","Sofia","Marta","Eva","Leila"},["AS"]=new[]{"Arjun","Kai","Min","Aditya","Priya","Mei","Hana","Sari"},["AF"]=new[]{"Kofi","Tariq","Yusuf","Daniel","Amina","Nia","Zainab","Amara"},["NA"]=new[]{"James","Luis","Daniel","Noah","Maya","Elena","Sofia","Avery"},["SA"]=new[]{"Mateo","Lucas","Diego","Rafael","Ana","Camila","Isabel","Valentina"},["OC"]=new[]{"Oliver","Noah","Ari","Leo","Amelia","Isla","Leilani","Grace"}};
 /// <summary>
 /// Four uniform draws minus 2 give a rough bell from -2 to 2. With mean 50 and spread 32 the raw
 /// range is -14 to 114, clamped to 3 to 97.
 /// </summary>
 static float Normal(System.Random r,float mean,float spread)=>Mathf.Clamp(mean+(float)(r.NextDouble()+r.NextDouble()+r.NextDouble()+r.NextDouble()-2)*spread,3,97);
 /// <summary>
 /// Returns null when the plan is usable, otherwise a message for the player; Generate throws
 /// ArgumentException with it.
 /// </summary>
 public static string Validate(StrandingPlan p,int existing){
  if(p.scenario<0||p.scenario>=Methods.Length)return "Choose a stranding method.";
  var m=Methods[p.scenario];
  if(p.origin==null||p.destination==null)return "Choose departure and intended destination.";
  if(p.min<1||p.max<p.min||p.max>m.max||existing+p.max>PopulationLimit)return "Choose a survivor range within the method and remaining prototype limit.";
  if(p.capacity<1||p.capacity>1000||p.aboard<p.max||p.aboard>p.capacity)return "Aboard must fit capacity and the survivor maximum (capacity limit 1,000).";
  if(p.scenario==4&&p.crew!=p.aboard)return "Fishing groups are working crews; set crew equal to people aboard.";
  // Deaths are capped at aboard minus max, so the missing count (aboard - survivors - deaths)
  // stays non-negative for any survivor count drawn; with 100 aboard and max 4, at most 96 deaths.
  if(p.crew<0||p.crew>p.aboard||p.deaths<0||p.deaths>p.aboard-p.max)return "Check crew and confirmed deaths; outcomes must fit the entire survivor range.";
  return null;
 }
 static string Language(string c)=>c switch{"US"or"GB"or"AU"or"NZ"or"IE"=>"English","CA"=>"English / French","FR"=>"French","DE"=>"German","JP"=>"Japanese","CN"=>"Mandarin","IN"=>"Hindi / English","BR"or"PT"=>"Portuguese","ES"or"MX"or"AR"or"CL"or"CO"=>"Spanish","IT"=>"Italian","ID"=>"Indonesian","KR"=>"Korean","TH"=>"Thai",_=>"Regional language; proficiency not yet modeled"};
 /// <summary>
 /// Regions without a pool use the NA names, and SurvivorNames builds the surname, so sex and home
 /// region must be set first.
 /// </summary>
 static string Name(System.Random r,Person p){var pool=Names.ContainsKey(p.homeRegion)?Names[p.homeRegion]:Names["NA"];p.givenName=pool[(p.sex=="Female"?4:0)+r.Next(4)];p.familyName=SurvivorNames.Surname(p,r);return SurvivorNames.Full(p);}
 /// <summary>
 /// Reconciles a profile with its age and is rerun whenever age changes. Minors get school roles,
 /// no dependents, skills capped at 1.5 times age and Strength at 3 times age, so a 10-year-old
 /// holds at most 15 and 30. Adults retire at 67 keeping the old career, and fall back to Student
 /// below the career's minimum age.
 /// </summary>
 static void Coherent(Person p,System.Random r){
  if(p.age<18){p.career="Student";p.education=p.age<16?"Primary":"Secondary";p.dependents=p.children=p.experienceYears=0;p.familyStatus="Single";p.household="Extended family";p.orientation="Unspecified";foreach(var k in ProfileCatalog.SkillNames)Person.Set(p.skills,k,Math.Min(p.Skill(k),p.age*1.5f));Person.Set(p.traits,"Strength",Math.Min(p.Trait("Strength"),p.age*3));}
  else{
   if(p.age>=67){p.previousCareer=p.career;p.career="Retired";}
   if(p.age<ProfileCatalog.CareerMinimum(p.career))p.career="Student";
   // Education is lowered to what the age allows; experience cannot exceed adult working life.
   var educationIndex=Array.IndexOf(ProfileCatalog.Educations,p.education);
   while(educationIndex>0&&p.age<ProfileCatalog.EducationAges[educationIndex])educationIndex--;
   p.education=ProfileCatalog.Educations[educationIndex];
   // Experience fits the years since the later of career minimum and education age: age 25 with
   // minimum 18 and education age 22 allows at most 3.
   p.experienceYears=Math.Min(p.experienceYears,Math.Max(0,p.age-Math.Max(ProfileCatalog.CareerMinimum(p.career),ProfileCatalog.EducationAges[educationIndex])));
   if(p.household.Contains("parent")&&p.children==0)p.household="Shared household";
  }
  bool female=p.sex=="Female";
  string[] profileModels=p.age>=67?new[]{female?"Grandma":"Grandpa"}:p.age<18?new[]{female?"GamerGirl":"Jock"}:(female?new[]{"HipsterGirl","SummerGirl","GamerGirl"}:new[]{"HipsterGuy","Tourist","ShopKeeper","Jock"});
  p.modelKey="Synty/Characters/SK_Character_"+profileModels[r.Next(profileModels.Length)];
  if(p.age>=18&&p.age<67&&r.NextDouble()<.35)p.modelKey="SurvivorModels/ModernCivilian_"+(female?(new[]{1,2,3,5})[r.Next(4)]:(new[]{4,6})[r.Next(2)]).ToString("00");
  if(p.age>=18&&p.age<65&&r.NextDouble()<.2&&p.sex=="Male"&&p.career=="Nurse")p.modelKey="Synty/Characters/SK_Character_Paramedic";
  p.palette=r.Next(3);
  // Minors grow linearly from 1.15 at age 6 to 1.72 at 18, and Mathf.Lerp clamps so younger
  // children stay at 1.15. Adults vary up to 0.11 either side of the sex mean.
  p.bodyHeight=p.age<18?Mathf.Lerp(1.15f,1.72f,(p.age-6)/12f):((female?1.63f:1.76f)+(float)(r.NextDouble()-.5)*.22f);
  p.bodyWidth=.88f+(float)r.NextDouble()*.26f;
  // Checked in order: sketch when Creativity beats both Attention and Empathy by more than 4,
  // notes when Attention beats Empathy by more than 4, mixed above 65 Creativity.
  p.journalVoice=p.Trait("Creativity")>Mathf.Max(p.Trait("Attention"),p.Trait("Empathy"))+4?"sketch":p.Trait("Attention")>p.Trait("Empathy")+4?"notes":p.Trait("Creativity")>65?"mixed":"narrative";
 }
 public static GeneratedGroup Generate(StrandingPlan plan,SurvivorState state,int hour){
  var error=Validate(plan,state.people.Count);if(error!=null)throw new ArgumentException(error);
  RoutePopulation.Load();
  // The same state seed, incident number and hour rebuild the same group. The state's counters are
  // read but not advanced here; the returned nextId holds the next free id.
  var r=new System.Random(state.seed+state.nextIncident*8191+hour*13);var m=Methods[plan.scenario];
  int survivors=r.Next(plan.min,plan.max+1);
  var incident=new Incident{id=state.nextIncident,hour=hour,transport=ProfileCatalog.Scenarios[plan.scenario],origin=plan.origin,destination=plan.destination,capacity=plan.capacity,
   passengers=plan.aboard-plan.crew,crew=plan.crew,survivors=survivors,deaths=plan.deaths,missing=plan.aboard-survivors-plan.deaths};
  var g=new GeneratedGroup{incident=incident,nextId=state.nextId};
  // order is a shuffled permutation of seats. Seat n survives when order[n] is below survivors, is
  // confirmed dead when below survivors plus deaths, and is missing otherwise, so the counts match
  // the incident exactly. crewSeats is a separate shuffle whose first crew values mark crew seats.
  int[] order=Enumerable.Range(0,plan.aboard).OrderBy(_=>r.Next()).ToArray();
  int[] crewSeats=Enumerable.Range(0,plan.aboard).OrderBy(_=>r.Next()).Take(plan.crew).ToArray();
  for(int n=0;n<plan.aboard;n++){
   int id=g.nextId++;bool survived=order[n]<survivors;
   var p=ProfileCatalog.Generate(id,plan.scenario,r.Next(),false);
   p.group=incident.id;p.arrivalHour=hour;
   p.age=r.Next(m.minAge,m.maxAge+1);p.food=p.water=p.wood=0;p.shelter=p.fire=p.signal=false;
   p.known=new List<string>{"Shore"};p.travelRole=crewSeats.Contains(n)?"Crew":"Passenger";
   if(p.travelRole=="Passenger"&&p.age>=21&&r.NextDouble()<.12){p.career="Engineer";p.education="Bachelor's";}
   if(plan.scenario==4)p.travelRole="Crew";
   // Home is the origin for 45% of draws (80% for fishing), the destination up to the 0.8 mark,
   // else a random location loaded by RoutePopulation.
   double nat=r.NextDouble();var loc=nat<(plan.scenario==4?.8:.45)?plan.origin:nat<.8?plan.destination:RoutePopulation.locations[r.Next(RoutePopulation.locations.Count)];
   p.homeCountry=loc.countryName;p.homeRegion=loc.continent;p.language=Language(loc.country);
   p.sex=r.NextDouble()<.5?"Male":"Female";p.gender=p.sex=="Male"?"Man":"Woman";if(r.NextDouble()<.025)p.gender="Nonbinary";
   double o=r.NextDouble();p.orientation=o<.84?"Heterosexual":o<.89?"Gay / lesbian":o<.96?"Bisexual":o<.975?"Asexual":o<.985?"Pansexual":o<.995?"Questioning":"Unspecified";
   // Every entry after the first in each trait group gets a bell draw. Impulsiveness and Emotional
   // stability then derive from Caution and Resilience with jitter that is not clamped here.
   foreach(var family in ProfileCatalog.TraitGroups)foreach(var trait in family.Skip(1))Person.Set(p.traits,trait,Normal(r,50,32));
   Person.Set(p.traits,"Impulsiveness",100-p.Trait("Caution")+r.Next(-12,13));Person.Set(p.traits,"Emotional stability",p.Trait("Resilience")+r.Next(-15,16));
   // This overwrites the engineer roll above for crew. Crew are at least 23, so experience is 1 or
   // more; for method 0, seat 0 becomes Pilot only if it drew a crew seat.
   if(p.travelRole=="Crew"){p.career=plan.scenario==0?(n==0?"Pilot":"Cabin crew"):plan.scenario==4?"Fisher":"Sailor";p.age=Math.Max(23,p.age);p.education="Vocational";p.experienceYears=r.Next(1,Math.Max(2,p.age-21));Person.Set(p.skills,"Navigation",55+r.Next(30));}
   if(plan.scenario==6){Person.Set(p.traits,"Swimming",65+r.Next(25));p.known.Add("Seawater is not drinking water");}
   else if(p.age>=18&&r.NextDouble()<.95)p.known.Add("Seawater is not drinking water");
   p.name=Name(r,p);p.faith=SurvivorFaith.Generate(p,r);p.cognitiveHealth=AgeRules.GenerateCognition(p.age,r);
   Coherent(p,r);OccupationalSpecialties.Generate(p,r);
   if(survived)g.people.Add(p);
   // Every seat, dead or missing too, keeps its full profile in the manifest for the family and
   // loss steps below.
   incident.manifest.Add(new ManifestRecord{survivorId=id,name=p.name,age=p.age,role=p.travelRole,fate=survived?"Reached island":order[n]<survivors+plan.deaths?"Confirmed dead":"Missing — fate unknown",profile=p});
  }
  // Walks adjacent manifest pairs. When neither is crew, the first is 30 or older and a 28% roll
  // hits, the second becomes the first's child aged 6 to min(17, parent age - 19), so a
  // 30-year-old gets 6 to 11. The child takes the parent's home, language, faith and surname and
  // reruns Coherent. i++ skips it so it can't also be a parent, and each keeps its own fate.
  if(m.families)for(int i=0;i<incident.manifest.Count-1;i++){var a=incident.manifest[i].profile;var b=incident.manifest[i+1].profile;if(a.travelRole=="Crew"||b.travelRole=="Crew"||a.age<30||r.NextDouble()>.28)continue;b.age=r.Next(6,Math.Min(17,a.age-19)+1);b.homeCountry=a.homeCountry;b.homeRegion=a.homeRegion;b.language=a.language;b.faith.tradition=a.faith.tradition;b.faith.denomination=a.faith.denomination;b.name=Name(r,b);b.familyName=a.familyName;b.name=SurvivorNames.Full(b);a.children=Math.Max(1,a.children);a.dependents=Math.Max(1,a.dependents);bool partner=a.familyStatus=="Partnered"||a.familyStatus=="Married"||r.NextDouble()<.5;a.household=partner?"Two-parent family":"Single-parent family";a.familyStatus=partner?"Partnered":"Single";Link(a,b,"Child","Parent");b.cognitiveHealth=new CognitiveHealth();Coherent(b,r);OccupationalSpecialties.Generate(b,r);incident.manifest[i+1].name=b.name;incident.manifest[i+1].age=b.age;i++;}
  // Generate the absent partner of each two-parent minor's parent,
  // then attach every absent child to its named parent.
  foreach(var p in incident.manifest.Select(m=>m.profile).Where(p=>p.age<18).ToArray()){var parentBond=p.relationships.Find(b=>b.family=="Parent");var parent=parentBond==null?null:incident.manifest.Find(m=>m.survivorId==parentBond.other)?.profile;if(parent==null||parent.household!="Two-parent family")continue;int id=g.nextId++;var q=ProfileCatalog.Generate(id,plan.scenario,r.Next(),false);q.age=Math.Max(p.age+20,Math.Min(75,parent.age+r.Next(-5,6)));q.homeCountry=p.homeCountry;q.homeRegion=p.homeRegion;q.language=p.language;bool sameSex=parent.orientation=="Gay / lesbian";q.sex=sameSex?parent.sex:parent.sex=="Male"?"Female":"Male";q.gender=q.sex=="Male"?"Man":"Woman";q.orientation=sameSex?"Gay / lesbian":"Heterosexual";q.name=Name(r,q);if(r.NextDouble()<.7){q.familyName=parent.familyName;q.name=SurvivorNames.Full(q);}q.dependents=q.children=1;q.household="Two-parent family";q.familyStatus="Partnered";q.known.Clear();q.travelRole="Not aboard";q.offIslandStatus="Last known at home — not aboard";q.faith=SurvivorFaith.Generate(q,r);Coherent(q,r);OccupationalSpecialties.Generate(q,r);Link(q,p,"Child","Parent");Link(q,parent,"Partner","Partner");g.offIslandPeople.Add(q);}
  // Adults get new children until their Child bonds match the children count, and ToArray
  // snapshots the list so these children aren't revisited. Ages run 0 to parent age minus 18, so a
  // 40-year-old's child is 0 to 22; under 6 they get zeroed skills instead of Coherent.
  foreach(var p in incident.manifest.Select(m=>m.profile).Concat(g.offIslandPeople).Where(p=>p.age>=18).ToArray()){int have=p.relationships.Count(b=>b.family=="Child");p.children=Math.Max(p.children,have);for(int k=have;k<p.children;k++){int id=g.nextId++;var c=ProfileCatalog.Generate(id,plan.scenario,r.Next(),false);c.age=r.Next(0,Math.Max(1,p.age-17));c.homeCountry=p.homeCountry;c.homeRegion=p.homeRegion;c.language=p.language;c.name=Name(r,c);c.familyName=p.familyName;c.name=SurvivorNames.Full(c);c.dependents=c.children=0;c.household="Extended family";c.familyStatus="Single";c.known.Clear();c.travelRole="Not aboard";c.offIslandStatus="Last known at home — mainland; not aboard";c.cognitiveHealth=AgeRules.GenerateCognition(c.age,r);if(c.age<6){c.career="Student";c.education="Not yet school age";c.experienceYears=0;c.orientation="Unspecified";foreach(var s in c.skills)s.value=0;}else{Coherent(c,r);OccupationalSpecialties.Generate(c,r);}Link(p,c,"Child","Parent");g.offIslandPeople.Add(c);}}
  AgeRules.AllocateOutcomes(g,r);
  // Only manifest relatives who missed the island count; off-island family is not in the manifest.
  // A confirmed death adds 28 Grief and 15 Stress, a missing relative 12 and 10, and either costs
  // 15 Morale.
  foreach(var p in g.people){foreach(var b in p.relationships.ToArray()){var a=incident.manifest.Find(q=>q.survivorId==b.other);if(a!=null&&a.fate!="Reached island"){bool dead=a.fate=="Confirmed dead";p.losses.Add(new Loss{name=a.name,age=a.age,relationship=b.family,fate=a.fate});p.Change("Grief",dead?28:12);p.Change("Stress",dead?15:10);p.Change("Morale",-15);}}p.thoughts.Clear();p.notes.Clear();p.decisions.Clear();p.task=null;}
  return g;
 }
 /// <summary>
 /// ab is how a labels b and ba how b labels a. Both directions start at trust 78 and friendship
 /// 65.
 /// </summary>
 static void Link(Person a,Person b,string ab,string ba){a.BondWith(b).family=ab;b.BondWith(a).family=ba;a.BondWith(b).trust=b.BondWith(a).trust=78;a.BondWith(b).friendship=b.BondWith(a).friendship=65;}
}
[Serializable] public class PersonalBelief{public string key,text,evidence;public float confidence;public int updatedHour;}
[Serializable] public class PersonalGoal{public string key,text,reason,status="Active";public int targetPerson;public float priority,progress;}
[Serializable] public class PersonalMotivation{public string key,text,source;public int targetPerson;public float intensity;}
[Serializable] public class SiteMemory{public int id,hour,foodHour,waterHour,foodSource,waterSource;public float woodSeen,foodSeen,elevationSeen;public bool waterSeen,fireObserved,terrainObserved;public float foodConfidence=.8f,waterConfidence=.8f;}
}
