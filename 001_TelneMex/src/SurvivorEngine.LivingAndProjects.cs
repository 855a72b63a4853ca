/*
 * Builds the everyday living options a simulated person can pick and tracks that person's
 * longer-term project and life direction. LivingChoices passes each option to a caller-supplied
 * add callback, and offers a travel step instead when the person is far from the place. When an
 * option is picked, SelectHorizonAction maps its key to a project category through ProjectFor.
 * ReviewHorizon then measures that project with ProjectProgress and marks it completed or stalled.
 * ProjectSupport turns the active project, or one that stalled recently, into a score bonus or
 * penalty for matching keys, and BeginLivingAction reserves the bathroom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
namespace TelneMex
{
public partial class SurvivorEngine
{
 /// <summary>
 /// Reserves the person's bathroom for the action's duration plus a 20-second margin. Only keys
 /// starting with home-wash or home-toilet qualify, so the travel- variants built by LivingChoices
 /// reserve nothing until the person has arrived. The completion actions in LivingChoices set
 /// bathroomUntil back to 0, which releases the bathroom early.
 /// </summary>
 public void BeginLivingAction(Person p,string key)
 {
  if(!key.StartsWith("home-wash")&&!key.StartsWith("home-toilet"))return;
  var b=Bathroom(p);if(b==null)return;
  b.bathroomUser=p.id;b.bathroomUntil=state.simulationSeconds+ActionSeconds(key)+20;
 }
 /// <summary>
 /// Offers every living option whose preconditions hold by calling add with a key, title, reason,
 /// completion action, travel flag, value weights and cost. It returns nothing itself.
 /// </summary>
 void LivingChoices(Person p,Action<string,string,string,Action,bool,Dictionary<string,float>,float> add)
 {
  InitializeRoutine(p);
  // Needs are squared deficits, so urgency climbs steeply as a stat falls: hydration 40 gives
  // (1-0.4)^2*2.7 = 0.972, while hydration 80 gives only 0.108.
  var thirst=Mathf.Pow(1-p.hydration/100f,2)*2.7f;
  var hunger=Mathf.Pow(1-p.nutrition/100f,2)*2.5f;
  var fatigue=Mathf.Pow(1-p.energy/100f,2)*2.2f;
  // Within 1.8 units of the point the real option is offered. Otherwise the same option gets a
  // travel- prefixed key, a Go to title, the flag set to true, cost raised by 5 and an action that
  // only walks there, so its effect runs only after arrival and a later choice.
  Action<string,string,string,Vector3,Action,Dictionary<string,float>,float> addAt=delegate(string key,string title,string reason,Vector3 point,Action done,Dictionary<string,float> benefit,float cost){
   bool near=Vector3.Distance(p.position,point)<1.8f;
   add(near?key:"travel-"+key,near?title:"Go to "+title.ToLower(),reason,delegate
   {
    if(near)done();
    else GoToPosition(p,point,reason);
   },!near,benefit,near?cost:cost+5);
  };
  var home=Home(p);
  // The x offset (p.id%4-1.5)*2 is -3, -1, 1 or 3, so up to four people heading for the same
  // building stand at different points.
  if(Paradise&&home==null)
   foreach(var candidate in state.structures.Where(s=>s.kind=="House"&&ShelterAvailable(p,s)&&p.knownShelters.Contains(s.id)&&CanRetry(p,"shelter-"+s.id)))
    addAt("home-claim-"+candidate.id,"Claim a bed in "+candidate.name,"A furnished house offers a bed, kitchen and bathroom without construction work.",candidate.position+new Vector3((p.id%4-1.5f)*2f,0,-4),()=>UseExistingShelter(p,candidate),ValueWeights("Security",.7f,"Comfort",.7f,"Self-preservation",.2f),2);
  var house=home;
  if(house!=null)
  {
   // Sleep need is the larger of the energy deficit and time awake past 10 hours: 14 hours awake
   // gives clamp01(4/8)*1.8 = 0.9.
   var bed=BedPoint(p,house);var need=Mathf.Max(fatigue,Mathf.Clamp01((p.routine.awakeHours-10f)/8f)*1.8f);
   // Each completion adds only 6 energy and removes 1.5 awake hours, so a full rest takes repeated
   // selections of this option.
   if(p.energy<94||p.routine.awakeHours>12)addAt("home-sleep","Sleep in my bed","I have a reserved bed at home. Sleep is more comfortable there.",bed,()=>{p.energy=Mathf.Min(100,p.energy+6);p.routine.awakeHours=Mathf.Max(0,p.routine.awakeHours-1.5f);p.routine.lastSleep=state.simulationSeconds;p.routine.sleeps++;SetAction(p,"Resting","I slept in my reserved bed.");},ValueWeights("Self-preservation",need*.75f,"Comfort",need+.18f),1);
   // Each session removes 35 dirt and empties the carried waste that cooking adds.
   if(house.dirt>20)addAt("home-clean","Clean my home","Food scraps and dirt have accumulated in our shared space.",house.position+Vector3.back*3,()=>{house.dirt=Mathf.Max(0,house.dirt-35);p.routine.wasteCarriedKg=0;p.routine.cleanings++;SetAction(p,"Cleaning home","I cleaned surfaces and placed waste in the collection bin.");},ValueWeights("Comfort",house.dirt/100*.8f,"Community welfare",house.dirt/100*.4f,"Security",.15f),8);
   // The new safe lot holds 2 minus the current SafeWater value, and the same amount is added to
   // the ledger's arrival water.
   if(SafeWater(p)<.8f)addAt("home-tap","Fill water from the tap","My home has a working drinking-water tap.",house.position+new Vector3(-1.5f,0,3),()=>{float need2=Mathf.Max(0,2-SafeWater(p));world.state.water.Add(new WaterLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,source="House drinking-water tap",process="Safe drinking water",litres=need2});world.state.ledger.arrivalWaterL+=need2;SetAction(p,"Filling drinking water","I filled my carried drinking-water supply from the house tap.");},ValueWeights("Self-preservation",thirst*.9f+.15f,"Security",.15f),2);
   // Takes the first carried (structureId 0) lot that is not eligible and boils at most 1 L of it
   // per session. The JSON round trip copies every serialized field of the source, so salt and
   // chemicals carry over; only the id, volume and process change, and pathogens are cut to 0.5%.
   var unsafeLot=world.state.water.FirstOrDefault(w=>w.ownerId==p.id&&w.structureId==0&&w.litres>.05f&&!w.Eligible);if(unsafeLot!=null)addAt("home-boil","Boil water in the kitchen","The kitchen stove can heat water; boiling will not remove dissolved salt or chemicals.",house.position+new Vector3(1.5f,0,3),()=>{float vol=Mathf.Min(1,unsafeLot.litres);unsafeLot.litres-=vol;var z=JsonUtility.FromJson<WaterLot>(JsonUtility.ToJson(unsafeLot));z.id=world.state.nextLot++;z.litres=vol;z.pathogens*=.005f;z.process="Boiled on house stove";world.state.water.Add(z);SetAction(p,"Treating water","I boiled a measured portion on the kitchen stove. Dissolved salt and chemicals remain.");},ValueWeights("Self-preservation",thirst*.85f+.15f,"Security",.2f),5);
   // Cooks up to 0.4 kg per session from the first carried, unspoiled, inedible lot whose species
   // needs cooking. The copied portion gets toxin 0, ambient storage and the current hour, and
   // 0.02 kg is added to the carried waste.
   var raw=world.state.food.FirstOrDefault(f=>f.ownerId==p.id&&f.structureId==0&&f.kg>.005f&&!f.spoiled&&!LivingWorld.IsEdible(f)&&LivingWorld.Species[f.species].preparation=="Cook");if(raw!=null)addAt("home-cook","Cook a meal in the kitchen","This house has a safe stove, utensils and a water tap.",house.position+new Vector3(0,0,3),()=>{float vol=Mathf.Min(.4f,raw.kg);if(vol<=0)return;raw.kg-=vol;var z=JsonUtility.FromJson<FoodLot>(JsonUtility.ToJson(raw));z.id=world.state.nextLot++;z.kg=vol;z.preparation="Cooked";z.storage="Ambient";z.toxin=0;z.hour=world.state.hour;world.state.food.Add(z);p.routine.wasteCarriedKg+=.02f;SetAction(p,"Cooking","I prepared an actual portion on the kitchen stove.");},ValueWeights("Self-preservation",hunger*.85f+.2f,"Comfort",.2f),5);
  }
  var bathroom=Bathroom(p);
  if(bathroom!=null)
  {
   // Both bathroom options share one spot 4 units along x from the bathroom. Both completions
   // clear bathroomUntil, which releases the reservation made by BeginLivingAction.
   Vector3 spot=bathroom.position+new Vector3(4,0,0);
   // Weights grow with powers of the bladder level: at 60, self-preservation is 0.6^3*1.5 = 0.324
   // and comfort is 0.6^2*1.5 = 0.54.
   if(p.routine.bladder>30)addAt("home-toilet","Use the bathroom","My bladder needs attention; there is a private working bathroom.",spot,()=>{p.routine.bladder=0;p.routine.hygiene=Mathf.Max(0,p.routine.hygiene-2);p.routine.lastToilet=state.simulationSeconds;p.routine.toilets++;bathroom.bathroomUntil=0;SetAction(p,"Using bathroom","I used the toilet, flushed it and washed my hands.");},ValueWeights("Self-preservation",Mathf.Pow(p.routine.bladder/100,3)*1.5f,"Comfort",Mathf.Pow(p.routine.bladder/100,2)*1.5f),1);
   if(p.routine.hygiene<70)addAt("home-wash","Wash and change","I can wash with clean water and soap.",spot,()=>{p.routine.hygiene=100;p.routine.lastWash=state.simulationSeconds;p.routine.washes++;bathroom.bathroomUntil=0;SetAction(p,"Washing","I washed with clean water and soap.");},ValueWeights("Security",(100-p.routine.hygiene)/100*.6f,"Comfort",(100-p.routine.hygiene)/100*1.4f),3);
  }
  // Outside Paradise only the outdoor fallbacks are offered. The return means the market,
  // workshop, first-aid and commons options below exist only in Paradise.
  if(!Paradise)
  {
   // Picks the nearest remembered site where no water was seen and a retry is allowed, so waste
   // stays away from known water.
   if(p.routine.bladder>65)
   {var site=p.siteMemories.Where(m=>!m.waterSeen&&CanRetry(p,"route-"+m.id)).Select(m=>world.state.cells[m.id]).OrderBy(c=>(At(c)-p.position).sqrMagnitude).FirstOrDefault();if(site!=null)addAt("outdoor-toilet","Use a private sanitation spot","I need a private place away from drinking-water collection.",At(site)+Vector3.right*3,()=>{p.routine.bladder=0;p.routine.hygiene=Mathf.Max(0,p.routine.hygiene-5);p.routine.toilets++;SetAction(p,"Sanitation","I buried waste away from water and food collection.");},ValueWeights("Comfort",p.routine.bladder/100,"Self-preservation",.4f),5);}
   // This option is added directly rather than through addAt, so it runs where the person stands.
   // Hygiene rises by 50 but stops at 85, below the 100 that the home wash gives.
   if(Fresh(Cell(p))&&p.routine.hygiene<50)add("outdoor-wash","Wash near freshwater","I can clean myself with available fresh water.",()=>{p.routine.hygiene=Mathf.Min(85,p.routine.hygiene+50);p.routine.washes++;SetAction(p,"Washing","I washed away from the drinking-water collection point.");},false,ValueWeights("Comfort",(100-p.routine.hygiene)/100,"Security",.2f),5);
   return;
  }
  var market=state.structures.FirstOrDefault(s=>s.kind=="Market"&&!s.destroyed&&!s.burning);
  // Food tops PotentialFood up toward 1.2, split 65% sealed cooked grain and 35% raw grain: at 0.4
  // the amount is 0.8, giving 0.52 kg and 0.28 kg. Water is 2 minus SafeWater. The
  // self-preservation weight uses whichever of hunger or thirst triggered the trip, the larger if
  // both did.
  if(market!=null&&(PotentialFood(p)<.7f||SafeWater(p)<.8f))
   addAt("home-market","Collect market supplies","The market has supplies; I must collect and carry reasonable amounts.",market.position+new Vector3((p.id%4-1.5f)*2f,0,-4),()=>{float f=Mathf.Max(0,1.2f-PotentialFood(p)),wv=Mathf.Max(0,2-SafeWater(p));if(f>0){world.state.food.Add(new FoodLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,hour=world.state.hour,species="Hardy grain",preparation="Cooked",kg=f*.65f,storage="Sealed dry",waterActivity=.55f});world.state.food.Add(new FoodLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,hour=world.state.hour,species="Hardy grain",kg=f*.35f});world.state.ledger.arrivalFoodKg+=f;}if(wv>0){world.state.water.Add(new WaterLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,source="Market drinking water",process="Safe sealed drinking water",litres=wv});world.state.ledger.arrivalWaterL+=wv;}p.routine.marketTrips++;p.routine.lastMarket=state.simulationSeconds;SetAction(p,"Collecting supplies","I collected "+f.ToString("0.00")+" kg food and "+wv.ToString("0.00")+" L drinking water. The market stock is unlimited; my carried supplies are finite.");},ValueWeights("Self-preservation",Mathf.Max(PotentialFood(p)<.7f?hunger:0,SafeWater(p)<.8f?thirst:0)*.9f+.2f,"Security",.2f),4);
  var work=state.structures.FirstOrDefault(s=>s.kind=="Workshop"&&!s.destroyed&&!s.burning);
  // Requires age 15 or more, energy above 40, more than 14400 s (four hours) since the last
  // session, and hydration and nutrition above 45.
  if(work!=null&&p.age>=15&&p.energy>40&&state.simulationSeconds-p.routine.lastWork>3600*4&&p.hydration>45&&p.nutrition>45)
   addAt("home-work","Work on a practical project","I can use the workshop to practice a skill I already have, with suitable tools.",work.position+new Vector3((p.id%4-1.5f)*2f,0,-4),()=>{
    // Construction skill of 40 or more takes precedence over an electrical specialty, and everyone
    // else gets general tools.
    string tool=p.Skill("Construction")>=40?"Carpentry hand tools":(p.careerSpecialty.ToLower().Contains("electric")?"Electrical test tools":"General hand tools");
    // A tool already in the gear list is not issued again, so toolsIssued counts only new issues.
    if(!p.gear.Any(g=>g.name==tool)){p.gear.Add(new SupplyItem{name=tool,kg=1,count=1});work.toolsIssued++;}
    p.routine.lastWork=state.simulationSeconds;p.routine.workSessions++;p.energy=Mathf.Max(0,p.energy-3);
    SetAction(p,"Workshop practice","I practiced an existing practical skill using "+tool+". Equipment did not grant a new qualification.");
   },ValueWeights("Independence",.25f,"Discovery",.45f,"Comfort",.08f),8);
  // Needs a standing workshop, illness or injury above 8, and six hours since the last treatment.
  // Each use lowers injury by 3 and illness by 1.
  if(work!=null&&(p.Condition("Illness")>8||p.Condition("Injury")>8)&&state.simulationSeconds-p.routine.lastMedical>6*3600d)
   addAt("home-firstaid","Use first-aid supplies","There are basic supplies for cleaning and dressing minor injuries.",work.position+Vector3.right*4,()=>{p.routine.lastMedical=state.simulationSeconds;p.Change("Injury",-3);p.Change("Illness",-1);SetAction(p,"First aid","I cleaned and dressed minor injuries; this does not cure serious disease.");},ValueWeights("Self-preservation",.6f,"Security",.4f),5);
  var commons=state.structures.FirstOrDefault(s=>s.kind=="Commons");
  // Offered only when the person is more than 10 units away, with the flag true and an action that
  // only walks there. The offset (p.id%6-2.5)*2 spreads people from -5 to 5 along x.
  if(commons!=null&&p.energy>45&&p.hydration>55&&p.nutrition>55&&state.simulationSeconds-p.routine.lastWork>3600&&Vector3.Distance(p.position,commons.position)>10)
   add("home-social","Visit the common garden","A shared place offers company and a change of scene.",()=>GoToPosition(p,commons.position+new Vector3((p.id%6-2.5f)*2f,0,0),"I want to spend time in the shared garden."),true,ValueWeights("Comfort",.12f+p.Condition("Loneliness")/100*.5f,"Community welfare",.1f),8);
 }
 /// <summary>
 /// Formats the routine counters into three display lines. InitializeRoutine is called first, as in
 /// LivingChoices and ReviewHorizon.
 /// </summary>
 public string RoutineSummary(Person p)
 {
  InitializeRoutine(p);
  return "Awake / sleep pressure "+p.routine.awakeHours.ToString("0.0")+" h · hygiene "+p.routine.hygiene.ToString("0")+" · bladder "+p.routine.bladder.ToString("0")+" / 100\nMarket trips "+p.routine.marketTrips+" · meals "+p.routine.meals+" · bed rests "+p.routine.sleeps+"\nWashes "+p.routine.washes+" · toilet visits "+p.routine.toilets+" · cleaning "+p.routine.cleanings+" · workshop sessions "+p.routine.workSessions;
 }
 /// <summary>
 /// Maps an action key to a project category by substring, and the first matching test wins. A key
 /// containing both wash and water therefore maps to hygiene. The travel- keys from LivingChoices
 /// map like their targets because those tests use Contains. Returns an empty string when nothing
 /// matches, which SelectHorizonAction treats as no project.
 /// </summary>
 string ProjectFor(string key)
 {
  if(key.Contains("market"))return "provisions";
  if(key.Contains("toilet"))return "sanitation";
  if(key.Contains("wash")||key.Contains("clean"))return "hygiene";
  if(key.Contains("firstaid"))return "health";
  if(key.Contains("home-work"))return "work";
  if(key.Contains("home-social")||key.Contains("discussion")||key.Contains("alliance"))return "connection";
  if(key.Contains("experiment")||key.Contains("idea"))return "experiment";
  if(key.Contains("escape")||key.Contains("raft"))return "escape";
  if(key.Contains("signal")||key.Contains("horizon"))return "rescue";
  if(key.Contains("shelter")||key.Contains("home-claim"))return "shelter";
  if(key.Contains("care")||key.StartsWith("family"))return "family";
  if(key.Contains("sleep")||key=="rest")return "rest";
  // drink and rain match only as whole keys, not as parts of longer keys.
  if(key.Contains("water")||key.Contains("home-tap")||key.Contains("home-boil")||key=="drink"||key=="rain")return "water";
  if(key.Contains("food")||key.Contains("forage")||key.Contains("cook")||key.Contains("eat")||key=="fish")return "food";
  if(key.Contains("fire")||key.Contains("fuel")||key.Contains("pit-"))return "fire";
  if(key.Contains("location")||key.Contains("route-card"))return "location";
  if(key.Contains("explore"))return "explore";
  return "";
 }
 string ProjectTitle(string key)
 {
  switch(key)
  {
   case "provisions":return "Bring useful supplies home";
   case "sanitation":return "Find and use a suitable toilet";
   case "hygiene":return "Keep myself and my living space clean";
   case "health":return "Attend to my health";
   case "work":return "Complete a practical workshop session";
   case "connection":return "Build or maintain social connections";
   case "experiment":return "Test an idea against real evidence";
   case "escape":return "Investigate a safe way off the island";
   case "rescue":return "Improve my chances of being rescued";
   case "shelter":return "Secure suitable shelter";
   case "family":return "Find or stay close to my family / dependent";
   case "rest":return "Recover enough energy";
   case "water":return "Secure drinking water";
   case "food":return "Secure and prepare usable food";
   case "fire":return "Establish usable warmth or preparation heat";
   case "location":return "Work out where I might be";
   case "explore":return "Learn about a new part of the island";
   default:return "Assess my next project";
  }
 }
 /// <summary>
 /// Measures progress toward a category, mostly in 0..1; ReviewHorizon treats 0.99 as complete.
 /// </summary>
 float ProjectProgress(Person p,string key)
 {
  switch(key)
  {
   // Either a full body or carried water counts: hydration 68 alone gives 68/85 = 0.8.
   case "water":return Mathf.Clamp01(Mathf.Max(p.hydration/85f,SafeWater(p)));
   case "food":return Mathf.Clamp01(Mathf.Max(p.nutrition/85f,CarriedCalories(p)/800f));
   case "rest":
    if(Home(p)==null)return Mathf.Clamp01(p.energy/90f);
    // With a home, time awake also counts: 14 hours awake caps rest at (18-14)/8 = 0.5 even at
    // full energy.
    return Mathf.Min(Mathf.Clamp01(p.energy/90f),Mathf.Clamp01((18f-p.routine.awakeHours)/8f));
   // Without a shelter, gathered wood counts for at most half: 5 wood gives 0.5.
   case "shelter":return p.shelter?1:Mathf.Clamp01(p.wood/5f)*.5f;
   case "sanitation":return 1-p.routine.bladder/100f;
   case "hygiene":return p.routine.hygiene/100f;
   case "fire":return p.fire?1:Mathf.Clamp01(p.wood/2f)*.5f;
   case "provisions":return Mathf.Min(Mathf.Clamp01(Food(p)),Mathf.Clamp01(SafeWater(p)/1.5f));
   // Counts as done only within 60 seconds of the last workshop session.
   case "work":return state.simulationSeconds-p.routine.lastWork<60?1:0;
   case "location":return p.locationTheory.analyzed?1:0;
   // Counts sites learned since the baseline set when the project started, so two new sites
   // complete it.
   case "explore":return Mathf.Clamp01((p.knownSites.Count-p.plan.baseline)/2f);
   case "escape":return Mathf.Clamp01(p.raft/3f);
   // Done when any living parent or child is within 8 units.
   case "family": return p.relationships.Where(b=>b.family=="Parent"||b.family=="Child").Select(b=>state.people.Find(q=>q.id==b.other&&!q.dead)).Any(q=>q!=null&&Vector3.Distance(q.position,p.position)<8)?1:0;
   // Other categories return the stored progress, so ReviewHorizon sees no gain and stalls them
   // after two hours unless stored progress already reaches 0.99.
   default:return p.plan.progress;
  }
 }
 /// <summary>
 /// Re-evaluates the life direction at most every 21600 s (six hours), and a directionReview below
 /// 0 forces the first review. It then completes the active project at 0.99 progress or stalls it
 /// after 7200 s without a counted gain.
 /// </summary>
 public void ReviewHorizon(Person p)
 {
  InitializeRoutine(p);
  if(p.plan==null)p.plan=new HorizonPlan();
  var h=p.plan;if(h.remembered==null)h.remembered=new List<ProjectMemory>();
  if(h.directionReview<0||state.simulationSeconds-h.directionReview>=21600)
  {
   string key,assumption;float conf;
   // Branch order decides the direction. Children under 7 always get family; next comes a strong
   // home- motivation with rescue belief above 45; then rescue belief of 60 or more. Escape
   // follows when the rescue-and-home weight plus willingness to leave over 100 exceeds 1.1, and
   // otherwise home at confidence 55.
   if(p.age<7){key="family";assumption="I depend on a familiar adult for safety.";conf=80;}
   else if(p.motivations.Any(m=>m.key.StartsWith("home-")&&m.intensity>75)&&Belief(p,"rescue")>45){key="reunite";assumption="I miss my family at home and still expect help.";conf=Belief(p,"rescue");}
   else if(Belief(p,"rescue")>=60){key="rescue";assumption="I expect help, although I have not verified that rescuers are coming.";conf=Belief(p,"rescue");}
   else if(Weight(p,"Rescue and home")+p.Trait("Willingness to leave")/100>1.1f){key="escape";assumption="Rescue seems uncertain. I want to investigate a safe route home, not simply launch blindly.";conf=100-Belief(p,"rescue");}
   else {key="home";assumption="I need dependable daily life here for now. This does not commit me to staying forever.";conf=55;}
   string title=key=="family"?"Remain safe with a trusted adult":key=="reunite"?"Survive and reunite with family at home":key=="rescue"?"Stay alive until rescue":key=="escape"?"Find a safe way off the island":"Establish a secure life on the island for now";
   // The change is logged and voiced only when the key differs. A review that picks the same
   // direction stays silent but still refreshes the title, assumption, confidence (clamped to
   // 10..95) and review time.
   if(h.directionKey!=key){Record(p,"Direction changed",title+". "+assumption);Thought(p,assumption,true,"horizon");}
   h.directionKey=key;h.direction=title;h.assumptions=assumption;h.confidence=Mathf.Clamp(conf,10,95);h.directionReview=state.simulationSeconds;
  }
  if(string.IsNullOrEmpty(h.projectKey))return;
  float now=ProjectProgress(p,h.projectKey);
  // Only a gain of more than 0.02 resets the stall timer and clears the obstacle. Smaller gains
  // are kept back until they add up to one; a fall is followed at once.
  if(now>h.progress+.02f){h.lastProgress=state.simulationSeconds;h.obstacle="";h.progress=now;}else if(now<h.progress)h.progress=now;
  // Completion clears the key and returns before the stall test runs.
  if(now>=.99f){RememberProject(p,"Completed","The intended result is available now.");h.projectKey="";h.project="No active project";h.status="Completed";return;}
  // Stalling clears only projectKey. The Stalled memory lets ProjectSupport penalise this category
  // for 30 minutes.
  if(state.simulationSeconds-h.lastProgress>7200){RememberProject(p,"Stalled","No measurable progress for two hours; I need a different approach or project.");h.obstacle="No measurable progress; reconsidering approach";h.status="Stalled";h.projectKey="";}
 }
 /// <summary>
 /// Stores the current project at the head of the remembered list, so it runs newest first and
 /// removing index 40 drops the oldest entry. It does nothing without an active key, so callers
 /// must call it before clearing the key.
 /// </summary>
 void RememberProject(Person p,string status,string why)
 {
  if(string.IsNullOrEmpty(p.plan.projectKey))return;
  p.plan.remembered.Insert(0,new ProjectMemory{key=p.plan.projectKey,title=p.plan.project,status=status,reason=why,changed=state.simulationSeconds,progress=p.plan.progress});
  if(p.plan.remembered.Count>40)p.plan.remembered.RemoveAt(40);
  Record(p,"Project "+status.ToLower(),p.plan.project+". "+why);
 }
 /// <summary>
 /// Scores an action key. It returns -15 if the key's category stalled within 1800 s, and 0 with no
 /// active project, hydration below 25, nutrition below 20 or fire danger, so urgent needs win. A
 /// matching key gets 1 to 8 over 24 planning hours, minus 0.5% per stress point: 12 hours and
 /// stress 40 give 4.5*0.8 = 3.6.
 /// </summary>
 float ProjectSupport(Person p,string key)
 {
  if(p.plan!=null&&p.plan.remembered.Any(m=>m.key==ProjectFor(key)&&m.status=="Stalled"&&state.simulationSeconds-m.changed<1800))return -15f;
  if(p.plan==null||string.IsNullOrEmpty(p.plan.projectKey)||p.hydration<25||p.nutrition<20||ImmediateFireDanger(p))return 0;
  return ProjectFor(key)==p.plan.projectKey?Mathf.Lerp(1,8,Mathf.Clamp01(p.development.planningHours/24))*(1-p.Condition("Stress")*.005f):0;
 }
 /// <summary>
 /// Called with the chosen action. It records the immediate step, and when the key maps to a
 /// different non-empty category it interrupts the current project and starts the new one.
 /// </summary>
 void SelectHorizonAction(Person p,string key,string title)
 {
  ReviewHorizon(p);
  var h=p.plan;h.immediate=title;h.nextStep=title;
  string project=ProjectFor(key);
  if(project==""||project==h.projectKey)return;
  if(h.projectKey!="")RememberProject(p,"Interrupted","Another action currently matters more: "+title+". I may return to this project.");
  // Resuming changes only the log wording; progress is measured again from the current state, not
  // restored from memory.
  bool resuming=h.remembered.Any(m=>m.key==project&&m.status=="Interrupted");
  // baseline fixes the known-site count for the explore measure, and lastProgress restarts the
  // two-hour stall clock.
  h.projectKey=project;h.project=ProjectTitle(project);h.baseline=p.knownSites.Count;h.progress=0;h.status="Active";h.started=h.lastProgress=state.simulationSeconds;h.progress=ProjectProgress(p,project);h.obstacle="";
  Record(p,resuming?"Project resumed":"Project chosen",h.project+". Next step: "+title+". Overall direction: "+h.direction);
 }
}
}
