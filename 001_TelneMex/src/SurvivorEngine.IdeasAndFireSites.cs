/*
 * People form experiment ideas from their condition and what they carry, and can later test them.
 * Structures catch fire and burn, and people discover fire signals and fire pits. DevelopIdeas
 * fills each person's idea list, IdeaChoices offers the ideas that are due as actions, and
 * RunExperiment resolves one and sets when it may come back. IgniteWoodenStructure and
 * AdvanceStructureFires share structure state: ignition sets burning and originalMaterialKg, and
 * each burn tick consumes material and measures integrity against that value. ObserveFireSignals
 * and RememberFireSites both append to the person's knownFires list, which FirePitChoices reads to
 * choose a pit to revisit or relight.
 */
namespace TelneMex{using System.Collections.Generic;using System.Linq;using UnityEngine;
public partial class SurvivorEngine{void DevelopIdeas(Person p){p.ideas??=new List<ExperimentIdea>();if(p.age<7)return;System.Action<string,string,string,string,bool,string> add=(id,pr,hy,me,sup,lim)=>{if(p.ideas.Any(i=>i.id==id))return;p.ideas.Add(new(){id=id,problem=pr,hypothesis=hy,method=me,supported=sup,limitation=lim,proposed=state.simulationSeconds});Record(p,"Idea proposed",pr+": "+hy+" Method: "+me+(sup?"":" [Needs new simulation rules; not an available invention]"));Thought(p,"I wonder whether "+hy.ToLower()+". I would need evidence before relying on it.",false,"horizon");};
// A lot counts as polluted when it is carried (structureId 0), holds more than 0.1 L and fails
// Eligible. Cloth is any gear with a positive count whose name contains cloth or fabric.
bool polluted=world.state.water.Any(w=>w.ownerId==p.id&&w.structureId==0&&w.litres>.1f&&!w.Eligible);bool cloth=p.gear.Any(g=>g.count>0&&(g.name.ToLower().Contains("cloth")||g.name.ToLower().Contains("fabric")));
// The filter idea is marked testable only when cloth is already held; otherwise it is stored as
// unsupported.
if(polluted&&p.charcoalKg>.05f)add("charcoal-filter","Water needs treatment","Charcoal and cloth might improve dirty water","Filter a small sample and observe it",cloth,"Appearance does not establish safety. This filter cannot remove salt and is not validated disinfection.");
if(polluted&&p.fire)add("heat-water","Water may contain biological contamination","Heating a sample may reduce contamination","Boil a measured water sample",true,"Boiling does not remove dissolved salt or chemical contamination.");
if(p.hydration<60&&p.knownSites.Count>0)add("solar-still","I need dependable drinking water","Sunlight and a covered container might condense water","Design a solar still using suitable transparent cover and containers",false,"Condensation collection, seals and material heat transfer have not been modeled yet.");
if(p.energy<60&&!p.shelter&&p.wood>1)add("woven-screen","I need protection from wind","Interwoven branches might form a wind screen","Try weaving a small branch panel",true,"A trial panel is not automatically a weatherproof shelter.");
if(p.nutrition<55&&p.Skill("Fishing")>20&&p.wood>1)add("fish-trap","I need a steadier food supply","A funnel made from flexible branches might trap fish","Design a passive funnel trap for a known fishing area",false,"Trap geometry, bait, species behavior and bycatch need additional rules.");
if(Paradise&&p.routine.workSessions>0)add("rain-roof","I want a reserve water supply","A roof gutter might fill a storage barrel","Design guttering, a first-flush diverter and a barrel",false,"Gutter construction and catchment routing are not implemented yet.");
// Open material-combination ideas need age 12 or more, fewer than 20 ideas, and 43200 simulated
// seconds (12 hours) since the last one.
if(p.age>=12&&p.ideas.Count<20&&state.simulationSeconds-p.lastOpenIdea>=43200){
var materials=new List<System.Tuple<string,string>>();
bool scrapMetal=p.gear.Any(g=>g.name.ToLower().Contains("metal"));
if(p.wood>.1f||p.siteMemories.Any(m=>m.woodSeen>1))materials.Add(System.Tuple.Create("branches","rigidity, buoyancy and combustibility"));
if(Cell(p).litterKg>.1f)materials.Add(System.Tuple.Create("plant fibre","flexibility and binding"));
if(p.gear.Any(g=>g.name.ToLower().Contains("cloth")))materials.Add(System.Tuple.Create("cloth","flexibility, porosity and water absorption"));
if(p.charcoalKg>.02f)materials.Add(System.Tuple.Create("charcoal","porosity and adsorption"));
if(p.ashKg>.02f)materials.Add(System.Tuple.Create("wood ash","fine particles and alkalinity"));
if(scrapMetal)materials.Add(System.Tuple.Create("scrap metal","rigidity and heat conduction"));
if(Water(p)>.1f)materials.Add(System.Tuple.Create("a water container","holding and transporting liquid"));
// The need follows a fixed priority: hydration below 60 first, then lacking shelter, then
// nutrition below 60, and otherwise general living.
if(materials.Count>=2){var need=p.hydration<60?"water supply":!p.shelter?"protection from weather":p.nutrition<60?"food collection":"improving daily living";
 // pick is a hash of the seed, the person and the 12-hour window, reduced to one of n(n−1) ordered
 // pairs of distinct materials. The quotient gives the first index, and the remainder picks among
 // the other n−1, shifted up by one when it reaches the first index. With n=3 and pick=3, first=1
 // and the remainder 1 ≥ 1, so second=2. With pick=4, first=2 and second=0.
 int pick=(int)((uint)WorldGenerator.Hash(state.seed+"/"+p.id+"/"+((int)(state.simulationSeconds/43200)))%(uint)(materials.Count*(materials.Count-1)));var first=materials[pick/(materials.Count-1)];var second=materials[pick%(materials.Count-1)];if(pick%(materials.Count-1)>=pick/(materials.Count-1))second=materials[pick%(materials.Count-1)+1];
 // lastOpenIdea advances even when add skipped a duplicate id, so the next open attempt still
 // waits a full window.
 add("open-"+need+"-"+first.Item1+"-"+second.Item1,"A problem with "+need,"Combining "+first.Item1+" and "+second.Item1+" might help with "+need,"Sketch a small trial: consider "+first.Item2+" together with "+second.Item2,false,"This is an open material-combination proposal. A specific mechanism, safety limits and measurable success criteria still need simulation rules.");p.lastOpenIdea=state.simulationSeconds;}}
}
/// <summary>
/// DevelopIdeas runs first so the idea list is current. No experiment is offered under age 12, or
/// when hydration is below 30, nutrition below 25 or energy below 25.
/// </summary>
void IdeaChoices(Person p,System.Action<string,string,string,System.Action,bool,Dictionary<string,float>,float>add){DevelopIdeas(p);if(p.age<12||p.hydration<30||p.nutrition<25||p.energy<25)return;
// Only Proposed or Blocked ideas whose retry time has passed are offered, at most three per call.
// Testable ideas cost 12 and sketches 15, and the Discovery weight rises with the Attention trait.
foreach(var idea in p.ideas.Where(i=>(i.status=="Proposed"||i.status=="Blocked")&&state.simulationSeconds>=i.nextAttempt).Take(3))add("experiment-"+idea.id,idea.supported?"Test idea: "+idea.method:"Sketch proposal: "+idea.method,idea.hypothesis+". "+idea.limitation,()=>RunExperiment(p,idea),false,ValueWeights("Discovery",.35f+p.Trait("Attention")/300,"Independence",.1f,"Security",.08f),idea.supported?12:15);}
/// <summary>
/// Each run sets the next attempt one day (86400 s) ahead and clears the old result. Unsupported
/// ideas move to Needs simulation rules, a status IdeaChoices no longer offers, so they are
/// sketched once and then drop out.
/// </summary>
public void RunExperiment(Person p,ExperimentIdea idea){idea.attempts++;idea.tested=state.simulationSeconds;idea.nextAttempt=state.simulationSeconds+86400;idea.result=null;if(!idea.supported){idea.status="Needs simulation rules";idea.result="Recorded an untested design. No usable device, skill or resource was created.";SetAction(p,"Considering an invention",idea.result);Record(p,"Unsupported idea",idea.hypothesis+". "+idea.method+". "+idea.limitation);return;}
// Each supported id checks its own materials; if they are missing, done stays false. Boiling needs
// a polluted carried lot and a fire within 6 units, and Fuel decides whether the treatment
// finished. The cloth filter spends 0.05 kg of charcoal and moves at most 0.25 L into a new lot
// that copies salt, pathogens and chemicals unchanged. The panel spends 0.5 kg of wood and
// succeeds with chance 0.2 + 0.006×Construction, which is 0.5 at skill 50.
bool done=false;if(idea.id=="heat-water"){var w=world.state.water.FirstOrDefault(l=>l.ownerId==p.id&&l.structureId==0&&l.litres>.1f&&!l.Eligible);if(w!=null&&NearbyFire(p,6)!=null){done=Fuel(p,()=>WaterOperations.Treat(world,w,"Boil"));idea.result=done?"Heating changed the sample. Salt and chemicals were not removed; safe-to-drink status is evaluated separately.":"The heating trial could not be completed with the available fuel.";}}
else if(idea.id=="charcoal-filter"){var w=world.state.water.FirstOrDefault(l=>l.ownerId==p.id&&l.structureId==0&&l.litres>.1f&&!l.Eligible);var cloth=p.gear.FirstOrDefault(g=>g.count>0&&(g.name.ToLower().Contains("cloth")||g.name.ToLower().Contains("fabric")));if(w!=null&&cloth!=null&&p.charcoalKg>=.05f){float amount=Mathf.Min(.25f,w.litres);w.litres-=amount;p.charcoalKg-=.05f;cloth.condition="Used for filtration";world.state.water.Add(new(){id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,source="Experimental filtered sample",process="Cloth/charcoal trial — not disinfected",litres=amount,saltGPerL=w.saltGPerL,pathogens=w.pathogens,chemicals=w.chemicals});done=true;idea.result="A filtered sample was collected. Pathogen, salt and chemical concentrations are unchanged by this unvalidated filter. It is not proven drinkable.";}}
else if(idea.id=="woven-screen"&&p.wood>=.5f){p.wood-=.5f;world.state.ledger.personalWoodKg-=.5;world.state.ledger.constructionWoodKg+=.5;bool ok=rng.NextDouble()<.2+p.Skill("Construction")*.006;var panel=new StructureRecord{id=state.nextStructure++,owner=p.id,cellId=p.siteId,kind="Trial panel",name=p.name+"'s experimental branch panel",position=p.position+Vector3.right*2,materialKg=.5f,capacityKg=0,occupantCapacity=0,usableCover=false,quality=ok?.5f:.1f};state.structures.Add(panel);done=true;idea.result=ok?"The small panel held together. This supports further investigation, not a claim of complete shelter.":"The panel was unstable. It cannot be relied on for shelter.";}
// Any trial that finished without setting a result, such as heat-water with no lot or no fire,
// gets this generic message.
if(!done&&string.IsNullOrEmpty(idea.result))idea.result="The trial could not proceed: the required sample, fuel or materials were no longer available.";
// Blocked ideas return to IdeaChoices after the one-day delay; tested ideas are not offered again.
idea.status=done?"Tested — limited evidence":"Blocked";Record(p,"Experiment result",idea.hypothesis+": "+idea.result);Thought(p,idea.result,true,"horizon");SetAction(p,"Experimenting",idea.result);}
/// <summary>
/// Ignition is refused when fire spread is off, or the source is neither lit nor burning. It is
/// also refused when the target is missing, destroyed, already burning or has neither timber nor
/// coating, lies over 4 units away, or rain exceeds 1 mm/h.
/// </summary>
public bool IgniteWoodenStructure(StructureRecord fire,StructureRecord target){if(!world.Rules.fireSpread||fire==null||(!fire.lit&&!fire.burning)||target==null||target.destroyed||target.burning||target.materialKg<=0&&target.flammableFuelKg<=0||Vector3.Distance(fire.position,target.position)>4||world.state.rainMmHour>1)return false;
// Damp fuel in the target's cell (moisture over 0.6) also blocks ignition; a cell that is not
// found does not.
var tcell=world.state.cells.Find(c=>c.id==target.cellId);if(tcell!=null&&tcell.fuelMoisture>.6f)return false;
// originalMaterialKg is floored at 0.1, so the later integrity ratio never divides by zero.
target.burning=true;target.originalMaterialKg=Mathf.Max(.1f,target.materialKg);Record(Find(fire.owner),"Fire","A nearby "+target.kind.ToLower()+" caught fire from "+fire.name+".");QueueNotable(Find(target.owner),"structure-fire-"+target.id,target.name+" has caught fire.",true);return true;}
/// <summary>
/// Sources are lit campfires and any burning structure. Each nearby target ignites per tick with
/// probability 1 − exp(−0.1·(1 + 0.1·wind)·hours); at 10 m/s of wind over one hour the rate is 0.2,
/// about 18%. A passed roll still goes through IgniteWoodenStructure's checks. The outer ToArray
/// keeps structures ignited in this pass from acting as sources until the next call.
/// </summary>
void AdvanceStructureFires(float seconds){float hours=seconds/3600f;
// Fire spreads only between nearby lit surfaces.
foreach(var fire in state.structures.Where(s=>s.kind=="Campfire"&&s.lit||s.burning).ToArray())foreach(var target in state.structures.Where(s=>s!=fire&&!s.destroyed&&!s.burning&&(s.materialKg>0||s.flammableFuelKg>0)&&Vector3.Distance(s.position,fire.position)<4).ToArray())if(rng.NextDouble()<1-System.Math.Exp(-.1f*(1+world.state.windMS*.1f)*hours))IgniteWoodenStructure(fire,target);
// While coating remains, it burns at up to 8 kg/h, integrity falls 0.05 per hour (not below 0.1),
// and timber is untouched that tick. Rain over 10 mm/h or running out of coating sets burning
// false, so timber burns only after a fresh ignition.
foreach(var s in state.structures.Where(s=>s.burning).ToArray()){
// A flammable coating is consumed before the timber that it has preserved.
if(s.flammableFuelKg>0){float amt=Mathf.Min(s.flammableFuelKg,8f*hours);s.flammableFuelKg-=amt;s.integrity=Mathf.Max(.1f,s.integrity-hours*.05f);if(s.flammableFuelKg<=.001f||world.state.rainMmHour>10)s.burning=false;continue;}
// Without coating, rain of 8 mm/h or more puts the fire out and leaves the damage and contents as
// they are.
if(world.state.rainMmHour>=8){s.burning=false;Record(Find(s.owner),"Fire","Rain extinguished the fire in "+s.name+"; damage and remaining contents persist.");continue;}
// Timber burns at (1 + 0.05·wind) kg per hour, capped by what remains: 10 m/s of wind for 2 hours
// burns 3 kg, leaving 0.06 kg of ash and 0.24 kg of charcoal. Integrity is the share left of the
// timber recorded at ignition.
float timber=Mathf.Min(s.materialKg,(1+world.state.windMS*.05f)*hours);s.materialKg-=timber;world.state.ledger.constructionWoodKg-=timber;world.state.ledger.burnedKg+=timber;s.ashKg+=timber*.02f;s.charcoalKg+=timber*.08f;s.integrity=Mathf.Clamp01(s.materialKg/Mathf.Max(.1f,s.originalMaterialKg));
// Stored wood, and then each food lot in the structure, burns at up to 0.5 kg/h each; wood is
// booked as burned and food as decay.
float woodshare=Mathf.Min(s.woodKg,.5f*hours);s.woodKg-=woodshare;world.state.ledger.personalWoodKg-=woodshare;world.state.ledger.burnedKg+=woodshare;s.ashKg+=woodshare*.02f;
// Nothing quietly disappears: contents are consumed as the steadily-advancing ruin burns and any uncontrolled loss is a named decay/waste ledger item.
foreach(var f in world.state.food.Where(f=>f.structureId==s.id&&f.kg>0)){float burned=Mathf.Min(f.kg,.5f*hours);f.kg-=burned;world.state.ledger.foodDecayKg+=burned;}
// Near zero timber the structure is destroyed and stops burning. Anyone sheltered there loses
// shelter, and the contents left are kept.
if(s.materialKg<=.001f){s.destroyed=true;s.burning=false;foreach(var p in state.people.Where(p=>p.shelterStructureId==s.id)){p.shelter=false;p.shelterStructureId=0;}Record(Find(s.owner),"Fire",s.name+" was destroyed by fire; the ruined site and unconsumed contents remain.");QueueNotable(Find(s.owner),"structure-destroyed-"+s.id,s.name+" was destroyed by fire.",true);}}
// Every living person within 2 units takes an Injury change and health loss for each burning
// structure nearby, so fires next to each other stack. The amount scales with tick length: 60 s
// gives 1.5 Injury and 0.72 health.
foreach(var p in state.people.Where(p=>!p.dead))foreach(var s in state.structures.Where(s=>s.burning&&Vector3.Distance(s.position,p.position)<2)){p.Change("Injury",seconds*.025f);p.health=Mathf.Max(0,p.health-seconds*.012f);}}
// Line of sight: steep terrain interrupts it.
public bool CanSeeFire(Person p,StructureRecord fire){if(fire==null||!fire.lit||p.dead)return false;bool day=world.state.hour%24>=6&&world.state.hour%24<19;float range=(fire.kind=="Standing torch"?day?60:180:day?550:350)*Mathf.Lerp(1,.25f,Mathf.Clamp01(world.state.rainMmHour/6));if(Vector3.Distance(p.position,fire.position)>range)return false;
// The range above is 60 by day and 180 at night for torches, and 550 by day (smoke) and 350 at
// night for campfires. It shrinks linearly to a quarter as rain rises to 6 mm/h, so 3 mm/h gives a
// campfire day range of 343.75. The ray runs from eye height 1.6 to the torch head, the smoke
// column (4.5) by day or the flame (0.6) at night. It fails if terrain rises above any of 23
// interior samples.
var eye=p.position+Vector3.up*1.6f;var top=fire.position+Vector3.up*(fire.kind=="Standing torch"?1.8f:day?4.5f:.6f);for(int i=1;i<24;i++){var pt=Vector3.Lerp(eye,top,i/24f);if(world.map.Height(pt.x,pt.z)>pt.y)return false;}return true;}
// A fire is not remembered by people before its smoke or light is actually observed.
void ObserveFireSignals(Person p){p.knownFires??=new List<int>();foreach(var signal in state.structures.Where(s=>s.kind=="Campfire"||s.kind=="Standing torch"))if(!p.knownFires.Contains(signal.id)&&CanSeeFire(p,signal)){p.knownFires.Add(signal.id);bool day=world.state.hour%24>=6&&world.state.hour%24<19;Thought(p,day?"I can see smoke over there. There may be a fire or other people; I do not yet know who is there.":"I can see a light over there. I should decide whether approaching it is safe.",true,"fire");Record(p,"Discovery","Observed a distant "+(day?"smoke":"light")+" signal at "+signal.position.x.ToString("0")+", "+signal.position.z.ToString("0")+". No identity or inventory information was learned.");}}
/// <summary>
/// A pit is reusable only as a standing campfire with no fuel burning in its cell. No other
/// standing non-campfire structure may lie within 5 units, or within 10 when that structure has
/// public access.
/// </summary>
bool SafePit(StructureRecord fire){if(fire==null||fire.kind!="Campfire"||fire.destroyed)return false;if(state.structures.Any(s=>s.id!=fire.id&&s.kind!="Campfire"&&!s.destroyed&&Vector3.Distance(s.position,fire.position)<(s.publicAccess?10:5)))return false;return world.state.cells[fire.cellId].burningKg<=0;}
/// <summary>
/// Unlike CanSeeFire, this needs no flame. A ground-level pit is visible within 70 units (35 when
/// rain exceeds 3 mm/h), sampled at 9 points toward a spot 0.2 above it.
/// </summary>
bool CanSeeFireSite(Person p,StructureRecord fire){float range=world.state.rainMmHour>3?35:70;if(Vector3.Distance(p.position,fire.position)>range)return false;for(int i=1;i<10;i++){var pt=Vector3.Lerp(p.position+Vector3.up*1.6f,fire.position+Vector3.up*.2f,i/10f);if(world.map.Height(pt.x,pt.z)>pt.y)return false;}return true;}
/// <summary>
/// Returns the nearest safe campfire within 5 units, or null.
/// </summary>
StructureRecord LocalReusablePit(Person p)=>state.structures.Where(s=>s.kind=="Campfire"&&Vector3.Distance(s.position,p.position)<=5&&SafePit(s)).OrderBy(s=>(s.position-p.position).sqrMagnitude).FirstOrDefault();
// Existing fire pits are durable discoveries, even after their fire is out.
void RememberFireSites(Person p){p.knownFires??=new List<int>();foreach(var pit in state.structures.Where(s=>s.kind=="Campfire"&&!s.destroyed&&!p.knownFires.Contains(s.id)&&CanSeeFireSite(p,s))){p.knownFires.Add(pit.id);Record(p,"Discovery","Observed an existing fire pit, including its position. It can be checked for safe reuse even if its fire is out.");}}
/// <summary>
/// No pit choice is offered while a fire is already within 6 units or fire danger is immediate.
/// </summary>
void FirePitChoices(Person p,System.Action<string,string,string,System.Action,bool,Dictionary<string,float>,float>add){if(NearbyFire(p,6)!=null||ImmediateFireDanger(p))return;
// Raw food means carried, unspoiled lots that are not edible as they are and whose species needs
// cooking.
bool rawFood=world.state.food.Any(f=>f.ownerId==p.id&&f.structureId==0&&f.kg>.005f&&!f.spoiled&&!LivingWorld.IsEdible(f)&&LivingWorld.Species[f.species].preparation=="Cook");
// Only carried water that fails Eligible and has under 0.5 g/L of salt counts, since boiling
// leaves salt in place.
bool boilable=world.state.water.Any(w=>w.ownerId==p.id&&w.structureId==0&&w.litres>.05f&&!w.Eligible&&w.saltGPerL<.5f);
// Cold is zero at 17 °C and reaches one at −3 °C, so 7 °C gives 0.5. Hunger and thirst grow with
// the square of the deficit: nutrition 60 gives 0.16×2.5 = 0.4.
float cold=Mathf.Clamp01((17-world.state.temperatureC)/20f);float hunger=Mathf.Pow(1-p.nutrition/100f,2)*2.5f;float thirst=Mathf.Pow(1-p.hydration/100f,2)*2.7f;
// Hunger and thirst count only for people with no home, and only when there is raw food or
// boilable water; if the need is below 0.1, nothing is offered.
float need=Mathf.Max(cold,Home(p)==null?Mathf.Max(rawFood?hunger:0,boilable?thirst:0):0);if(need<.1f)return;
// Candidates are remembered campfires within 120 units whose pit and route cell are not blocked by
// CanRetry. Pits beyond 70 skip the safety test here and are checked on arrival. The closest one
// is chosen.
var pit=state.structures.Where(s=>s.kind=="Campfire"&&p.knownFires.Contains(s.id)&&CanRetry(p,"pit-"+s.id)&&CanRetry(p,"route-"+s.cellId)&&Vector3.Distance(p.position,s.position)<120).Where(s=>Vector3.Distance(p.position,s.position)>70||SafePit(s)).OrderBy(s=>(s.position-p.position).sqrMagnitude).FirstOrDefault();if(pit==null)return;
// At a pit with under 0.2 kg of wood, under 0.1 kg of charcoal and under 0.2 of pit fuel, nothing
// could burn, so no choice is added.
bool near=Vector3.Distance(p.position,pit.position)<=5;if(near&&p.wood<.2f&&p.charcoalKg<.1f&&FireFuel(pit)<.2f)return;
// Travel cost grows with distance, so 100 units costs 12, against 5 for relighting on the spot.
float cost=near?5:6+Vector3.Distance(p.position,pit.position)*.06f;
// When far, the person walks to a spot 2 units from the pit on their own side, at ground height,
// using +x if standing on the pit. When near, an unsafe pit is recorded as a failed attempt for an
// hour under the same pit- key that CanRetry checks above. Otherwise a campfire is lit.
add((near?"relight-pit-":"seek-pit-")+pit.id,near?"Relight an existing fire pit":"Return to a remembered fire pit",near?"I can reuse this safe fire site instead of making another one.":"I remember a fire site nearby. I will check it before making a new one.",()=>{if(!near){var away=p.position-pit.position;away.y=0;if(away.sqrMagnitude<.01f)away=Vector3.right;var spot=pit.position+away.normalized*2;spot.y=world.map.Height(spot.x,spot.z);GoToPosition(p,spot,"I am returning to an existing fire pit to check or reuse it.");return;}if(!SafePit(pit)){RememberFailedAttempt(p,"pit-"+pit.id,3600,"The old fire site is unsafe to reuse.");return;}LightCampfire(p);},!near,ValueWeights("Self-preservation",need*.75f+.18f,"Security",.22f,"Comfort",.05f),cost);}
}}
