/*
 * Builds the list of actions a person could take next, each with a score, an action to run and a
 * flag saying whether it moves them. It also holds the handlers for drinking, collecting water,
 * fishing and the wood-built shelter, signal and raft. Choices reads the person's needs, the
 * current cell, the world's water and food lots, site memories and relationships, then calls the
 * local Add for each option it allows. The extra choice methods near the end receive that same
 * Add. Choices also writes to state: it sets the person's fire flag and refreshes bond sightings
 * for adults nearby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex {
public partial class SurvivorEngine {
 /// <summary>
 /// Returns every option that passes its gates, each already scored. A need that is nearly met
 /// usually still yields a low-scoring option rather than none, so the caller can compare them all.
 /// </summary>
 List<Choice> Choices(Person p){
 // The fire flag is refreshed first because the fuel, warmth and treatment checks below read
 // p.fire. c is the cell the person stands in, and every local check uses it.
 InitializeValues(p); p.fire=NearbyFire(p,6)!=null; var result=new List<Choice>(); var c=Cell(p);
 // Each factor is a value term times the person's own weight for that value (0 to 100, read as a
 // fraction). The score is their sum on a 0 to 100 scale less one point per hour the action takes.
 void Add(string id,string label,string reason,Action act,bool moves,Dictionary<string,float> v,float duration){var factors=v.Select(x=>new Score(x.Key,Weight(p,x.Key)*x.Value)).ToList();result.Add(new Choice{record=new ConsideredAction{key=id,title=label,reason=reason,score=factors.Sum(f=>f.value)*100f-duration,factors=factors},execute=act,movement=moves});}
 // A dependent person looks first for a remembered bond in the temporary caregiver role, and only
 // then for the assigned caregiver alive at the same site. Following is offered only when that
 // adult is more than 8 units away and was seen within 24 hours at a known site. For example,
 // dependence 60 and separation distress 50 give a Security term of 60/60 + 50/100 = 1.5.
 if(p.development.adultDependence>0f){var d=p.development;var previousCaregiver=state.people.Find(q=>q.id==d.temporaryCaregiver&&!q.dead&&q.siteId==p.siteId); var remembered=p.relationships.Where(b=>b.careRole=="Temporary caregiver").Select(b=>Find(b.other)).FirstOrDefault(q=>q!=null); var safe=remembered??previousCaregiver; if(safe!=null&&CanPursuePerson(p,safe)&&Vector3.Distance(safe.position,p.position)>8f){var familiarity=p.BondWith(safe); if(familiarity.lastSeenSite>=0&&world.state.hour-familiarity.lastSeenHour<24)Add("follow-care-"+safe.id,"Stay near "+safe.name,"A familiar adult can offer safety and help; I remember where they were seen.",()=>GoToKnownPerson(p,safe,"I want to stay near "+safe.name+"."),true,ValueWeights("Security",d.adultDependence/60f+d.separationDistress/100f,"Family duty",remembered!=null?1f:0.25f),5f);}
 // This branch runs only when neither caregiver was found. It considers adults at the site who are
 // not dependent themselves, with Caregiving at least 42 and executive function and orientation at
 // least 35. Each of them is marked as seen this hour and at this site before any filter, so the
 // sighting is refreshed even when no request follows.
 if(safe==null)foreach(var adult in state.people.Where(q=>q!=p&&!q.dead&&q.siteId==p.siteId&&q.development.adultDependence<=0&&q.Condition("Caregiving")>=42&&q.cognitiveHealth.executiveFunction>=35&&q.cognitiveHealth.orientation>=35)){var fam=p.BondWith(adult);fam.lastSeenHour=world.state.hour;fam.lastSeenSite=adult.siteId;
 // An adult is skipped when trust is below 25, resentment is above 50, or a recent care request to
 // them is still in its retry wait.
 if(fam.trust<25||fam.resentment>50||!CanRetry(p,"care-"+adult.id))continue; var target=adult; Add("seek-care-"+target.id,"Ask "+target.name+" for help","I am separated from my caregiver; a nearby adult might let me stay with them.",()=>AskForCare(p,target),true,ValueWeights("Security",d.adultDependence/55f+d.separationDistress/100f,"Family duty",.4f,"Comfort",.2f),6f);} }
 // This covers people who depend on p as caregiver, through the assigned id or a remembered care
 // bond. Anyone within 50 units is close enough to need nothing. Between 50 and 180 units, waiting
 // is offered if MayWaitForDependent allows it. Otherwise p walks back toward them, which takes 10
 // hours instead of 3 and moves p.
 foreach(var dependent in state.people.Where(q=>q!=p&&!q.dead&&q.siteId==p.siteId&&q.development.adultDependence>40&&q.development.separationDistress>=22&&(q.development.temporaryCaregiver==p.id||q.relationships.Any(b=>b.careRole=="Temporary caregiver"&&b.other==p.id)))){var familiarity=p.relationships.Find(b=>b.other==dependent.id);if(!CanPursuePerson(p,dependent)||familiarity==null||familiarity.lastSeenSite<0||world.state.hour-familiarity.lastSeenHour>24)continue;if(Vector3.Distance(p.position,dependent.position)<50f)continue;var waitingFor=dependent;if(Vector3.Distance(p.position,dependent.position)<180f&&MayWaitForDependent(p,dependent))Add("wait-care-"+dependent.id,"Wait for "+dependent.name,"The person I agreed to assist is falling behind.",()=>WaitForDependent(p,waitingFor),false,ValueWeights("Community welfare",1.2f,"Security",.25f),3f);else Add("return-care-"+dependent.id,"Look for "+dependent.name,"I can return toward where the person in my care was last seen.",()=>ApproachDependent(p,waitingFor),true,ValueWeights("Community welfare",1.2f,"Security",.3f),10f);}
 // Need terms grow with the square of the deficit, so small shortfalls barely count. Hydration 40
 // gives (0.6)² × 2.7 = 0.97, and hydration 80 gives only 0.11. Cold is 0 at 17 °C and rises to 1
 // at −3 °C. Rain heavier than 1 mm an hour adds 0.2, so col can reach 1.2.
 float th=Mathf.Pow(1f-p.hydration/100f,2)*2.7f,hu=Mathf.Pow(1f-p.nutrition/100f,2)*2.5f,en=Mathf.Pow(1f-p.energy/100f,2)*2.2f,col=Mathf.Clamp01((17-world.state.temperatureC)/20f)+(world.state.rainMmHour>1?.2f:0);
 // A shelter counts as cover only when it is not burning and lies within 12 units. The first
 // safe water the person carries is used, and the 96 cutoff avoids offering a drink for a negligible
 // gain.
 bool covered=p.shelter&&Structure(p.shelterStructureId)?.burning!=true&&Vector3.Distance(p.position,p.shelterPosition)<12; var drink=world.state.water.FirstOrDefault(w=>w.ownerId==p.id&&w.structureId==0&&w.litres>0&&w.Eligible); if(drink!=null&&p.hydration<96)Add("drink","Drink water","Drinking my stored safe water would relieve thirst.",()=>DrinkWater(p,drink),false,ValueWeights("Self-preservation",th,"Comfort",th*.3f),2);
 // The carried edible lots are sorted by quality, then grouped by whether they are restricted, so at most
 // two lots are offered: the least fresh permitted lot and the least fresh restricted one.
 // Self-preservation scales with calories up to a 480 kcal meal, so a 240 kcal meal gets half
 // weight. Human remains replace the religious penalty with a fixed -1.5.
 foreach(var lot in world.state.food.Where(f=>f.ownerId==p.id&&f.structureId==0&&f.kg>.01f&&LivingWorld.IsEdible(f)).OrderBy(f=>f.quality).GroupBy(f=>Restricted(p,f.species)).Select(g=>g.First()).ToArray()){if(p.nutrition>=96||MealCalories(p,lot.species)<3)continue;bool restricted=Restricted(p,lot.species);float share=Mathf.Clamp01(MealCalories(p,lot.species)/480f);var values=ValueWeights("Self-preservation",hu*share,"Comfort",hu*.3f*share);if(restricted)values["Religious conviction"]=-DietConflict(p);if(lot.species=="Human remains"){values["Community welfare"]=-RemainsAversion(p)/65f;values["Religious conviction"]=-1.5f;}
 // A restricted lot gets its own key, label and reason. That lets a permitted meal and a
 // restricted meal compete side by side, and EatChosen learns which one was picked.
 Add(restricted?"eat-exception":"eat",restricted?"Eat against my food practice":"Eat stored food",restricted?"Food is available, but eating it conflicts with my personal practice.":"A meal would relieve hunger.",()=>EatChosen(p,lot,restricted),false,values,3);}
 // The 0.12 floor keeps stream collection on the list even with no thirst, as long as less than 3
 // is carried.
 if(Fresh(c)&&Water(p)<3)Add("collect-water","Collect stream water","I can collect water here; it will need treatment.",()=>CollectWater(p,"Stream"),false,ValueWeights("Self-preservation",th*.85f+.12f,"Security",.2f),8);
 // Rain collection needs rainfall above 0.5 mm an hour and more than 1 litre standing in the cell.
 // CollectWater then removes exactly 1 litre from that standing water.
 if(world.state.rainMmHour>.5f&&c.soilL>1&&Water(p)<3)Add("rain","Collect rain","Rain offers an immediate chance to collect water.",()=>CollectWater(p,"Rain"),false,ValueWeights("Self-preservation",th+.12f,"Security",.15f),6);
 // Sites are sorted by −confidence + height gain/1000 + standing water/100, lowest first. A site
 // with confidence 0.8 that is 50 units higher and holds 2 litres scores −0.8 + 0.05 + 0.02 =
 // −0.73. Both climbing and standing water push a site down the order.
 var site=p.siteMemories.Where(m=>m.waterSeen&&world.state.cells[m.id].soilL>.5f).OrderBy(m=>-m.waterConfidence+(world.state.cells[m.id].height-c.height)/1000+world.state.cells[m.id].soilL/100).FirstOrDefault();
 // Travel to remembered water is offered only away from fresh water and when less than 0.5 is
 // carried.
 if(site!=null&&!Fresh(c)&&Water(p)<.5f)Add("seek-water","Travel to remembered water","My remembered information suggests water at site "+site.id+".",()=>Go(p,world.state.cells[site.id],"I am going to the water I remember at site "+site.id+"."),true,ValueWeights("Self-preservation",th*.8f+.1f,"Security",.15f),10);
 // Only carried water that fails eligibility but has salt below 0.5 g/L and chemicals below 0.05
 // counts as treatable by boiling. A meal candidate is unspoiled food that is not yet edible and
 // whose species needs cooking.
 var untreated=world.state.water.FirstOrDefault(w=>w.ownerId==p.id&&w.structureId==0&&w.litres>0&&!w.Eligible&&w.saltGPerL<.5f&&w.chemicals<.05f);var meal=world.state.food.FirstOrDefault(f=>f.ownerId==p.id&&f.structureId==0&&f.kg>0&&!f.spoiled&&!LivingWorld.IsEdible(f)&&LivingWorld.Species[f.species].preparation=="Cook");
 // The whole preparation block is built only when Home(p) returns null. Fuel need scales with fuel
 // moisture: 2 litres at moisture 0.5 need 2 × 0.15 × 1.5 = 0.45 kg, and a meal needs 0.5 × 1.5 =
 // 0.75 kg. Fuel counts as active when a fire is near or at least 1 kg of wood is carried, and the
 // fire covers the need or at least 0.1 kg is carried.
 if(untreated!=null||meal!=null){if(Home(p)==null){var need=Mathf.Max(untreated!=null?th:0,meal!=null?hu:0);var fuelNeed=Mathf.Max(untreated!=null?untreated.litres*.15f*(1f+c.fuelMoisture):0,meal!=null?(.5f)*(1f+c.fuelMoisture):0);var nearby=NearbyFire(p,6);var availableFire=nearby==null?0:FireFuel(nearby);bool activeFuel=(p.fire||p.wood>=1)&&(availableFire>=fuelNeed||p.wood>=.1f);
 // With fallen wood here, gathering is offered. Otherwise a remembered wood site is used unless it
 // is nearly bare, meaning live wood at most 8% of its capacity and fallen wood below 0.05.
 if(!activeFuel){if(c.fallenWoodKg>.1)Add("fuel-treatment","Gather fuel for preparation","My water or food needs preparation, which requires fuel.",()=>Gather(p),false,ValueWeights("Self-preservation",need*.65f+.12f,"Security",.15f),9);
 else{var site2=p.siteMemories.Where(m=>m.woodSeen>.1f&&!(world.state.cells[m.id].liveWoodKg<=.08f*world.state.cells[m.id].woodCapacityKg&&world.state.cells[m.id].fallenWoodKg<.05f)).OrderBy(m=>-Mathf.Min(1,m.woodSeen)+(world.state.cells[m.id].height-c.height)/1000f).FirstOrDefault();if(site2!=null)Add("seek-fuel","Seek remembered fallen wood","There is no fallen wood here. I remember seeing some elsewhere.",()=>Go(p,world.state.cells[site2.id],"I am going to fallen wood I remember."),true,ValueWeights("Self-preservation",need*.65f+.12f,"Security",.15f),12);}}
 else if(!p.fire&&CanRetry(p,"safe-fire-site"))Add("fire-treatment","Try to light a preparation fire","A fire would let me prepare my supplies.",()=>LightCampfire(p),false,ValueWeights("Self-preservation",need*.75f+.12f,"Security",.16f),10);
 else{if(untreated!=null&&availableFire>=untreated.litres*.15f*(1f+c.fuelMoisture))Add("treat-water","Boil collected water","Treatment can reduce biological contamination.",()=>{var f=NearbyFire(p,6);if(f!=null&&Fuel(p,()=>WaterOperations.Treat(world,untreated,"Boil"))&&CanRetry(p,"safe-fire-site")){p.Change("Injury",.010f);SetAction(p,"Treating water","I boiled my collected water over the fire.");}else RememberFailedAttempt(p,"safe-fire-site",900,"I could not use the fire to prepare my supplies.");},false,ValueWeights("Self-preservation",th+.15f,"Security",.2f),8);
 // The cooking check uses the same 0.5 × (1 + moisture) fuel need as above. A restricted species
 // costs only 40% of the usual diet-conflict penalty here. When run, the action checks the fire,
 // the food and the retry wait again, because they may have changed since scoring. Any failure
 // blocks "safe-fire-site" for 900.
 if(meal!=null&&availableFire>=.5f*(1f+c.fuelMoisture)){var restrictedMeal=Restricted(p,meal.species);var mealV=ValueWeights("Self-preservation",hu*.8f+.1f,"Security",.1f);if(restrictedMeal)mealV["Religious conviction"]=-DietConflict(p)*.4f;Add("cook","Cook food","Cooking would make this food usable, subject to my own food practice.",()=>{var f=NearbyFire(p,6);if(f!=null&&meal.kg>0&&CanRetry(p,"safe-fire-site")&&Fuel(p,()=>world.Prepare(meal,"Cook")))SetAction(p,"Cooking",restrictedMeal?"I cooked this food despite my food practice.":"I cooked food over the fire.");else RememberFailedAttempt(p,"safe-fire-site",900,"I could not use the fire to prepare my supplies.");},false,mealV,8);}}}}
 // The −0.45 offset and the −0.7 Security term keep raw water below zero until thirst is severe.
 // At hydration 80 the Self-preservation term is 0.11 − 0.45 = −0.34, while at hydration 20 it is
 // 1.73 − 0.45 = 1.28.
 if(untreated!=null)Add("raw-water","Risk drinking untreated water","Untreated water could relieve thirst, but could make me ill.",()=>DrinkWater(p,untreated),false,ValueWeights("Self-preservation",th-.45f,"Comfort",th*.15f,"Security",-.7f),5);
 // Rest is always offered. Hours 0 to 4 of each day count as night and add 0.35 to the Comfort
 // term. The action adds 3 energy, capped at 100.
 Add("rest","Rest",world.state.hour%24<5?"It is night; rest could help me recover.":"Rest would recover energy.",()=>{p.energy=Mathf.Min(100,p.energy+3);SetAction(p,"Resting","I rested to recover energy.");},false,ValueWeights("Self-preservation",en*.65f,"Comfort",en+(world.state.hour%24<5?.35f:0)),2);
 // The walk ends at the shelter itself, by way of the cell nearest to it.
 if(p.shelter&&!covered&&Structure(p.shelterStructureId)?.burning!=true){Add("return-shelter","Return to shelter","My shelter could offer cover and a place to rest.",()=>GoToPosition(p,p.shelterPosition,"I am returning to my shelter."),true,ValueWeights("Self-preservation",col*.6f+en*.3f,"Comfort",col*.7f+en*.3f,"Security",.12f),10);}
 // Whether the local plant counts as food depends on its species' preparation: "None" or "Cook".
 var preparation=LivingWorld.Species[c.species].preparation;bool plantFood=preparation=="None"||preparation=="Cook";
 // Foraging only covers plants that are eaten raw or cooked. The score scales with calories from
 // at most 0.5 kg against a 480 kcal meal.
 if(plantFood&&Harvestable(c)>.025f&&Food(p)<2&&CanRetry(p,"forage-"+c.id)){var share=Mathf.Clamp01(Mathf.Min(.5f,Harvestable(c))*LivingWorld.Species[c.species].kcal/480f);Add("forage","Gather local food","About "+Harvestable(c).ToString("0.00")+" kg appears accessible in this patch.",()=>ForageWithFeedback(p),false,ValueWeights("Self-preservation",(hu*.8f+.15f)*share,"Security",.2f*share),9);}
 // Fishing needs a coastal cell, Fishing skill above 30, more than 0.2 kg of fish in the cell and
 // under 2 food carried. A restricted marine species costs 70% of the diet-conflict penalty.
 if(c.coastal&&p.Skill("Fishing")>30&&c.fishKg>.2f&&Food(p)<2){var values=ValueWeights("Self-preservation",hu*.7f+.12f,"Security",.12f);if(Restricted(p,c.marineSpecies))values["Religious conviction"]=-DietConflict(p)*.7f;Add("fish","Try fishing","Fishing could provide food, with uncertain success.",()=>Fish(p),false,values,12);}
 // Only the food memory with the highest confidence is used.
 var foodMemory=p.siteMemories.Where(m=>m.foodSeen>.05f).OrderBy(m=>-m.foodConfidence).FirstOrDefault();
 // Visiting remembered food is offered only when potential food is below 0.25 and the local patch
 // is not plant food or has 0.1 kg or less to harvest.
 if(foodMemory!=null&&PotentialFood(p)<.25f&&(!plantFood||!(Harvestable(c)>.1f)))Add("seek-food","Visit remembered food","Food was reported at site "+foodMemory.id+"; that information may be stale.",()=>Go(p,world.state.cells[foodMemory.id],"I am going to food I remember at site "+foodMemory.id+"."),true,ValueWeights("Self-preservation",hu*.65f+.10f,"Security",.1f),12);
 // Every Shelter structure in the state is considered, not only ones in knownShelters, which is
 // just checked for null. A near shelter that is unavailable is skipped. A far one is offered
 // without a check, and the action checks availability again on arrival. Near shelters take 3
 // hours and far ones take 9 and move the person.
 if(!p.shelter&&p.knownShelters!=null)foreach(var found in state.structures.Where(s=>s.kind=="Shelter")){bool near=Vector3.Distance(p.position,found.position)<12;if(near&&!ShelterAvailable(p,found))continue;Add((near?"use-shelter-":"check-shelter-")+found.id,near?"Use an existing shelter":"Check a remembered shelter","Existing cover may save work; I must check whether it is occupied.",()=>{if(near&&ShelterAvailable(p,found))UseExistingShelter(p,found);else Go(p,world.state.cells[found.cellId],"I am checking a shelter I remember.");},!near,ValueWeights("Self-preservation",col*.7f+.1f,"Comfort",col*.7f+.2f*en,"Security",.3f),near?3:9);}
 // Gathering happens only while carried wood is below the first tier's cost. Building happens only
 // once that cost is met, matching the check inside BuildShelter.
 if(!p.shelter){if(p.wood<TierWood[1]&&c.fallenWoodKg>.1f)Add("shelter-wood","Gather shelter materials","Wood would let me build cover.",()=>Gather(p),false,ValueWeights("Self-preservation",col*.4f+.12f,"Comfort",col*.4f+.15f,"Security",.25f),10);else if(p.wood>=TierWood[1])Add("shelter","Build a lean-to","A shelter could reduce exposure.",()=>BuildShelter(p),false,ValueWeights("Self-preservation",col*.7f+.15f,"Comfort",col*.7f+.15f,"Security",.3f),14);}
 // col exceeds 0.1 below 15 °C, and also in any rain over 1 mm an hour, since the rain bonus alone
 // is 0.2. Someone carrying 0.5 to 2 kg with fallen wood nearby is offered gathering, not
 // lighting.
 if(col>.1f&&!p.fire){if(p.wood<2&&c.fallenWoodKg>.1f)Add("warmth-fuel","Gather fuel for warmth","Fuel could help me keep warm.",()=>Gather(p),false,ValueWeights("Self-preservation",col*.6f,"Comfort",col*.65f),9);else if(p.wood>=.5f&&CanRetry(p,"safe-fire-site"))Add("warmth-fire","Try to light a warming fire","Warmth would reduce exposure and discomfort.",()=>LightCampfire(p),false,ValueWeights("Self-preservation",col*.8f,"Comfort",col),9);}
 // Only the single strongest aversion is acted on.
 var aversion=p.motivations.Where(m=>m.key.StartsWith("avoid-")).OrderByDescending(m=>m.intensity).FirstOrDefault();
 // Avoidance applies when the avoided person was seen within 24 hours at a cell within 260 units.
 // The neighbouring cell farthest from that sighting is chosen. It is offered only if it lies more
 // than 40 units farther away than the current cell.
 if(aversion!=null){var seen=p.relationships.Find(r=>r.other==aversion.targetPerson);if(seen!=null&&seen.lastSeenSite>=0&&world.state.hour-seen.lastSeenHour<24){var seenCell=world.state.cells[seen.lastSeenSite];if(Vector2.Distance(CellPoint(c),CellPoint(seenCell))<260){var away=edges[c.id].Select(i=>world.state.cells[i]).OrderByDescending(e=>Vector2.Distance(CellPoint(e),CellPoint(seenCell))).FirstOrDefault();if(away!=null&&Vector2.Distance(CellPoint(away),CellPoint(seenCell))>Vector2.Distance(CellPoint(c),CellPoint(seenCell))+40)Add("avoid-"+aversion.targetPerson,"Avoid "+Find(aversion.targetPerson).name,"My recent experience makes me want distance from this person.",()=>Go(p,away,"I want distance from "+Find(aversion.targetPerson).name+"."),true,ValueWeights("Security",aversion.intensity/65,"Independence",aversion.intensity/150),10);}}}
 // A parent or child is followed only when alive, pursuable, seen within 24 hours at a known site,
 // and farther than 8 units away (for people under 15) or 20 units (for others). People under 16
 // weigh Security at 0.5.
 foreach(var bond in p.relationships.Where(b=>(b.family=="Parent"||b.family=="Child")&&b.lastSeenHour>0)){var relative=state.people.Find(r=>r.id==bond.other&&!r.dead);if(relative==null||!CanPursuePerson(p,relative)||world.state.hour-bond.lastSeenHour>24||Vector3.Distance(relative.position,p.position)<(p.age<15?8:20)||bond.lastSeenSite<0)continue;Add("family-"+relative.id,"Stay near "+relative.name,"My family tie matters to me; I remember where they were seen.",()=>Go(p,world.state.cells[bond.lastSeenSite],"I am going to where "+relative.name+" was last seen."),true,ValueWeights("Family duty",.7f,"Security",p.age<16?.5f:.1f),10);}
 // Candidates are at the same site or in a cell of the same biome, and must have a bond with p.
 // Thirst below 60 counts only if any eligible water exists anywhere, and hunger below 55 only if
 // any food they may eat exists. For example, hydration 30 and nutrition 70 give a need of
 // max(0.7, 0.3) = 0.7.
 foreach(var other in state.people.Where(o=>o!=p&&!o.dead&&(o.siteId==p.siteId||world.state.cells[o.siteId].biome==world.state.cells[p.siteId].biome))){var b=p.relationships.Find(r=>r.other==other.id);if(b==null)continue;if(!(other.hydration<60&&world.state.water.Any(w=>w.Eligible))&&!(other.nutrition<55&&world.state.food.Any(f=>f.kg>0&&!Restricted(other,f.species))))continue;float need=Mathf.Max((100-other.hydration)/100f,(100-other.nutrition)/100f);
 // Sharing is pulled down by p's own thirst and hunger and a fixed −0.25 Security term. Family
 // duty counts only when the bond names a family role.
 Add("help-"+other.id,"Offer supplies to "+other.name,"Someone nearby needs supplies I may be able to share.",()=>ShareSupplies(p,other,b),false,ValueWeights("Community welfare",need*.9f+(Allied(p.id,other.id)?.2f:0),"Family duty",string.IsNullOrEmpty(b.family)?0:need,"Reciprocity",b.trust/180f,"Self-preservation",-(th+hu)*.2f,"Security",-.25f),7);}
 // Due time is hours since the last practice divided by 24, clamped to 0 to 2. The option appears
 // after more than 2.4 hours. At 36 hours with observance 50, the term is 1.5 × (0.45 + 0.5) =
 // 1.43.
 if(p.faith.Religious&&p.faith.observance>0f){float due=Mathf.Clamp((world.state.hour-p.faith.lastPracticeHour)/24f,0f,2f);if(due>.1f)Add("faith","Practice "+p.faith.practice.ToLower(),"This is a personally important obligation; attending to it costs time for other needs.",()=>PracticeFaith(p),false,ValueWeights("Religious conviction",due*(.45f+p.faith.observance/100f),"Comfort",p.Condition("Stress")/350f),8);}
 // This holds every structure p owns. The storage queries below filter it by kind.
 var storages=state.structures.Where(s=>s.owner==p.id).ToArray();
 // The nearest storage with something worth taking out is chosen.
 var retrievable=storages.Where(s=>s.kind=="Storage"&&RetrievalValue(p,s,hu,th)>0).OrderBy(s=>Vector3.Distance(p.position,s.position)).FirstOrDefault();
 // Within 12 units the supplies are retrieved at once in 6 hours. Otherwise the action only walks
 // toward the storage, takes 12 hours and is marked as moving.
 if(retrievable!=null){bool near=Vector3.Distance(p.position,retrievable.position)<12;Add("retrieve-storage","Retrieve useful stored supplies","There are actual supplies I need here, not just residue or material I already carry.",()=>{if(near)Retrieve(p,retrievable);else GoToPosition(p,retrievable.position,"I am going to my storage.");},!near,ValueWeights("Self-preservation",RetrievalValue(p,retrievable,hu,th)*.65f,"Security",.1f),near?6:12);}
 var depot=storages.Where(s=>s.kind=="Storage"&&CanDepositUseful(p,s)).OrderBy(s=>Vector3.Distance(p.position,s.position)).FirstOrDefault();
 // Depositing follows the same near-or-walk pattern as retrieval. Building storage is considered
 // only when p owns no storage at all.
 if(depot!=null){bool near=Vector3.Distance(p.position,depot.position)<12;Add("deposit-storage","Store actual surplus","I can move real surplus while retaining working supplies.",()=>{if(near)Deposit(p,depot);else GoToPosition(p,depot.position,"I am going to my storage.");},!near,ValueWeights("Security",.35f,"Comfort",.12f),near?6:12);}
 else if(!storages.Any(s=>s.kind=="Storage")&&(Food(p)>1.8f||Water(p)>2.5f||p.wood>8)){if(p.wood>=8)Add("build-storage","Build personal storage","A chest could hold supplies, but would consume time and wood.",()=>BuildStorage(p),false,ValueWeights("Security",.65f,"Independence",.15f),15);else if(c.fallenWoodKg>1)Add("storage-wood","Gather storage materials","I could prepare materials for a personal cache.",()=>Gather(p),false,ValueWeights("Security",.35f),12);}
 // The current alliance is captured here for the leave check below. A proposal needs trust of at
 // least 35 and resentment below 60. Fear adds 0.002 per point to Security, so fear 50 adds 0.1.
 var currentAlliance=AllianceOf(p.id);foreach(var other in state.people.Where(o=>o!=p&&!o.dead&&o.siteId==p.siteId)){var b=p.relationships.Find(r=>r.other==other.id);if(b==null||b.trust<35||b.resentment>=60||!AllianceProposalPossible(p,other))continue;Add("propose-alliance-"+other.id,"Suggest teaming up with "+other.name,"A voluntary pact might offer mutual help, but the other person may refuse.",()=>ProposeAlliance(p,other),false,ValueWeights("Community welfare",.5f,"Security",.25f+p.Condition("Fear")*.002f,"Reciprocity",b.trust/180f,"Independence",-.2f),8);}
 // Leaving is offered when p holds resentment of 60 or more toward any other living member.
 if(currentAlliance!=null&&currentAlliance.members.Where(id=>id!=p.id).Select(Find).Where(m=>m!=null&&!m.dead).ToArray().Any(m=>p.relationships.Any(r=>r.other==m.id&&r.resentment>=60)))Add("leave-alliance","Withdraw from "+currentAlliance.name,"The pact no longer feels safe or acceptable to me.",()=>LeaveAlliance(p),false,ValueWeights("Independence",.6f,"Security",.45f,"Community welfare",-.2f),6);
 // The audience is at most the first five other people at the site, in state order.
 var audience=state.people.Where(o=>o!=p&&!o.dead&&o.siteId==p.siteId).Take(5).ToList();
 // Talk needs at least two listeners, at least 15 minutes of conversation time since the last
 // group talk, and communication of 40 or more.
 if(audience.Count>=2&&ConversationTime-p.lastGroupTalkSeconds>=15*60&&p.cognitiveHealth.communication>=40f){Add("group-discussion","Talk with a small group","We could exchange needs and information with the people nearby.",()=>GroupTalk(p,audience,false),false,ValueWeights("Community welfare",.3f,"Comfort",p.Condition("Loneliness")/150f,"Reciprocity",.2f),8);
 // A speech is nested inside the talk conditions. Leadership 90 gives Community welfare 0.25 +
 // 90/180 = 0.75.
 if(p.age>=15&&p.Trait("Leadership")>55)Add("group-speech","Address nearby survivors","I could explain my concerns to the group; they may disagree or ignore me.",()=>GroupTalk(p,audience,true),false,ValueWeights("Community welfare",.25f+p.Trait("Leadership")/180f,"Independence",.12f),12);} 
 // Refuelling adds at most 2 kg of carried wood at a time, never past the fire's capacity.
 var nearbyFire=NearbyFire(p,6);if(nearbyFire!=null&&FireFuel(nearbyFire)<1.5f){if(p.wood>.1f||p.charcoalKg>.1f)Add("tend-fire","Add fuel to the campfire","The fire is low on fuel. I could use carried wood to keep it burning.",()=>TendCampfire(p,nearbyFire),false,ValueWeights("Self-preservation",Mathf.Max(th,hu)*.8f+col*.7f,"Comfort",col*.5f,"Rescue and home",.15f),6);}
 // A fire site is worth recovering when leftover wood exceeds 3% of the fire's capacity or
 // charcoal exceeds 0.5%.
 foreach(var found in state.structures.Where(s=>s.kind=="Campfire"&&!s.lit&&s.cellId==p.siteId&&(s.woodKg/s.capacityKg>.03f||s.charcoalKg/s.capacityKg>.005f))){bool near=Vector3.Distance(p.position,found.position)<=3;Add("recover-fire-"+found.id,"Recover remaining fire fuel","An old fire site has reusable wood or charcoal.",()=>{if(near)RecoverFireRemains(p,found);else GoToPosition(p,found.position,"I am going to the old fire for its leftover fuel.");},!near,ValueWeights("Self-preservation",Mathf.Max(th,hu)*.4f,"Security",.25f),4);}
 // The local faith value is attachment/100 × 0.3, and only for people with a "faith" motivation.
 // Attachment 60 gives 0.18. Belief in rescue is read as a fraction. Signal work stops once a
 // signal exists.
 var faith=p.motivations.Any(m=>m.key=="faith")?p.Trait("Attachment")/100f*.3f:0;var belief=Belief(p,"rescue")/100f;if(!p.signal){if(p.wood<3&&c.fallenWoodKg>.1f)Add("signal-wood","Gather signaling materials","A signal may improve my visibility if rescuers pass.",()=>Gather(p),false,ValueWeights("Rescue and home",belief*.5f,"Security",.1f),10);else if(p.wood>=3)Add("signal","Make a rescue signal","I think help may come; a signal could make me visible.",()=>Signal(p),false,ValueWeights("Rescue and home",belief*.8f,"Family duty",faith,"Security",.15f),12);}
 // Raft values shrink as belief in rescue grows. With belief 0.3 and willingness 80, Independence
 // is 0.7 × 0.8 = 0.56 and Rescue and home is 0.385. Security is −0.35 when the analysed location
 // uncertainty exceeds 100 km.
 if(p.age>=18&&p.raft<3){var values=ValueWeights("Independence",(1-belief)*p.Trait("Willingness to leave")/100f,"Rescue and home",(1-belief)*.55f,"Security",p.locationTheory.analyzed&&p.locationTheory.uncertaintyKm>100f?-.35f:-.2f);
 // At 4 kg of carried wood the person stops gathering and starts testing, matching the cost in
 // BuildRaft.
 if(p.wood<4&&c.fallenWoodKg>.1f)Add("raft-wood","Gather escape-test materials","I could prepare materials rather than rely on rescue.",()=>Gather(p),false,values,12);else if(p.wood>=4)Add("raft","Test escape materials","Material tests may improve options; I still have no verified safe offshore route.",()=>BuildRaft(p),false,values,16);}
 // These methods receive the same local Add, so their options are scored the same way and go into
 // the same list, after the ones above.
 LivingChoices(p,Add);FirePitChoices(p,Add);IdeaChoices(p,Add);FireAvoidanceChoices(p,Add); RemainsChoices(p,Add);WreckageChoices(p,Add);ShelterDevelopmentChoices(p,Add); EscapeChoices(p,Add);TorchChoices(p,Add);LocationChoices(p,Add);
 // A person counts as unable to go alone when dependence is above 40 and they have an assigned or
 // remembered caregiver.
 bool adultDependentCannotGoAlone=p.development.adultDependence>40&&(p.development.temporaryCaregiver>0||p.relationships.Any(b=>b.careRole=="Temporary caregiver"));
 // A water memory counts as known unless the route to it has failed twice or more and its
 // confidence is 0.25 or less.
 bool knownWater=p.siteMemories.Any(m=>m.waterSeen&&((p.attemptMemory.Find(a=>a.key=="route-"+m.id)?.failures??0)<2||m.waterConfidence>.25f));
 // Searching unexplored ground is a last resort: thirst below 65, less than 0.5 carried, no fresh
 // water here, no usable memory and not dependent. A negative frontier index means no target, so
 // no option.
 if(p.hydration<65&&Water(p)<.5f&&!Fresh(c)&&!knownWater&&!adultDependentCannotGoAlone){int target=WaterSearchFrontier(p);if(target>=0)Add("search-water","Search unexplored ground for water","I do not know a source. I can investigate beyond ground I have seen, using terrain clues rather than knowing where water is.",()=>Go(p,world.state.cells[target],"I am searching unexplored ground for water."),true,ValueWeights("Self-preservation",th*.95f,"Security",.2f,"Discovery",.15f),12);}
 // When thirst falls below 35, one request is offered per person at the same site whose retry wait
 // has passed.
 if(p.hydration<35&&Water(p)<.5f)foreach(var other in state.people.Where(o=>o!=p&&!o.dead&&CanAskAboutWater(o,p)))Add("ask-water-"+other.id,"Ask "+other.name+" about water","They may know a source; I cannot assume they will tell me.",()=>AskAboutWater(p,other),false,ValueWeights("Self-preservation",th*.55f,"Community welfare",.1f,"Security",-.1f),5);
 int t=ExplorationFrontier(p);
 // The condition is the same test as the unable-to-go-alone flag, written out again: exploring is
 // barred only for a dependent with a caregiver.
 if(t>=0&&(!(p.development.adultDependence>40)||p.development.temporaryCaregiver<=0&&!p.relationships.Any(r=>r.careRole=="Temporary caregiver")))Add("explore","Explore unknown ground","I can travel toward the edge of the ground I know. Resources there are not guaranteed.",()=>Go(p,world.state.cells[t],"I am exploring beyond the ground I know."),true,ValueWeights("Discovery",.45f,"Self-preservation",(th+hu)*.2f,"Independence",.15f,"Security",-.15f),12);
 // Continuing a route scores for thirst or hunger only when the route was set for water or food.
 // Any other purpose carries only the 0.1 Independence term.
 if(p.route.Count>0)Add("continue-route","Continue my current route","My previous destination may still be worth reaching.",()=>SetAction(p,"Walking","I am continuing toward my previous destination."),true,ValueWeights("Self-preservation",p.routePurpose=="seek-water"?th*.65f:(p.routePurpose=="seek-food"?hu*.55f:0),"Independence",.1f),6);
 // Watching is always offered and costs only one hour, so the list is never empty.
 Add("watch","Watch and think","I can watch for help and reconsider while conserving energy.",()=>SetAction(p,"Watching","I am watching for help and reconsidering while conserving energy."),false,ValueWeights("Rescue and home",belief*.25f,"Family duty",faith*.4f,"Comfort",.08f),1);
 // The list is returned in the order built, unsorted; picking among the scores is left to the
 // caller.
 return result;}
 // A drink takes what the person lacks, 40 hydration points a litre, from the one lot. Untreated
 // water risks illness in proportion to its pathogens and the litres drunk.
 void DrinkWater(Person p,WaterLot w){float litres=Mathf.Min(w.litres,(100-p.hydration)/40f);bool safe=w.Eligible;w.litres-=litres;world.state.ledger.waterExportedL+=litres;p.hydration=Mathf.Min(100,p.hydration+litres*40);if(!safe&&rng.NextDouble()<w.pathogens*litres)p.Change("Illness",8f);SetAction(p,"Drinking",(safe?"I drank my safe water. ":"I drank untreated water and may become ill. ")+litres.ToString("0.00")+" L.");}
 // Stream water comes out of the island's spring budget; rain is taken from the water standing on
 // this ground. Either way the litre is the collector's own and still untreated.
 void CollectWater(Person p,string source){var c=Cell(p);WaterLot lot=null;if(source=="Rain"&&c.soilL>=1){c.soilL-=1;lot=new WaterLot{id=world.state.nextLot++,cellId=c.id,source=source,litres=1,pathogens=.15f};world.state.water.Add(lot);}else if(source!="Rain")lot=WaterOperations.Collect(world,c.id,source);
 // Nothing is recorded when rain finds less than 1 litre standing, or when the stream collection
 // returns no lot. Only a lot that was actually created is handed to the collector.
 if(lot==null){SetAction(p,"Collecting water","There was no water I could actually collect here.");return;}lot.ownerId=p.id;SetAction(p,"Collecting water","I collected "+lot.litres.ToString("0.0")+" L of "+lot.source.ToLower()+" water; it still needs treatment.");}
 // A catch comes out of this cell's real marine stock, at most 0.5 kg, like a forage harvest.
 void Fish(Person p){var lot=world.Harvest(p.siteId,.5f,true,false,p.id);SetAction(p,"Fishing",lot==null||lot.kg<.005f?"I caught nothing usable this time.":"I caught "+lot.kg.ToString("0.00")+" kg of "+lot.species.ToLower()+".");}
 // A lean-to costs the first tier's wood from what the person carries and stands where they are.
 void BuildShelter(Person p){float wood=TierWood[1];if(p.wood<wood)return;p.wood-=wood;world.state.ledger.personalWoodKg-=wood;world.state.ledger.constructionWoodKg+=wood;p.shelter=true;p.shelterPosition=p.position;var s=EnsureShelter(p);if(s.tier==0){s.tier=1;s.occupantCapacity=TierPlaces[1];}p.shelterPosition=s.position;Record(p,"Action completed","Built a "+ShelterTiers[1].ToLower()+" from "+wood.ToString("0")+" kg of carried wood.");SetAction(p,"Building a shelter","I built a lean-to to reduce my exposure.");RefreshCamps();}
 // A signal lays out 3 kg of carried wood where it can be seen; it only improves visibility.
 void Signal(Person p){if(p.wood<3)return;p.wood-=3;world.state.ledger.personalWoodKg-=3;world.state.ledger.constructionWoodKg+=3;p.signal=true;Record(p,"Action completed","Laid out a rescue signal from 3 kg of wood.");SetAction(p,"Making a rescue signal","I made myself more visible in case rescuers pass; I do not know that anyone is searching.");}
 // Each material test uses 4 kg of carried wood and raises the raft level the escape goal reads.
 void BuildRaft(Person p){if(p.wood<4)return;p.wood-=4;world.state.ledger.personalWoodKg-=4;world.state.ledger.constructionWoodKg+=4;p.raft++;Record(p,"Action completed","Tested escape materials with 4 kg of wood: level "+p.raft+" / 3. This does not establish a safe passage.");SetAction(p,"Testing escape materials","I tried materials for leaving; I still have no verified safe offshore route.");}
 // Someone can be asked about water at the same site once the last request to them has cooled down.
 bool CanAskAboutWater(Person other,Person p)=>other.siteId==p.siteId&&CanRetry(p,"ask-water-"+other.id);
}}
