/*
 * Moves people along their routes, applies movement and age-related hazards, groups nearby camp
 * structures into named settlements, and runs campfires as persistent world structures that are
 * lit, fed, burned, soaked, escaped and recovered, plus escape-raft building. Campfires live in
 * state.structures, and each person's fire flag is recomputed from NearbyFire after lighting,
 * migration and every burn step rather than being set independently. Wood moved between people,
 * fires and construction is mirrored in world.state.ledger so that CheckCampfires can assert
 * conservation. Camp groups are rebuilt at most once per rendered frame unless RefreshCamps clears
 * the cache.
 */
using System;using System.Collections.Generic;using System.IO;using System.Linq;using System.Text;using UnityEngine;
namespace TelneMex{public partial class SurvivorEngine{
/// <summary>
/// Camp ids are this base plus the smallest member structure id, so a group whose lowest structure
/// id is 17 gets id 2000017.
/// </summary>
const int CampIdBase=2000000;
public readonly SurvivorState state;public readonly LivingWorld world;System.Random rng;
void AdvanceMovement(Person p){
// Mobility multiplies the age base by a fitness term and an injury term; for example a base of 1,
// Fitness 50 and Injury 30 gives 1 × 0.8 × 0.8 = 0.64, and Injury of 150 or more gives 0, so the
// person cannot move at all.
float mobility=AgeRules.MobilityBase(p.age)*(0.6f+p.Trait("Fitness")*0.004f)*Mathf.Clamp01(1-p.Condition("Injury")/150);
// The distance budget is 175 × mobility, so 0.64 mobility allows about 112 units this call, taken
// in steps of at most 0.35.
float budget=0.35f*500f*mobility;
int tests=0;
// The loop ends when the route is empty, the budget is spent or 600 passes have run, which caps
// the work even when waypoints are dropped without spending budget.
while(p.route.Count>0&&budget>0&&tests++<600){
  if(FollowDestinationReached(p)){p.route.Clear();break;}
  // Distance to the waypoint is measured on the horizontal XZ plane only, so height differences
  // never hold a waypoint open.
  Vector3 target=p.route[0];float D=Vector2.Distance(new Vector2(p.position.x,p.position.z),new Vector2(target.x,target.z));
  // Reached waypoints are removed without spending budget, letting several close waypoints be
  // skipped in one pass.
  if(D<.01f||ResourceDestinationReached(p)||SharedDestinationReached(p,target,D)){p.route.RemoveAt(0);continue;}
  float s=Mathf.Min(.35f,Mathf.Min(D,budget));
  // Children in this person's temporary care within 40 units record the current hour and the cell
  // nearest the waypoint being walked to, not the caregiver's present position, and this runs on
  // every step.
  foreach(var child in state.people.Where(q=>q.development.temporaryCaregiver==p.id&&Vector3.Distance(q.position,p.position)<40)){var bond=child.BondWith(p);bond.lastSeenHour=world.state.hour;bond.lastSeenSite=world.state.cells.OrderBy(q=>(At(q)-target).sqrMagnitude).First().id;}
  // A refused step ends movement for this call with the route kept, and budget is charged only for
  // steps actually taken.
  if(!TrySpacedStep(p,target,s))break;budget-=s;if(Vector2.Distance(new Vector2(p.position.x,p.position.z),new Vector2(target.x,target.z))<.01f)p.route.RemoveAt(0);
}
// The site is the cell whose position is nearest in full 3D, so height counts here although route
// distances ignore it.
p.siteId=world.state.cells.OrderBy(q=>(At(q)-p.position).sqrMagnitude).First().id;
p.fire=NearbyFire(p,6)!=null;
// Energy cost is charged every call, whether or not the person moved, and scales inversely with
// mobility with a floor of 0.3; mobility 0.64 costs about 2.34 and zero mobility costs 5.
p.energy=Mathf.Max(0,p.energy-1.5f/Mathf.Max(.3f,mobility));Observe(p);
}
void UpdateAgeAndCognition(Person p){EcologyCell e=Cell(p);
// Injury is possible only after moving more than 2 units since the previous position; with slope
// 15 and rain the chance is 0.001 × age factor × 2 × 1.5.
if(Vector3.Distance(p.position,p.previousPosition)>2){float inj=.001f*AgeRules.InjuryFactor(p.age)*(1+e.slope/15)*(world.state.rainMmHour>0?1.5f:1);if(rng.NextDouble()<inj){p.Change("Injury",4);p.health=Mathf.Max(0,p.health-2);Thought(p,"I stumbled and hurt myself while moving over this ground.",true,"horizon");}}
// Illness is risked when unsheltered in cold rain or when nutrition is below 15, either condition
// alone being enough.
if(((!p.shelter&&world.state.temperatureC<12&&world.state.rainMmHour>0)||p.nutrition<15)&&rng.NextDouble()<.001f*AgeRules.IllnessFactor(p.age))p.Change("Illness",3);
// The memory decay and disorientation below apply only to people whose cognitive condition is
// pre-existing.
var c=p.cognitiveHealth;if(!c.PreExisting)return;
// Memories older than 6 hours lose confidence on every call; recall 50 removes 0.002 from food and
// water confidence each time, floored at 0.
foreach(var m in p.siteMemories.Where(m=>world.state.hour-m.hour>6)){float f=(100-c.recall)/100*.004f;m.foodConfidence=Mathf.Max(0,m.foodConfidence-f);m.waterConfidence=Mathf.Max(0,m.waterConfidence-f);}
// Orientation 100 never loses the route, while orientation 0 clears it with a 2.5% chance per
// call.
if(p.route.Count>0&&rng.NextDouble()<(100-c.orientation)/100*.025){p.route.Clear();Thought(p,"I have lost track of where I meant to go. I need to stop and get my bearings.",true,"horizon");}
}
public List<CampGroup> Camps(){
   // Camp membership is derived from saved structures and is queried by the
   // thousands of inspector fields. Recomputing it for every field makes the
   // game appear frozen whilst inspecting, although the camp data is the
   // same. Reuse a result only within the same rendered frame so structure
   // formation is still recalculated promptly.
   if(campCacheFrame==Time.frameCount)return campCache;
   // The frame is stamped before rebuilding, so any Camps call later in the same frame returns
   // this list.
   campCacheFrame=Time.frameCount;
   // Destroyed structures still take part in grouping here; only departed ones are excluded, and
   // destruction matters only when counting cover.
   var built=state.structures.Where(s=>!s.departed&&(s.kind=="Shelter"||s.kind=="Cave"||s.kind=="Storage"||s.kind=="Campfire"||s.kind=="Standing torch"||s.usableCover)).ToArray();
   var remaining=new HashSet<int>(built.Select(s=>s.id));campCache=new List<CampGroup>();
   while(remaining.Count>0){int start=remaining.Min();var q=new Queue<int>();q.Enqueue(start);remaining.Remove(start);var g=new CampGroup{id=CampIdBase+start};
     while(q.Count>0){int id=q.Dequeue();g.structures.Add(id);var s=state.structures.Find(x=>x.id==id);
       // Claiming a structure removes it from the pending set, so every
       // structure within reach of the growing group joins it.
       foreach(var u in built.Where(u=>remaining.Contains(u.id)&&Vector3.Distance(s.position,u.position)<=60).ToArray()){remaining.Remove(u.id);q.Enqueue(u.id);}
     }
     // Cover is counted only among the group's undestroyed structures that provide cover, even
     // though destroyed ones can still link the group together.
     var structures=built.Where(s=>g.structures.Contains(s.id)).ToArray();int covers=structures.Count(s=>ProvidesCover(s)&&!s.destroyed);
     // For example 4 covers gives "Camp", 5 gives "Hamlet" and 0 gives "Temporary site"; the name
     // ends with the lowest member structure id.
     g.classification=covers>=10?"Village":covers>=5?"Hamlet":covers>=2?"Camp":"Temporary site";g.name=g.classification+" "+start.ToString();
     // The centre is the mean member position, and the divisor floor of 1 only guards an empty
     // array.
     g.centre=structures.Aggregate(Vector3.zero,(sum,s)=>sum+s.position)/Mathf.Max(1,structures.Length);
     campCache.Add(g);
   }
   return campCache;
 }
 /// <summary>
 /// Time.frameCount is never negative, so -1 forces the next Camps call to rebuild even within the
 /// current frame.
 /// </summary>
 public void RefreshCamps(){campCacheFrame=-1;}
 /// <summary>
 /// Returns null when no current group has the id.
 /// </summary>
 public CampGroup Camp(int id){return Camps().Find(c=>c.id==id);}
 /// <summary>
 /// Builds a display-only record from the group; it is not added to state.structures.
 /// </summary>
 StructureRecord CampSummary(int id){var c=Camp(id);return c==null?null:new StructureRecord{id=c.id,kind="Camp overview",name=c.name,position=c.centre};}
 /// <summary>
 /// Residents are living people whose shelter structure belongs to the group, wherever they
 /// currently stand.
 /// </summary>
 public List<Person> CampResidents(CampGroup group){return state.people.Where(p=>!p.dead&&p.shelter&&group.structures.Contains(p.shelterStructureId)).ToList();}
 /// <summary>
 /// Present means alive and within 20 units of any member structure, sheltered there or not.
 /// </summary>
 public List<Person> CampPresent(CampGroup group){
  // Residence and location are deliberately separate: a person keeps a
  // household while working elsewhere, but appears around the shared fire
  // only when currently present.
  return state.people.Where(p=>!p.dead&&group.structures.Select(id=>Structure(id)).Any(s=>Vector3.Distance(s.position,p.position)<=20)).ToList();
 }
 #region Campfires and fire controls
 /// <summary>
 /// Runs a self-check against live state: it needs at least two people, changes their wood,
 /// position and death flag and the weather, leaves the changes in place, and throws on the first
 /// failed requirement.
 /// </summary>
 public StructureRecord CheckCampfires(){
   // Each failed requirement throws a plain Exception whose message names the failed rule.
   Action<bool,string> require=(ok,why)=>{if(!ok)throw new Exception("Campfire check: "+why);};
   // Functional camp check: ignition, carried transfer, heat, continued
   // burning, rain extinction, safe recovery, cooking, safety, escape and
   // serialisation. It uses authoritative structure/ledger state only.
   Person a=state.people[0],b=state.people[1];world.state.rainMmHour=0;world.state.windMS=2;a.wood=20;
   // The personal wood ledger is resynchronised to carried wood first, so the conservation check
   // starts from matching totals.
   world.state.ledger.personalWoodKg=state.people.Sum(x=>x.wood);float beforeCarry=a.wood;double beforeLedger=world.state.ledger.burnedKg;
   // Ignition is random, so up to 30 attempts are made; each attempt raises fireTries and with it
   // the success chance.
   bool ignited=false;for(int i=0;i<30&&!ignited;i++)ignited=LightCampfire(a);require(ignited,"ignition with actual fuel");
   var f=NearbyFire(a,6);require(f!=null&&f.kind=="Campfire"&&f.lit,"successful ignition must create a world fire");
   // Wood lost by the carrier must equal wood now in the fire plus wood the ledger counts as
   // burned; every attempt burns 0.1 kg and the successful one also moves up to 1.5 kg into the
   // pit.
   require(Math.Abs(beforeCarry-a.wood-f.woodKg-(world.state.ledger.burnedKg-beforeLedger))<.001,"ignition transfer must conserve wood");
   var origin=f.position;float nearHeat=FireWarmth(a);b.position=f.position+Vector3.right*5;
   // At 5 units warmth is Clamp01((6 − 5) / 5) = 0.2 before fuel scaling, which must be below the
   // near value and above zero.
   require(nearHeat>FireWarmth(b)&&FireWarmth(b)>0,"heat must fall with distance");b.position=f.position+Vector3.right*7;
   // At 7 units NearbyFire finds nothing within 6, so warmth is exactly 0.
   require(FireWarmth(b)==0,"heat must stop outside radius");
   float before=f.woodKg;a.position+=Vector3.right*30;a.dead=true;
   // Half an hour of burning is simulated with the owner 30 units away and marked dead.
   AdvanceCampfires(1800);
   require(f.lit&&f.woodKg<before&&f.position==origin,"fire must persist and burn when owner leaves or dies");require(!a.fire,"remote/dead owner must not carry warmth");
   require(f.ashKg>0&&f.charcoalKg>0,"burning wood must create finite residues");a.dead=false;a.position=f.position-Vector3.forward*2;
   var food=new FoodLot{id=world.state.nextLot++,ownerId=a.id,cellId=a.siteId,species="Hardy grain",kg=.5f};world.state.food.Add(food);
   require(Fuel(a,()=>world.Prepare(food,"Cook"))&&LivingWorld.IsEdible(food),"cooking must use a nearby real fire");
   // Rain of 10 mm/h is at or above the 8 mm/h limit, so even a one-second step puts the fire out.
   world.state.rainMmHour=10;AdvanceCampfires(1);require(!f.lit&&f.woodKg+f.charcoalKg>0,"rain must extinguish and preserve leftover fuel");
   RecoverFireRemains(a,f);
   // The carrier stands 2 units away, inside the 3-unit recovery reach, and the site record must
   // remain after its contents are emptied.
   require(f.woodKg+f.charcoalKg+f.ashKg==0&&a.charcoalKg+a.ashKg>0&&state.structures.Contains(f),"recovery must transfer remains without deleting the site");
   // With moisture 0.1 and 10 kg fallen wood the ground takes 2 kg of burning fuel; moisture 0.9
   // exceeds the 0.45 limit and must refuse ignition.
   var dryCell=Cell(a);dryCell.fuelMoisture=.1f;dryCell.fallenWoodKg=10;dryCell.burningKg=0;world.state.rainMmHour=0;CreateCampfire(a);require(EscapeCampfire(f)&&dryCell.wildfire&&dryCell.burningKg>0,"dry ground can ignite from campfire embers");dryCell.burningKg=0;dryCell.wildfire=false;f.escaped=false;dryCell.fuelMoisture=.9f;require(!EscapeCampfire(f),"wet ground must reject ember ignition");dryCell.fuelMoisture=.25f;
   // A JsonUtility round trip of the whole state must keep the fire's id, lit flag and wood.
   var clone=JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(state));require(clone.structures.Any(s=>s.id==f.id&&s.lit&&s.woodKg==f.woodKg),"campfire state must survive saving");
   require(SmokeSignal(f)>0,"lit fire must produce a smoke signal");ExtinguishCampfire(f,"test extinction");require(SmokeSignal(f)==0,"extinguished fire must not signal");
   CreateCampfire(a);a.chosenActionKey="seek-food";var target=world.state.cells.First(c=>c.id!=a.siteId);Go(a,target,"test resource approach");require(a.resourceArrival&&Vector2.Distance(new Vector2(a.route.Last().x,a.route.Last().z),new Vector2(target.x,target.z))<=3,"resource approach must stay within three metres");
   // The resource arrival test asserts a 2.9-unit offset counts as arrived and 3.1 does not.
   a.route=new List<Vector3>{At(target)};a.resourceDestination=At(target);a.position=At(target)+Vector3.right*2.9f;require(ResourceDestinationReached(a),"nearby resource arrival");a.position=At(target)+Vector3.right*3.1f;require(!ResourceDestinationReached(a),"outside resource arrival radius");a.route.Clear();a.resourceArrival=false;
   a.position=f.position-Vector3.forward*2;a.siteId=f.cellId;var cell=Cell(a);cell.species="Banana fruit";cell.plantCapacityKg=30;cell.ripeKg=.6f;cell.fallenFruitKg=0;
   // With only 0.6 kg ripe the forage choice must not be offered; the person is then left tending
   // the lit fire.
   require(!EvaluateChoices(a).Any(x=>x.key=="forage"),"protected minimum must not offer a futile harvest");a.activeActionKey="tend-fire";a.activeMovement=false;a.fire=true;Debug.Log("CAMPFIRE_RESOURCE_TEST_OK");return f;}
 /// <summary>
 /// Charcoal counts 1.5 times wood, so 1 kg wood and 2 kg charcoal give 4 units of fuel.
 /// </summary>
 public float FireFuel(StructureRecord fire){return fire.woodKg+fire.charcoalKg*1.5f;}
 /// <summary>
 /// Returns the closest lit campfire within range that still has fuel, or null.
 /// </summary>
 public StructureRecord NearbyFire(Person p,float distance=6)=> state.structures.Where(s=>s.kind=="Campfire"&&s.lit&&FireFuel(s)>.001f&&Vector3.Distance(p.position,s.position)<=distance).OrderBy(s=>(s.position-p.position).sqrMagnitude).FirstOrDefault();
 /// <summary>
 /// Warmth is full within 1 unit, falls linearly to 0 at 6, and scales with fuel up to 0.25; at 3.5
 /// units with 0.1 fuel it is 0.5 × 0.4 = 0.2.
 /// </summary>
 public float FireWarmth(Person p){var f=NearbyFire(p,6);if(f==null)return 0;float d=Vector3.Distance(p.position,f.position);return Mathf.Clamp01((6-d)/5)*Mathf.Clamp01(FireFuel(f)/.25f);}
 void NormalizeCampfires(){
  // Migrate saves created when fire was an ephemeral person flag. Existing
  // remaining owned wood becomes a site fire; extinguished or absent old
  // fires cannot be reconstructed from the previous flag.
  if(state.campfireVersion==0){
    // A fire is created only when none is nearby and more than 0.1 kg wood is carried, but the
    // note is recorded for every flagged person.
    foreach(var p in state.people.Where(p=>!p.dead&&p.fire)){if(NearbyFire(p,6)==null&&p.wood>.1f)CreateCampfire(p);Record(p,"Fire","Imported the retained lit-fire state as a world campfire where fuel remained. Earlier extinguished fires cannot be located from the old save.");}
    // Setting the version makes this migration run once per save.
    state.campfireVersion=1;}
  // Fire flags are then recomputed for everyone, dead people included.
  foreach(var p in state.people)p.fire=NearbyFire(p,6)!=null;
 }
 StructureRecord CreateCampfire(Person p){
   // Try already-built pits before inspecting terrain.
   var existing=LocalReusablePit(p);Vector3 point=existing==null?Vector3.zero:existing.position;bool found=existing!=null;
   // Candidates lie on rings of 2 to 5 units at 16 bearings 22.5° apart; the first land point at
   // least 5 units (10 for public structures) from any standing non-campfire structure wins, and
   // found stops the outer loop after the inner break.
   for(int distance=2;distance<=5&&!found;distance++)for(int step=0;step<16;step++){float angle=step*Mathf.PI/8;Vector3 candidate=p.position+new Vector3(Mathf.Cos(angle),0,Mathf.Sin(angle))*distance;candidate.y=world.map.Height(candidate.x,candidate.z);if(world.map.Land(candidate.x,candidate.z)&&!state.structures.Any(s=>s.kind!="Campfire"&&!s.destroyed&&Vector3.Distance(s.position,candidate)<(s.publicAccess?10:5))){point=candidate;found=true;break;}}
   // Failure returns null, which LightCampfire turns into a failed attempt.
   if(!found){RememberFailedAttempt(p,"safe-fire-site",900,"There is no clear nearby place to light a fire away from structures.");return null;}
   // Reuse an existing pit if one is within a few metres; otherwise make a
   // new site. The person remembers the exact structure id either way.
   StructureRecord site=existing??state.structures.Where(s=>s.kind=="Campfire"&&Vector3.Distance(s.position,point)<3&&!state.structures.Any(q=>q.kind!="Campfire"&&!q.destroyed&&Vector3.Distance(q.position,s.position)<(q.publicAccess?10:5))).OrderBy(s=>(s.position-point).sqrMagnitude).FirstOrDefault();
   // New fire sites hold 8 kg and shelter no one.
   var fire=site??new StructureRecord{id=state.nextStructure++,owner=p.id,cellId=p.siteId,kind="Campfire",name="Campfire",position=point,capacityKg=8,occupantCapacity=0};
   if(site==null)state.structures.Add(fire);
   // knownFires may be null in loaded data, so it is created on demand and ids are kept unique.
   p.knownFires??=new List<int>();if(!p.knownFires.Contains(fire.id))p.knownFires.Add(fire.id);
   Record(p,"Fire site",site==null?"Prepared a new fire site after checking for a nearby safe pit.":"Reused an existing fire pit; its site, original owner and remaining fuel / residue persist.");
   // Up to 1.5 kg of carried wood moves into the fire; the ledger is unchanged because the wood is
   // still unburned personal wood.
   float moved=Mathf.Min(1.5f,p.wood);p.wood-=moved;fire.woodKg+=moved;
   // Charcoal is added only when less than 0.2 kg wood was moved, and lighting, wetness and escape
   // are reset whether the site is new or reused.
   if(moved<.2f){float c=Mathf.Min(1,p.charcoalKg);p.charcoalKg-=c;fire.charcoalKg+=c;}fire.lit=FireFuel(fire)>.001f;fire.fireWetness=0;fire.fireReason=fire.lit?"Burning":"No fuel";fire.escaped=false;p.fire=fire.lit;return fire;
 }
 public bool LightCampfire(Person p){
   // The carried parcel uses the same authoritative wood ledger as persistent
   // fuel, and its outcome depends on whether any fuel is actually available.
   var pit=LocalReusablePit(p);float moved=Mathf.Min(.1f,p.wood);p.wood-=moved;world.state.ledger.personalWoodKg-=moved;world.state.ledger.burnedKg+=moved;
   // Kindling below 0.1 kg is topped up from a reused pit holding more than 0.05 fuel; carrying
   // 0.04 kg takes 0.06 from the pit.
   if(moved<.1f&&pit!=null&&FireFuel(pit)>.05f){float use=Mathf.Min(.1f-moved,FireFuel(pit));ConsumeFireFuel(pit,use,true);moved+=use;}
   p.fireTries++;
   // Success needs fuel left after kindling, rain under 2 mm/h and a roll under 0.15 + 0.006 ×
   // Firecraft + min(0.35, 0.025 × tries); Firecraft 10 on the fourth try gives 0.31.
   bool success=(p.wood>.05f||p.charcoalKg>.05f||(pit!=null&&FireFuel(pit)>.05f))&&world.state.rainMmHour<2&&rng.NextDouble()<.15+p.Skill("Firecraft")*.006+System.Math.Min(.35,p.fireTries*.025);
   if(success) {
     // CreateCampfire is the only fire authority; leaving duplicate state
     // assignments here could make a site disagree with its actual record.
     success=CreateCampfire(p)!=null;
   }
   // The flag is taken from the world, so a failed attempt beside another lit fire still leaves
   // the person warm.
   p.fire=NearbyFire(p,6)!=null;
   Record(p,success?"Action completed":"Action failed","Fire-lighting attempt "+p.fireTries+": "+(success?"lit a small campfire":"no ignition")+"; kindling "+moved.ToString("0.00")+" kg; rain "+world.state.rainMmHour.ToString("0.0")+" mm/h.");if(success)QueueNotable(p,"first-fire",p.name+" successfully lit a small campfire.",true);
   SetAction(p,"Trying to light a fire",success?"I got a small fire going.":"The fire attempt failed. I need to try another way.");return success;
 }
 public void TendCampfire(Person p,StructureRecord f){
   if(f==null||!f.lit||Vector3.Distance(p.position,f.position)>6)return;
   // Added wood is limited by what is carried, 2 kg per call and the room left below capacity; 7
   // kg in an 8 kg fire takes 1 kg.
   float moved=Mathf.Min(p.wood,Mathf.Min(2,Mathf.Max(0,f.capacityKg-f.woodKg)));p.wood-=moved;f.woodKg+=moved;
   // Charcoal added when little wood was moved is not limited by capacity.
   if(moved<.1f){float c=Mathf.Min(1,p.charcoalKg);p.charcoalKg-=c;f.charcoalKg+=c;}
   Record(p,"Fire","Added "+moved.ToString("0.00")+" kg of carried wood to the campfire.");
   SetAction(p,"Tending a fire",moved>0?"I added fuel to keep this fire burning.":"I could not add fuel.");
 }
 public float SmokeSignal(StructureRecord fire){
   // Smoke is derived from the actual fire.
   if(!fire.lit)return 0;
   // Fuel counts up to 1, wind fades the signal from 1 at calm to 0.25 at 20 m/s, and hours 6 to
   // 19 give full visibility, otherwise 0.2; fuel 2, wind 10 at night gives 0.125.
   return Mathf.Clamp01(FireFuel(fire))*Mathf.Lerp(1,.25f,Mathf.Clamp01(world.state.windMS/20))*((world.state.hour%24>=6&&world.state.hour%24<19)?1:.2f);
 }
 /// <summary>
 /// An already unlit fire is left untouched, so the first recorded reason is kept.
 /// </summary>
 public void ExtinguishCampfire(StructureRecord fire,string why){if(!fire.lit)return;fire.lit=false;fire.fireReason=why;Record(Find(fire.owner),"Fire","Campfire at "+fire.position.x.ToString("0")+", "+fire.position.z.ToString("0")+" went out: "+why+". Remaining wood and the fire site persist.");}
 public bool EscapeCampfire(StructureRecord fire){
   if(!world.Rules.fireSpread)return false;
   // Ember escape needs fire spread enabled, at least 0.2 kg fallen wood, moisture at most 0.45,
   // rain at most 1 mm/h, and ground not already burning.
   var cell=world.state.cells.Find(c=>c.id==fire.cellId);if(cell==null||cell.fallenWoodKg<.2f||cell.fuelMoisture>.45f||world.state.rainMmHour>1||cell.burningKg>0)return false;
   cell.burningKg=Mathf.Min(2,cell.fallenWoodKg);cell.wildfire=true;fire.escaped=true;Record(Find(fire.owner),"Fire","Embers from a campfire ignited nearby ground fuel at site "+cell.id+".");QueueNotable(Find(fire.owner),"escaped-fire-"+fire.id,"A campfire has ignited nearby vegetation.",true);return true;
 }
 public void RecoverFireRemains(Person p,StructureRecord f){
   // Only an unlit fire within 3 units can be emptied; its contents move to the person and the
   // record stays.
   if(f==null||f.lit||Vector3.Distance(p.position,f.position)>3)return;p.wood+=f.woodKg;p.charcoalKg+=f.charcoalKg;p.ashKg+=f.ashKg;
   Record(p,"Action completed","Recovered "+f.woodKg.ToString("0.00")+" kg wood, "+f.charcoalKg.ToString("0.00")+" kg charcoal and "+f.ashKg.ToString("0.00")+" kg ash from an extinguished fire.");
   f.woodKg=f.charcoalKg=f.ashKg=0;SetAction(p,"Recovering fire remains","I collected what remained; the scorched fire site stays here.");
 }
 void ConsumeFireFuel(StructureRecord f,float equivalent,bool countWood){
   // Wood burns first and the remainder is taken from charcoal at 1.5 per kg; with 0.2 wood, 1
   // charcoal and 0.5 demanded, 0.2 wood and 0.2 charcoal go, adding 0.02 charcoal and 0.01 ash.
   float w=Mathf.Min(f.woodKg,equivalent),ch=Mathf.Min(f.charcoalKg,Mathf.Max(0,equivalent-w)/1.5f);f.woodKg-=w;f.charcoalKg-=ch;f.charcoalKg+=w*.1f;f.ashKg+=w*.02f+ch*.03f;world.state.ledger.personalWoodKg-=w;if(countWood)world.state.ledger.burnedKg+=w;
 }
 void AdvanceCampfires(float seconds){
   // Seconds become hours for all rates; torches, structure fires and remains advance before
   // campfires.
   float h=seconds/3600;AdvanceTorches(seconds);AdvanceStructureFires(seconds);AdvanceRemains(seconds);
   var lit=state.structures.Where(s=>s.kind=="Campfire"&&s.lit).ToArray();
   foreach(var f in lit){
     // Burn rate is 0.35 + 0.012 × wind fuel units per hour, so wind 5 burns 0.41 per hour, never
     // more than the fire holds.
     float burn=(.35f+world.state.windMS*.012f)*h;ConsumeFireFuel(f,Mathf.Min(FireFuel(f),burn),true);
     // Dry weather lowers wetness by 0.08 per hour; 1 mm/h rain adds 0.27 per hour and reaches the
     // 0.55 limit in about two hours.
     f.fireWetness=Mathf.Clamp01(f.fireWetness+(world.state.rainMmHour*.35f-.08f)*h);
     // Fuel exhaustion is checked before wet-fuel rejection, so a spent fire
     // records the actual reason it went out and keeps its final residue.
     if(FireFuel(f)<=.001f){ExtinguishCampfire(f,"Fuel exhausted");continue;}
     if(f.fireWetness>=.55f||world.state.rainMmHour>=8){ExtinguishCampfire(f,"Rain soaked the fire");continue;}
     // Dryness runs from 1 at moisture 0 to 0 at 0.45 or above; a missing cell gives 0 chance.
     var near=world.state.cells.Find(c=>c.id==f.cellId);float dry=near==null?0:Mathf.Clamp01((.45f-near.fuelMoisture)/.45f);float chance=.015f*dry*(1+world.state.windMS*.2f)*h;
     // Accumulate the ember risk over the whole step, checked per fire.
     if(!f.escaped&&rng.NextDouble()<1-Math.Exp(-chance))EscapeCampfire(f);
   }
   // Standing within 0.65 units of the nearest fire causes 0.02 injury and 0.01 health loss per
   // second.
   foreach(var p in state.people){p.fire=!p.dead&&NearbyFire(p,6)!=null;if(p.fire){if(Vector3.Distance(p.position,NearbyFire(p,6).position)<.65f){p.Change("Injury",seconds*.02f);p.health=Mathf.Max(0,p.health-seconds*.01f);}}}
 }
 #endregion
 #region Escape craft
 /// <summary>
 /// A person has one active raft; Find returns the first undeparted, undestroyed one they own.
 /// </summary>
 StructureRecord EscapeCraft(Person p)=>state.structures.Find(s=>s.kind=="Escape raft"&&s.owner==p.id&&!s.departed&&!s.destroyed);
 public bool WorkOnEscapeCraft(Person p){
   // Work needs a coastal cell, 10 kg carried wood and 1 kg litter, which serves as the fibre.
   var cell=Cell(p);if(!cell.coastal||p.wood<10||cell.litterKg<1)return false;var boat=EscapeCraft(p);
   // A new raft is placed 3 units along +x at ground height.
   if(boat==null){boat=new StructureRecord{id=state.nextStructure++,owner=p.id,cellId=p.siteId,kind="Escape raft",name=p.name+"'s escape raft",position=p.position+Vector3.right*3,capacityKg=90,occupantCapacity=1};boat.position.y=world.map.Height(boat.position.x,boat.position.z);state.structures.Add(boat);}
   // Each call adds 10 kg up to 120 kg, so twelve successful calls finish the wood; any addition
   // clears the seaworthiness test and moves 10 kg from personal to construction wood in the
   // ledger.
   if(boat.materialKg>=120)return false;p.wood-=10;cell.litterKg-=1;boat.materialKg+=10;boat.seaworthyTested=false;world.state.ledger.personalWoodKg-=10;world.state.ledger.constructionWoodKg+=10;
   Record(p,"Action completed","Added 10 kg wood and 1 kg fibre to an escape raft: "+boat.materialKg.ToString("0")+" / 120 kg wood assembled. This does not establish a safe passage.");SetAction(p,"Working on an escape raft","I invested work and materials in leaving rather than staying.");return true;}
#endregion
}}
