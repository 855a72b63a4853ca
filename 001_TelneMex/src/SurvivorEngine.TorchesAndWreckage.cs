/*
 * Runs a survivor's eating from their own food lots, faith practice, weighted choice of the next
 * action, carried and standing torches, chance wildlife injuries, and the wreckage and baggage
 * left by each incident. Option builders such as TorchChoices and WreckageChoices register
 * candidates through an add callback with value weights. ChooseByValues ranks the candidates,
 * starts the best one, then re-ranks the person's goals from the same options. Wreckage flows from
 * NormalizeWreckage to CreateWreckage, to ObserveCaches noticing it, to WreckageChoices offering
 * it, to SalvageCache handing its contents to the person. Wood, food and water moves are mirrored
 * in the world ledger counters.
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
        /// Reads alternating name/value arguments into a map, so
        /// ValueWeights("Security",.45f,"Comfort",.15f) gives Security 0.45 and Comfort 0.15. A
        /// repeated name keeps its last value, and an odd argument count fails on the missing
        /// value.
        /// </summary>
        static Dictionary<string,float> ValueWeights(params object[] pairs)
        {
            var d = new Dictionary<string,float>();
            for(int i=0;i<pairs.Length;i+=2) d[(string)pairs[i]] = Convert.ToSingle(pairs[i+1]);
            return d;
        }
        bool Restricted(Person p, string species)
        {
            // Applies only to that exact diet string, and the match is case-sensitive; any species
            // name containing "fish", including "shellfish", counts.
            return p.faith.diet == "Personally vegetarian" && (species.Contains("fish") || species.Contains("shellfish"));
        }
        float DietConflict(Person p)
        {
            // Importance raises the first factor and low flexibility raises the second: importance
            // 50 and flexibility 20 give (0.6+0.5)*(0.5+0.8)=1.43. Inputs in 0..100 keep the
            // result between 0.3 and 2.4.
            return (0.6f + p.faith.importance/100f) * (0.5f + (100f-p.faith.emergencyFlexibility)/100f);
        }
        void EatChosen(Person p, FoodLot food, bool restricted)
        {
            // Need is in kcal, 24 per missing nutrition point and capped at 480, so nutrition 90
            // needs 240 and anything at 80 or below needs 480.
            float need = Mathf.Min(480f,(100f-p.nutrition)*24f), got=0f;
            // Only the person's own loose lots (structureId 0) of the chosen species qualify, so
            // food still inside a cache cannot be eaten until salvaged. Lots closest to spoiling
            // at the current temperature are eaten first.
            var available = world.state.food.Where(f=>f.ownerId==p.id && f.structureId==0 && f.species==food.species && !f.spoiled && LivingWorld.IsEdible(f)).OrderBy(f=>LivingWorld.RemainingFoodHours(f,world.state.temperatureC)).ToArray();
            foreach(var f in available)
            {
                // Kcal per kg of this lot; the Max(1,...) guard avoids dividing by zero. With need
                // 240 and 1200 kcal/kg, 0.2 kg is taken if the lot holds that much.
                float amount=LivingWorld.Species[f.species].kcal*f.nutritionScale; float take=Mathf.Min(f.kg,need/Mathf.Max(1f,amount));
                f.kg-=take; world.state.ledger.foodExportedKg+=take; got+=take*amount; need-=take*amount;
                // Illness is rolled once per lot, with a chance that grows with both the lot's
                // risk and the kg eaten from it.
                if(f.biologicalRisk>0f && rng.NextDouble()<f.biologicalRisk*take) p.Change("Illness",8f);
                if(need<0.01f)break;
            }
            // Dividing by 24 undoes the kcal scale used for need, so 240 kcal restores 10
            // nutrition points, capped at 100.
            p.nutrition=Mathf.Min(100,p.nutrition+got/24f); InitializeRoutine(p);
            // Meal count and carried waste change only when something was eaten; 480 kcal adds
            // 0.02 kg of waste.
            if(got>0f){p.routine.meals++;p.routine.lastMeal=state.simulationSeconds;p.routine.wasteCarriedKg+=got/24000f;}
            if(restricted)
            {
                // The stress cost grows with how much the faith matters: importance 60 adds 5.
                p.Change("Stress",2f+p.faith.importance*0.05f);
                Thought(p,"I chose food over my dietary commitment this time. The conflict matters to me.", true, "horizon");
            }
            SetAction(p,"Eating",(restricted?"I chose an emergency exception to my personal food practice. ":"I ate from my own supplies. ")+got.ToString("0")+" kcal consumed across available lots.");
        }
        void PracticeFaith(Person p)
        {
            // Effects scale with importance: at 80, Stress falls 3.2, Grief falls 0.8 and Morale
            // rises 2.
            p.faith.lastPracticeHour=world.state.hour; p.Change("Stress",-p.faith.importance*0.04f); p.Change("Grief",-p.faith.importance*0.01f); p.Change("Morale",p.faith.importance*0.025f);
            SetAction(p,p.faith.practice,"I chose my spiritual obligation over the alternatives at this moment.");
        }
        /// <summary>
        /// Scores the options without running any of them or changing the person's choice state,
        /// unlike ChooseByValues.
        /// </summary>
        public List<ConsideredAction> EvaluateChoices(Person p)
        {
            InitializeMind(p); Observe(p);
            return Choices(p).Select(c=>c.record).OrderByDescending(c=>c.score).ToList();
        }
        void ChooseByValues(Person p, bool defer = false)
        {
            // Equal scores are broken by key order, so the same situation always picks the same
            // action. choices[0] requires Choices to return at least one option.
            Observe(p); var choices=Choices(p).OrderByDescending(c=>c.record.score).ThenBy(c=>c.record.key).ToList(); var pick=choices[0];
            p.consideredActions=choices.Select(c=>c.record).ToList(); pick.record.selected=true;
            Record(p,"Action started",pick.record.title+" ["+pick.record.key+"]: "+pick.record.reason+". Considered: "+string.Join("; ",choices.Select(c=>c.record.title+" ("+c.record.score.ToString("0.0")+")")));
            // An existing route survives only when the pick is a movement action continuing that
            // route; any other pick clears it before the new action begins.
            if(!(pick.movement && pick.record.key=="continue-route")) p.route.Clear(); SelectHorizonAction(p,pick.record.key,pick.record.title); BeginLivingAction(p,pick.record.key); p.chosenActionKey=pick.record.key; p.lastChoiceHour=world.state.hour;
            // Deferred mode marks the action active for ActionSeconds. A movement pick still runs
            // at once to plan its route and stops counting as movement if no route results. Other
            // picks are only announced here, not executed.
            if(defer)
            {
                p.activeActionKey=pick.record.key; p.actionRemainingSeconds=ActionSeconds(pick.record.key); p.activeMovement=pick.movement;
                if(pick.movement){pick.execute();if(p.route.Count==0)p.activeMovement=false;}else SetAction(p,pick.record.title,pick.record.reason);
            }
            else{pick.execute();Record(p,"Action resolved",pick.record.title+": "+p.reason);}        
            // Lists the three factors with the largest absolute effect, signed, for example
            // "Security +3.2, Comfort -1.0"; an exact zero prints as "0".
            string audit=string.Join(", ",pick.record.factors.OrderByDescending(f=>Mathf.Abs(f.value)).Take(3).Select(f=>f.key+" "+f.value.ToString("+0.0;-0.0;0")));
            if(p.decisions.Count>0)p.decisions[0].text+=" [weighted score "+pick.record.score.ToString("0.0")+": "+audit+"]";
            foreach(var goal in p.goals)
            {
                var related=choices.Where(c=>MatchesGoal(goal.key,c.record.key)).ToArray();
                // A goal with no matching option drops to priority 0. A "Blocked: no verified safe
                // route" status is kept so that specific reason is not overwritten.
                if(related.Length==0){goal.priority=0;if(goal.status!="Blocked: no verified safe route"){goal.status="No immediate option";goal.reason="No currently available action directly advances this goal.";}}
                else{
                    // Status changes only when the pick serves this goal; otherwise the earlier
                    // status stands.
                    if(MatchesGoal(goal.key,pick.record.key))goal.status="Chosen now";
                    // The strongest ACTUALLY considered action is the goal priority. Absent options stay visibly absent.
                    goal.priority=related.Max(c=>c.record.score);
                    goal.reason=related.OrderByDescending(c=>c.record.score).First().record.reason;
                }
            }
            // The sort is stable, so goals with equal priority keep their previous order.
            p.goals=p.goals.OrderByDescending(g=>g.priority).ToList();
        }
        static bool MatchesGoal(string goal,string action)
        {
            // Maps action keys onto goal names, falling back to exact equality at the end.
            if(goal=="location" && (action.Contains("location") || action=="scan-horizon" || action=="read-route-card")) return true;
            if(goal=="water" && (action.Contains("water") || action=="drink" || action=="rain")) return true;
            if(goal=="food" && (action.StartsWith("eat") || action=="forage" || action=="fish" || action=="cook" || action=="seek-food")) return true;
            if(goal=="rest" && action=="rest") return true;
            if(goal=="faith" && action=="faith") return true;
            if(goal=="escape" && action.StartsWith("raft")) return true;
            if(goal=="rescue" && (action.StartsWith("signal") || action=="watch")) return true;
            // For a goal "care-12" the text after the five-character prefix is used, so
            // "family-12" and "help-12" both match.
            if(goal.StartsWith("care-") && (action=="family-"+goal.Substring(5) || action=="help-"+goal.Substring(5))) return true;
            return action==goal;
        }
        public bool CraftTorch(Person p,bool standing)
        {
            var c=Cell(p);
            // Both kinds cost 0.8 kg carried wood and 0.1 kg cell litter. A second carried torch
            // is refused, but standing torches are not limited here.
            if(p.wood<0.8f||c.litterKg<0.1f||(!standing&&p.hasTorch)) return false;
            p.wood-=.8f;c.litterKg-=.1f;world.state.ledger.personalWoodKg-=.3f;world.state.ledger.constructionWoodKg+=.3f;
            if(standing)
            {
                // The torch is placed 2 units along +x from the person, snapped to terrain height,
                // with 0.5 kg fuel. It starts unlit.
                var at=p.position+Vector3.right*2;at.y=world.map.Height(at.x,at.z);state.structures.Add(new StructureRecord{id=state.nextStructure++,owner=p.id,cellId=p.siteId,kind="Standing torch",name="Standing tiki-style torch",position=at,materialKg=.3f,woodKg=.5f,capacityKg=1,occupantCapacity=0});
            }else{p.hasTorch=true;p.torchFuelKg=.5f;p.torchLit=false;}
            Record(p,"Action completed","Crafted a "+(standing?"standing":"carried")+" torch from 0.8 kg carried wood and 0.1 kg local plant fibre. It still needs ignition.");
            SetAction(p,"Making a torch","I used actual wood and fibre to make a torch.");
            return true;
        }
        public bool LightTorch(Person p,StructureRecord standing=null)
        {
            // A carried torch needs one to exist; a standing torch must be within 3 units.
            if((standing==null && !p.hasTorch)||(standing!=null && Vector3.Distance(p.position,standing.position)>3f)) return false;
            float fuel=standing==null?p.torchFuelKg:standing.woodKg;
            // Lighting fails above 2 mm/h of rain, while AdvanceTorches only puts a torch out at 3
            // mm/h or more. Between the two, a lit torch keeps burning but an unlit one cannot be
            // lit.
            if(fuel<=.02f || world.state.rainMmHour>2f) return false;
            // A campfire or another lit standing torch within 3 units lights it for certain and
            // uses no fuel.
            bool fire=NearbyFire(p,3f)!=null || state.structures.Any(s=>s.kind=="Standing torch" && s.lit && s!=standing && Vector3.Distance(p.position,s.position)<3f);
            if(!fire)
            {
                // Without a nearby flame each attempt burns up to 0.03 kg and succeeds with chance
                // 0.1 + 0.006 per Firecraft point; skill 50 gives 40%.
                float use=Mathf.Min(.03f,fuel);
                fuel-=use; world.state.ledger.personalWoodKg-=use; world.state.ledger.burnedKg+=use;
                fire=rng.NextDouble()<.1f+p.Skill("Firecraft")*.006f;
            }
            // Fuel was worked on as a local copy, so it is written back to whichever torch was
            // used.
            if(standing==null){p.torchFuelKg=fuel;p.torchLit=fire;}
            else{standing.woodKg=fuel;standing.lit=fire;standing.fireReason=fire?"Burning":"No ignition";}
            Record(p,fire?"Action completed":"Action failed",(standing==null?"Carried torch":"Standing torch")+(fire?" lit.":" did not ignite."));
            return fire;
        }
        void AdvanceTorches(float seconds)
        {
            float hours=seconds/3600f;
            foreach(var p in state.people) if(p.torchLit)
            {
                // A carried torch burns 0.18 kg/h plus 0.004 per m/s of wind; at 10 m/s that is
                // 0.22 kg/h, about 2.3 hours for a fresh 0.5 kg torch.
                float use=Mathf.Min(p.torchFuelKg,(.18f+world.state.windMS*.004f)*hours); p.torchFuelKg-=use;world.state.ledger.personalWoodKg-=use;world.state.ledger.burnedKg+=use;
                // Fuel is burned first, even on the step where the torch goes out or its holder is
                // dead.
                if(p.dead||p.torchFuelKg<=.001f||world.state.rainMmHour>=3){p.torchLit=false;Record(p,"Fire","The carried torch went out: "+(p.dead?"holder died":p.torchFuelKg<=.001f?"fuel exhausted":"rain")+".");}            
            }
            foreach(var s in state.structures.Where(s=>s.kind=="Standing torch"&&s.lit))
            {
                // A standing torch burns 0.15 kg/h regardless of wind, about 3.3 hours on 0.5 kg,
                // and 2% of the burned wood becomes ash.
                float use=Mathf.Min(s.woodKg,.15f*hours);s.woodKg-=use;s.ashKg+=use*.02f;world.state.ledger.personalWoodKg-=use;world.state.ledger.burnedKg+=use;
                if(s.woodKg<=.001f||world.state.rainMmHour>=3) ExtinguishCampfire(s,s.woodKg<=.001f?"Torch fuel exhausted":"Rain soaked the torch");
            }
        }
        void TorchChoices(Person p,Action<string,string,string,Action,bool,Dictionary<string,float>,float> add)
        {
            // Night is 19:00 to 05:59 on the 24-hour clock.
            bool night=world.state.hour%24<6||world.state.hour%24>=19;
            // People under 15 get no torch options at all.
            if(p.age<15) return;
            // The arguments are key, title, reason, effect, movement flag, value weights and a
            // trailing number, 9 here.
            if(night&&!p.hasTorch&&p.wood>=.8f&&Cell(p).litterKg>=.1f) add("craft-torch","Make a carried torch","A light could help me travel or attract attention at night, but uses wood and fibre.",()=>CraftTorch(p,false),false,ValueWeights("Security",.45f,"Comfort",.15f,"Rescue and home",.15f),9);
            // A failure is remembered under the same key that CanRetry checks, which holds back
            // repeated attempts.
            if(p.hasTorch&&!p.torchLit&&p.torchFuelKg>.03f&&night&&CanRetry(p,"light-torch")) add("light-torch","Light my torch","My torch needs a flame or a successful ignition attempt.",()=>{if(!LightTorch(p))RememberFailedAttempt(p,"light-torch",900,"My torch did not light.");},false,ValueWeights("Security",.4f,"Comfort",.12f),5);
            // A standing torch is offered only within 12 units of the person's shelter and only
            // when no standing torch is already within 12 units.
            if(p.shelter&&Vector3.Distance(p.position,p.shelterPosition)<12&&night&&!state.structures.Any(s=>s.kind=="Standing torch"&&Vector3.Distance(s.position,p.position)<12)&&p.wood>=.8f&&Cell(p).litterKg>=.1f) add("craft-standing-torch","Make a standing torch","A fixed light could mark this shelter at night.",()=>CraftTorch(p,true),false,ValueWeights("Security",.3f,"Comfort",.25f),10);
            // Each unlit standing torch within 3 units that still has fuel gets its own keyed
            // option; target is copied so each closure keeps its own torch.
            foreach(var s in state.structures.Where(s=>s.kind=="Standing torch"&&!s.lit&&s.woodKg>.03f&&Vector3.Distance(s.position,p.position)<3f&&night&&CanRetry(p,"light-standing-"+s.id)))
            {var target=s;add("light-standing-"+s.id,"Light a standing torch","This fixed light has fuel remaining.",()=>{if(!LightTorch(p,target))RememberFailedAttempt(p,"light-standing-"+target.id,900,"The standing torch did not light.");},false,ValueWeights("Security",.35f,"Comfort",.2f),5);}
        }
        void WildlifeEncounter(Person p)
        {
            // No encounters when the rule is off, in paradise while sheltered, or within 12 units
            // of one's shelter.
            if(!world.Rules.dangerousWildlife || (world.map.settings.paradise&&p.shelter) || (p.shelter&&Vector3.Distance(p.position,p.shelterPosition)<12)) return;
            // The chance is 0.05% per call, and only in cells holding more than 1 kg of wildlife.
            if(Cell(p).wildlifeKg>1f && rng.NextDouble()<.0005)
            {
                p.Change("Injury",2);p.health=Mathf.Max(0,p.health-1);
                Record(p,"Wildlife encounter","A close encounter with a wild animal caused a minor injury. Wildlife encounters are an abstract simulation, not individually animated animals.");
            }
        }
        void NormalizeWreckage()
        {
            if(Paradise)
            {
                // Paradise marks every incident as generated without creating anything, so later
                // passes skip them.
                foreach(var inc in state.incidents) inc.wreckageGenerated=true;
                return;
            }
            foreach(var i in state.incidents)
            {
                if(i.wreckageGenerated)continue;
                if(i.wreckSite<0)
                {
                    // Prefers connected coastal cells with slope under 30 and falls back to any
                    // connected cell. An incident is skipped when no cell qualifies.
                    var spots=world.state.cells.Where(c=>c.coastal&&c.slope<30&&edges[c.id].Count>0).ToArray();
                    if(spots.Length==0)spots=world.state.cells.Where(c=>edges[c.id].Count>0).ToArray();
                    // The pick depends only on seed and incident id: seed 5, id 2 and 10 spots
                    // give (5+194)%10 = 9. Abs guards against a negative remainder.
                    if(spots.Length==0)continue;i.wreckSite=spots[Math.Abs((state.seed+i.id*97)%spots.Length)].id;
                }
                InitializeJourney(i);
                CreateWreckage(i);
            }
        }
        void CreateWreckage(Incident incident)
        {
            // The flag is set before anything is built, so a repeated call creates nothing twice.
            if(incident.wreckageGenerated||incident.wreckSite<0)return;
            incident.wreckageGenerated=true;
            int scenarioIndex=Array.IndexOf(ProfileCatalog.Scenarios,incident.transport);
            // An unknown transport falls back to profile 7; only profile 0 is treated as an
            // aircraft.
            if(scenarioIndex<0)scenarioIndex=7;
            var profile=StrandingAssets.Profiles[scenarioIndex];bool aircraft=scenarioIndex==0;
            // A private generator seeded from world seed and incident id gives the same wreck
            // contents for the same seed, without drawing from the shared rng.
            var incidentRng=new System.Random(state.seed^(incident.id*77813));
            Vector3 site=At(world.state.cells[incident.wreckSite]);
            for(int part=0;part<profile.sections;part++)
            {
                // Sections step 9 units along x and 3 along z from (12,0,8), so part 2 lands at
                // (30,0,14). Off land, a closer (part*3,0,5) offset is used without a second land
                // check.
                Vector3 at=site+new Vector3(12+part*9,0,8+part*3);if(!world.map.Land(at.x,at.z))at=site+new Vector3(part*3,0,5);at.y=world.map.Height(at.x,at.z);
                // Aircraft names come from a three-entry array indexed by part, so the aircraft
                // profile's section count must not exceed 3. Wood is the profile amount times 0.5
                // to 1.5.
                var section=new StructureRecord{id=state.nextStructure++,kind=aircraft?"Aircraft wreckage":"Vessel wreckage",name=aircraft?new[]{"Broken aircraft fuselage","Detached wing section","Aircraft tail wreckage"}[part]:profile.label,cellId=incident.wreckSite,position=at,incident=incident.id,capacityKg=100,woodKg=profile.wood*(.5f+(float)incidentRng.NextDouble())};
                // Scrap metal weighs 4 to 12 kg; every other gear item weighs 0.2 to 0.8 kg.
                foreach(string gear in profile.gear)section.items.Add(new SupplyItem{name=gear,kg=gear=="Scrap metal"?4+(float)incidentRng.NextDouble()*8:.2f+(float)incidentRng.NextDouble()*.6f});
                // Only the first aircraft section gets cover, fuel and a chance to burn.
                if(aircraft&&part==0)
                {
                    // Cover is usable 75% of the time and then holds 2 to 8 people, since Next's
                    // upper bound is exclusive.
                    section.usableCover=incidentRng.NextDouble()<.75;section.occupantCapacity=section.usableCover?incidentRng.Next(2,9):0;
                    section.quality=.35f+(float)incidentRng.NextDouble()*.35f;section.coverHazard=incidentRng.NextDouble()<.15;
                    section.flammableFuelKg=5+(float)incidentRng.NextDouble()*20;
                    // Dryness is 1 at zero moisture and 0 at 0.6 or above; moisture 0.3 gives 0.5
                    // and a 32.5% burn chance.
                    var reserve=world.state.cells[incident.wreckSite];float dry=Mathf.Clamp01((.6f-reserve.fuelMoisture)/.6f);
                    section.burning=world.Rules.fireSpread&&world.state.rainMmHour<2&&incidentRng.NextDouble()<dry*.65f;
                    // A burning fuselage also starts a cell wildfire of up to 5 kg when the fuel
                    // is drier, the rain lighter and fallen wood present.
                    if(section.burning&&reserve.fuelMoisture<.4f&&world.state.rainMmHour<1&&reserve.fallenWoodKg>1){reserve.burningKg=Mathf.Min(5,reserve.fallenWoodKg);reserve.wildfire=true;}
                }
                state.structures.Add(section);world.state.ledger.arrivalWoodKg+=section.woodKg;world.state.ledger.personalWoodKg+=section.woodKg;
            }
            // An aircraft leaves one container per four people aboard, at least 2 and at most the
            // profile's bags, so 30 people give 7. Vessels leave exactly the profile's bags.
            int containers=aircraft?Math.Min(profile.bags,Math.Max(2,(incident.passengers+incident.crew)/4)):profile.bags;
            for(int i=0;i<containers;i++)
            {
                // Containers scatter up to 17.5 units each way from the site; off land they fall
                // back to a row 2 units apart.
                Vector3 at=site+new Vector3((float)(incidentRng.NextDouble()-.5)*35,0,(float)(incidentRng.NextDouble()-.5)*35);if(!world.map.Land(at.x,at.z))at=site+new Vector3(i*2,0,0);at.y=world.map.Height(at.x,at.z);
                // A random manifest entry owns the bag; an empty manifest leaves owner 0.
                var owner=incident.manifest.Count==0?null:incident.manifest[incidentRng.Next(incident.manifest.Count)];
                var baggage=new StructureRecord{id=state.nextStructure++,owner=owner==null?0:owner.survivorId,incident=incident.id,kind="Baggage",name=aircraft?(owner==null?"Scattered baggage":owner.name+"'s recovered bag"):profile.label+" supplies",cellId=incident.wreckSite,position=at,capacityKg=20};
                if(!aircraft) foreach(string gear in profile.gear)baggage.items.Add(new SupplyItem{name=gear,kg=.2f+(float)incidentRng.NextDouble()*.5f});
                else{
                    // Every aircraft bag has cloth strips, wet a quarter of the time; tools and a
                    // notebook appear at 35% and 30%.
                    baggage.items.Add(new SupplyItem{name="Cloth strips",kg=.2f+(float)incidentRng.NextDouble()*.6f,condition=incidentRng.NextDouble()<.25?"Wet":"Usable"});
                    if(incidentRng.NextDouble()<.35)baggage.items.Add(new SupplyItem{name="Small hand tools",kg=.5f});
                    if(incidentRng.NextDouble()<.30)baggage.items.Add(new SupplyItem{name="Personal notebook",kg=.1f});
                }
                state.structures.Add(baggage);
                if(incidentRng.NextDouble()<profile.foodChance)
                {
                    float kg=.2f+(float)incidentRng.NextDouble()*.4f;
                    // The lot stays tied to the bag through structureId, so EatChosen ignores it
                    // until SalvageCache releases it.
                    world.state.food.Add(new FoodLot{id=world.state.nextLot++,ownerId=baggage.owner,structureId=baggage.id,cellId=baggage.cellId,species="Hardy grain",preparation="Cooked",storage="Sealed dry",waterActivity=.55f,kg=kg,hour=incident.hour});
                    world.state.ledger.arrivalFoodKg+=kg;
                }
                if(incidentRng.NextDouble()<profile.waterChance)
                {
                    world.state.water.Add(new WaterLot{id=world.state.nextLot++,ownerId=baggage.owner,structureId=baggage.id,cellId=baggage.cellId,source="Surviving sealed bottle",litres=.5f,process="Sealed drinking water"});
                    world.state.ledger.arrivalWaterL+=.5f;
                }
            }
            Record(null,"Wreckage",incident.transport+" left "+profile.sections+" relevant sections/caches and "+containers+" supply containers. Contents are finite and scenario-specific.");
            IncidentBodies(incident);RefreshCamps();
        }
        void ObserveCaches(Person p)
        {
            // Creates the lists on first use so later calls can rely on them.
            if(p.knownCaches==null)p.knownCaches=new List<int>();if(p.gear==null)p.gear=new List<SupplyItem>();if(p.depletedCaches==null)p.depletedCaches=new List<int>();
            // Bags and both wreckage kinds count as caches; each is noticed once, within 120
            // units.
            foreach(var s in state.structures.Where(s=>s.kind=="Baggage"||s.kind=="Aircraft wreckage"||s.kind=="Vessel wreckage"))
                if(!p.knownCaches.Contains(s.id)&&Vector3.Distance(p.position,s.position)<=120)
            {
                p.knownCaches.Add(s.id);Thought(p,"I can see "+s.name+". There may be supplies worth checking.",true,"wreckage");Record(p,"Discovery","Observed "+s.name+"; contents not yet inspected.");
            }
        }
        public bool SalvageCache(Person p,StructureRecord s)
        {
            // Salvage needs the person within 5 units.
            if(s==null||Vector3.Distance(p.position,s.position)>5)return false;
            // Adds wood, item kg, food kg and water litres. A total under 0.001 counts as empty,
            // marks the cache depleted and records a failed attempt under the key WreckageChoices
            // checks.
            if(s.woodKg+s.items.Sum(i=>i.kg)+world.state.food.Where(f=>f.structureId==s.id&&f.kg>0).Sum(f=>f.kg)+world.state.water.Where(w=>w.structureId==s.id).Sum(w=>w.litres)<.001f)
            {
                if(!p.depletedCaches.Contains(s.id))p.depletedCaches.Add(s.id);
                RememberFailedAttempt(p,"cache-"+s.id,21600,"I checked this wreckage or bag and found nothing usable remaining.");
                return false;
            }
            // A successful salvage also marks the cache depleted, because everything is taken in
            // one go and WreckageChoices must not offer it again.
            if(!p.depletedCaches.Contains(s.id))p.depletedCaches.Add(s.id);
            p.wood+=s.woodKg;s.woodKg=0;
            // The JSON round trip gives the person a separate copy of each item rather than the
            // cache's own object.
            foreach(var item in s.items){p.gear.Add(JsonUtility.FromJson<SupplyItem>(JsonUtility.ToJson(item)));if(item.name=="Personal notebook")p.hasNotebook=true;}
            s.items.Clear();
            // Food and water become the person's loose lots at their site, which makes the food
            // usable by EatChosen.
            foreach(var f in world.state.food.Where(f=>f.structureId==s.id)){f.structureId=0;f.ownerId=p.id;f.cellId=p.siteId;}
            foreach(var w in world.state.water.Where(w=>w.structureId==s.id)){w.structureId=0;w.ownerId=p.id;w.cellId=p.siteId;}
            Record(p,"Action completed","Recovered actual remaining contents from "+s.name+". The wreckage or bag remains; its contents are depleted.");SetAction(p,"Salvaging supplies","I recovered what was still available from "+s.name+".");
            return true;
        }
        void WreckageChoices(Person p,Action<string,string,string,Action,bool,Dictionary<string,float>,float> add)
        {
            foreach(var id in p.knownCaches)
            {
                var s=Structure(id);
                // Skips missing caches, caches that are burning or sit in a burning cell, depleted
                // ones, and those still blocked by CanRetry.
                if(s!=null&&!s.burning&&world.state.cells[s.cellId].burningKg<=0&&!p.depletedCaches.Contains(id)&&CanRetry(p,"cache-"+id))
                {
                    // Urgency is the larger of the water and food deficits: hydration 40 and
                    // nutrition 70 give 0.6, so Self-preservation is weighted 0.36.
                    bool near=Vector3.Distance(p.position,s.position)<=5;var target=s;float urgency=Mathf.Max(1-p.hydration/100,1-p.nutrition/100);
                    // Nearby caches are salvaged on the spot as a non-movement option; distant
                    // ones become a movement option walking to them, with trailing number 14
                    // instead of 8.
                    add("salvage-cache-"+id,near?"Inspect and salvage "+s.name:"Return to known wreckage or baggage","A remembered container may still hold supplies; I cannot assume it is full.",()=>{if(near)SalvageCache(p,target);else GoToPosition(p,target.position,"I want to inspect known wreckage or baggage.");},!near,ValueWeights("Self-preservation",urgency*.6f,"Security",.25f,"Independence",.1f),near?8:14);
                }
            }
        }
    }
}
