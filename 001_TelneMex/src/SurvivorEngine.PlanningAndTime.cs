/*
 * Runs the survivors' simulation clock and movement, gives each action key its duration, and holds
 * two self-checks that throw on the first failed expectation. AdvanceSeconds splits a span into
 * ticks of at most ten seconds. In each tick every living person's needs and health change, they
 * review and choose what to do, and then they either walk their route through WalkSeconds or count
 * down their current action. Social runs every 120 simulated seconds. HourlyEffects is a separate
 * per-hour pass that also calls Social. Both checks overwrite the shared state and world objects,
 * so they change any run they are called on.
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
        /// Scripted check of planning, travel, shelter reuse and alliances that works directly on
        /// live state. It needs at least four people, because it indexes people[0] to people[3].
        /// Each step builds a situation, calls the real engine method and throws "Planning check:
        /// …" on the first expectation that fails; it logs a marker only when every step passes.
        /// </summary>
        public void CheckPlanning()
        {
            // Turns each boolean expectation into an exception, so a failure stops the sequence at
            // the first broken rule.
            Action<bool,string> expect=(ok,why)=>{if(!ok)throw new Exception("Planning check: "+why);};
            // Pins the clock to PlanningTime so that the later cooldown and pact-age checks are
            // measured from a known point.
            state.simulationSeconds=PlanningTime;
            var p=state.people[0];var other=state.people[1];var away=state.people[2];
            // Resets every person to a common adult baseline with low hydration and nutrition and
            // no route, fire, wood, shelter or attempt memory, so earlier play cannot change which
            // choices appear.
            foreach(var s in state.people){s.age=35;s.cognitiveHealth=new CognitiveHealth();s.development.initialized=false;InitializeDevelopment(s);InitializeValues(s);
                s.route.Clear();s.dead=false;s.hydration=10;s.nutrition=10;s.energy=80;s.fire=false;s.wood=0;s.shelter=false;s.activeActionKey="";s.attemptMemory.Clear();}
            world.state.food.Clear();world.state.water.Clear();
            // The neighbour is simply the first cell that is not the current one; it need not be
            // adjacent in the edge graph.
            var current=Cell(p);var neighbour=world.state.cells.First(c=>c.id!=current.id);
            // Gives p a remembered site with water, food and wood, so the check separates "already
            // carrying" from "nowhere to go".
            p.siteMemories.Clear();p.siteMemories.Add(new SiteMemory{id=neighbour.id,waterSeen=true,waterConfidence=1,foodSeen=10,foodConfidence=1,woodSeen=10});
            world.state.water.Add(new WaterLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,source="Test stream",litres=3,pathogens=1});
            world.state.food.Add(new FoodLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,species="Hardy grain",kg=2});
            // Empties the ground of wood, so fuel can only come from the remembered site and not
            // from where p stands.
            current.fallenWoodKg=0;
            var choices=EvaluateChoices(p);
            expect(!choices.Any(c=>c.key=="seek-water"),"carried raw water must stop redundant water trips");
            expect(!choices.Any(c=>c.key=="seek-food"),"carried cookable food must stop redundant food trips");
            expect(!choices.Any(c=>c.key=="fuel-treatment")&&choices.Any(c=>c.key=="seek-fuel"),"no fuel gathering from empty ground; remembered fuel can be sought");
            // Wood is set to 3 again after CreateCampfire, so the next evaluation does not depend
            // on how much wood the fire used.
            p.wood=3;CreateCampfire(p);p.wood=3;choices=EvaluateChoices(p);
            expect(choices.Any(c=>c.key=="cook")&&choices.Any(c=>c.key=="treat-water"),"cooking and boiling must compete independently");
            foreach(var f in state.structures.Where(s=>s.kind=="Campfire"))f.lit=false;p.fire=false;
            p.knownSites=world.state.cells.Select(c=>c.id).ToList();
            // Every cell is marked known here, so -1 is the expected "no target" result.
            expect(ExplorationFrontier(p)==-1,"fully known island should have no false exploration target");
            // A reachable frontier beyond immediate neighbours remains.
            var reachable=new HashSet<int>{p.siteId};var fringe=new Queue<int>();fringe.Enqueue(p.siteId);
            // Breadth-first search over edges collects every cell reachable from p's current site.
            while(fringe.Count>0){foreach(var n in edges[fringe.Dequeue()])if(reachable.Add(n))fringe.Enqueue(n);}
            // Picks the reachable cell farthest from p that is neither p's site nor a direct
            // neighbour. First() throws if the graph has no such cell.
            var frontier=reachable.Where(id=>id!=p.siteId&&!edges[p.siteId].Contains(id)).OrderByDescending(id=>Vector3.Distance(At(world.state.cells[id]),p.position)).First();
            p.knownSites.Remove(frontier);
            expect(ExplorationFrontier(p)==frontier,"exploration must reach beyond already observed neighbours");
            p.route.Add(At(neighbour));p.activeMovement=true;p.activeActionKey="explore";p.routePurpose="explore";
            // The walker stays exactly at its start for 301 seconds while a route is active, which
            // must count as a blocked route.
            CheckTravelProgress(p,p.position,301);
            expect(p.route.Count==0&&!CanRetry(p,"route-"+neighbour.id),"blocked route must stop and gain a retry cooldown");
            // Places other just beyond both personal radii plus 0.1 m, so the destination point
            // lies inside the space taken by another body.
            p.attemptMemory.Clear();other.position=p.position+Vector3.right*(PersonalRadius(p)+PersonalRadius(other)+.1f);p.route.Clear();p.route.Add(other.position);
            expect(SharedDestinationReached(p,other.position,Vector2.Distance(new Vector2(p.position.x,p.position.z),new Vector2(other.position.x,other.position.z))),"occupied destination must be reachable beside the other person's body");
            p.route.Clear();p.route.Add(p.position+Vector3.right*20);p.routeBestDistance=20;
            // The progress target lies 20 m east but p moves 1 m north. The distance to the target
            // does not shrink, so after 301 seconds the travel must count as stalled.
            p.routeProgressTarget=p.route.Last();p.stalledTravelSeconds=0;CheckTravelProgress(p,p.position+Vector3.forward,301);
            expect(p.route.Count==0,"circling without getting closer must count as stalled travel");
            // Other is 80 m away but on the same site, and both bonds record it as seen this hour;
            // this sets up a wait that makes no progress.
            p.attemptMemory.Clear();other.position=p.position+Vector3.right*80;other.siteId=p.siteId;
            other.BondWith(p).lastSeenSite=p.siteId;p.BondWith(other).lastSeenSite=other.siteId;
            // Waiting starts and then the clock is moved on by 301 s with no approach, so
            // MayWaitForDependent must now refuse further waiting.
            p.BondWith(other).lastSeenHour=world.state.hour;WaitForDependent(p,other);state.simulationSeconds+=301;
            expect(!MayWaitForDependent(p,other),"waiting without progress must become an approach");
            // Pursuit uses the other person's actual current body.
            GoToKnownPerson(p,other,"test actual person");
            expect(p.route.Count>0&&Vector3.Distance(p.route.Last(),other.position)<.01f,"care route must end at visible person's actual position");
            // A 900-second refusal memory on the "care-<id>" key must block retries at once.
            p.route.Clear();RememberFailedAttempt(p,"care-"+other.id,900,"test refusal");
            expect(!CanRetry(p,"care-"+other.id),"refused care request must be remembered");
            // A living survivor may take over a still-usable shelter once its builder dies.
            p.shelter=true;p.shelterPosition=p.position;p.shelterQuality=.65f;var shelter=EnsureShelter(p);
            // The builder is marked dead and other is placed 2 m from the shelter;
            // structuresBefore later proves that reuse adds no new structure.
            p.dead=true;other.position=shelter.position+Vector3.right*2f;int structuresBefore=state.structures.Count;
            expect(UseExistingShelter(other,shelter),"unoccupied shelter must be reusable after builder dies");
            expect(state.structures.Count==structuresBefore&&shelter.owner==p.id&&other.shelterStructureId==shelter.id,"reuse must preserve structure and builder");
            // Away stands 2 m beyond other, near the shelter that other has now claimed.
            away.position=other.position+Vector3.right*2f;
            expect(!UseExistingShelter(away,shelter),"occupied shelter must not be silently assigned to another survivor");
            // A JSON round trip through JsonUtility checks that the reuse link and the structure
            // are part of the serialised state.
            var reloaded=JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(state));
            expect(reloaded.people[1].shelterStructureId==shelter.id&&reloaded.structures.Any(s=>s.id==shelter.id),"shelter reuse must survive saving");
            p.dead=false;p.shelter=false;other.position=p.position+Vector3.right*3f;away.position=p.position+Vector3.right*6f;
            // Sets every value weight to zero and then to 100 for community welfare, security and
            // reciprocity, and removes stress. With mutual trust and friendship set below, this
            // leaves both sides willing to form a pact.
            foreach(var s in new[]{p,other,away}){foreach(var n in ValueNames)Person.Set(s.values.weights,n,0f);
                Person.Set(s.values.weights,"Community welfare",100f);Person.Set(s.values.weights,"Security",100f);Person.Set(s.values.weights,"Reciprocity",100f);
                s.Change("Stress",-100f);}
            p.BondWith(other).trust=other.BondWith(p).trust=75;
            p.BondWith(other).friendship=other.BondWith(p).friendship=60;
            p.BondWith(other).resentment=other.BondWith(p).resentment=0;
            expect(ProposeAlliance(p,other)&&Allied(p.id,other.id),"mutually willing survivors must be able to agree to an alliance");
            // The notice count taken before the join is the baseline for checking that joining and
            // leaving add no notable events.
            int noticesBeforeJoin=state.notableEvents.Count;var joiner=state.people[3];joiner.position=p.position+Vector3.forward*5f;
            foreach(var n in ValueNames)Person.Set(joiner.values.weights,n,0f);Person.Set(joiner.values.weights,"Community welfare",100f);
            Person.Set(joiner.values.weights,"Security",100f);Person.Set(joiner.values.weights,"Reciprocity",100f);
            foreach(var a in new[]{p,other}){joiner.BondWith(a).trust=75;a.BondWith(joiner).trust=75;joiner.BondWith(a).resentment=a.BondWith(joiner).resentment=0;}
            expect(ProposeAlliance(p,joiner)&&Allied(p.id,joiner.id),"joining existing pact");
            expect(state.notableEvents.Count==noticesBeforeJoin,"joining must not trigger a notable event");
            LeaveAlliance(joiner);
            expect(state.notableEvents.Count==noticesBeforeJoin,"individual departure must not trigger a split popup");
            // Unmatched previous-version join popups must not linger once the pact is complete.
            state.notableEvents.Add(new NotableEventRecord{id=9001,person=p.id,key="alliance-99-1",seconds=1});
            state.notableEvents.Add(new NotableEventRecord{id=9002,person=other.id,key="alliance-99-2",seconds=2});
            NormalizePactNotices();
            expect(state.notableEvents.Find(e=>e.id==9001).key=="pact-formed-99"&&!state.notableEvents.Find(e=>e.id==9001).acknowledged&&state.notableEvents.Find(e=>e.id==9002).acknowledged,"legacy pending join popups must be suppressed");
            // A new pact with no help given must rank only as "Formal alliance".
            expect(CooperationStanding(p,other)=="Formal alliance","chat or an agreement alone must not count as committed cooperation");
            // Backdates the pact to a little over 73 hours old and records three acts of help each
            // way, which must be enough for "Committed alliance".
            AllianceOf(p.id).createdSeconds=PlanningTime-73*3600d;p.BondWith(other).helpGiven=3;other.BondWith(p).helpGiven=3;
            expect(CooperationStanding(p,other)=="Committed alliance","sustained pact, actual aid and trust support committed status");
            // Independence can refuse an initiative.
            foreach(var n in ValueNames)Person.Set(away.values.weights,n,0f);Person.Set(away.values.weights,"Independence",100f);
            away.BondWith(p).trust=40;away.BondWith(p).resentment=0;p.BondWith(away).trust=60;
            expect(!ProposeAlliance(p,away)&&!Allied(p.id,away.id),"a survivor must be able to refuse a pact");
            // The two bonds are made opposite on purpose: p sees away as an enemy while away sees
            // p as a friend.
            p.BondWith(away).trust=10;p.BondWith(away).resentment=90;away.BondWith(p).trust=70;away.BondWith(p).friendship=60;
            expect(SocialStanding(p,away)=="Enemy"&&SocialStanding(away,p)=="Friend","relationship standings must be directional");
            Debug.Log("PLANNING_SHELTER_ALLIANCE_TEST_OK");
        }
        /// <summary>
        /// Running needs a working-age body (15 to 64) with energy above 35, health above 45 and
        /// injury below 20. It also needs either fear above 70 or a water trip with hydration below
        /// 22.
        /// </summary>
        public static bool ShouldRun(Person p){return p.age>=15&&p.age<65&&p.energy>35&&p.health>45&&p.Condition("Injury")<20&&(p.Condition("Fear")>70||(p.routePurpose=="seek-water"&&p.hydration<22));}
        /// <summary>
        /// Maps an action key to its duration in simulated seconds, and the order of tests matters.
        /// "home-" keys are tested for sleep, cook, work, wash, toilet and clean in that order, so
        /// "home-cook" gives 600 and an unmatched home key gives 120. Any key containing "wood" or
        /// "fuel" gives 600 before the "help-" test is reached; "seek-fuel" is one example. Keys
        /// that match nothing get 60.
        /// </summary>
        public static float ActionSeconds(string key){
            if(key.StartsWith("experiment-"))return 600;if(key.StartsWith("home-"))return key.Contains("sleep")?1800:key.Contains("cook")?600:key.Contains("work")?1800:key.Contains("wash")?300:key.Contains("toilet")?180:key.Contains("clean")?600:120;
            if(key.StartsWith("bury-"))return 7200;if(key.StartsWith("desperate-remains-"))return 1800;if(key.StartsWith("upgrade-shelter-"))return 14400;if(key=="build-escape-raft")return 7200;if(key=="trial-escape-raft")return 3600;if(key=="reason-location")return 300;if(key=="scan-horizon")return 10*60;if(key=="read-route-card")return 300;if(key.StartsWith("location-discussion"))return 120;if(key=="drink")return 12;if(key.StartsWith("eat"))return 300;if(key=="rest")return 900;if(key=="faith")return 300;if(key=="forage"||key=="fish")return 600;if(key.Contains("wood")||key.Contains("fuel"))return 600;if(key=="collect-water"||key=="rain")return 180;if(key=="treat-water"||key=="cook")return 600;if(key=="build-storage")return 1800;if(key=="deposit-storage"||key=="retrieve-storage")return 60;if(key=="shelter")return 7200;if(key.StartsWith("help-"))return 45;if(key=="signal"||key=="raft")return 1800;if(key.Contains("discussion")||key.Contains("speech")||key.StartsWith("propose-alliance"))return 120;return 60;
        }
        // Simulation time is deliberately independent of frame time.
        public void AdvanceSeconds(double seconds)
        {
            // Zero or negative spans do nothing.
            if(seconds<=0)return;
            // A clock that was never started is seeded from the world's hour, so 7:00 becomes
            // 25200 s.
            if(state.simulationSeconds<=0)state.simulationSeconds=world.state.hour*3600d;
            double remaining=seconds;
            const double tickSeconds=10;
            // Ticks are at most 10 s, so 25 s runs as 10, 10 and 5. The small threshold ends the
            // loop even when the float tick leaves a tiny double remainder.
            while(remaining>.00001)
            {
                float dt=(float)Math.Min(tickSeconds,remaining);
                remaining-=dt;
                state.simulationSeconds+=dt;
                float hours=dt/3600f;
                AdvanceCampfires(dt);
                // The living are copied before the loop, so anyone who dies during this tick stays
                // in the array until the tick ends.
                var people=state.people.Where(p=>!p.dead).ToArray();foreach(var p in people)
                {
                    // Values taken before the tick let the notable-event checks below fire only on
                    // the tick that crosses a threshold.
                    float oldHealth=p.health,oldInjury=p.Condition("Injury"),oldIllness=p.Condition("Illness");
                    p.previousPosition=p.position;AdvanceLivingRoutine(p,hours);
                    // Hydration falls by 3.3 per hour, or 4.5 above 28 °C. Nutrition falls by
                    // 100/24 (about 4.17) per hour, scaled to 0.7 for anyone under 16. For a 10 s
                    // tick that is about 0.0116 nutrition for an adult.
                    p.hydration=Mathf.Max(0,p.hydration-(world.state.temperatureC>28?4.5f:3.3f)*hours);
                    p.nutrition=Mathf.Max(0,p.nutrition-(100f/24)*(p.age<16?.7f:1)*hours);
                    p.energy=Mathf.Max(0,p.energy-1.6f*hours);
                    // Loneliness is a weak background drive; isolation from useful resources is
                    // already represented by missing food, water and shelter.
                    p.Change("Loneliness",.08f*hours);
                    // Reconsider, Observe and the plan and horizon reviews run at most once per 60
                    // simulated seconds for each person.
                    if(p.nextReviewSeconds<=state.simulationSeconds){Reconsider(p);Observe(p);ReviewActivePlan(p);ReviewHorizon(p);p.nextReviewSeconds=state.simulationSeconds+60;}
                    if(string.IsNullOrEmpty(p.activeActionKey))ChooseByValues(p,true);
                    // Walking and action countdown are exclusive. Reaching the end of a route
                    // clears the action key, so the next tick may choose again.
                    if(p.activeMovement&&p.route.Count>0){WalkSeconds(p,dt);if(p.route.Count==0){Record(p,"Movement complete",p.activeActionKey+": reached the destination area.");p.activeMovement=false;p.activeActionKey="";}}
                    else{p.actionRemainingSeconds=Mathf.Max(0,p.actionRemainingSeconds-dt);if(p.actionRemainingSeconds<=0&&!string.IsNullOrEmpty(p.activeActionKey)){var selected=Choices(p).FirstOrDefault(c=>c.record.key==p.activeActionKey);if(selected!=null){selected.execute();Record(p,"Action resolved",selected.record.title+": "+p.reason);}else{Record(p,"Action cancelled",p.activeActionKey+": no longer available.");Thought(p,"What I meant to do is no longer available. I need another plan.",false,"horizon");}p.activeActionKey="";}}
                    // Cold is degrees below 14 °C times an exposure factor. That factor is 0.5 in
                    // the open, or falls from 0.5 toward 0.1 with shelter quality within 8 m of
                    // the shelter; fire warmth cuts it down to 0.3 of itself, and rain multiplies
                    // it by 1.5. For example, 4 °C in the open with no fire or rain gives 10 × 0.5
                    // = 5.
                    float cold=Mathf.Max(0,14-world.state.temperatureC)*(p.shelter&&Vector3.Distance(p.position,p.shelterPosition)<8?Mathf.Lerp(.5f,.1f,p.shelterQuality):.5f)*Mathf.Lerp(1f,.3f,FireWarmth(p))*(world.state.rainMmHour>0?1.5f:1);
                    // The cold of 5 above adds 0.225 health loss per hour. Because every factor in
                    // cold stays above zero, any temperature below 14 °C blocks the 0.12 per hour
                    // recovery on the next line.
                    float deprivation=(p.hydration<10?1.8f:0)+(p.nutrition<6?.45f:0)+cold*.045f+p.Condition("Illness")*.003f;
                    // Health recovers only when deprivation is exactly zero and energy is above
                    // 45, and it is held between 0 and 100.
                    p.health=Mathf.Clamp(p.health+(-deprivation+(deprivation==0&&p.energy>45?.12f:0))*hours,0,100);
                    p.Change("Stress",((p.hydration<25||p.nutrition<20)?.5f:-.1f)*hours);
                    p.Change("Fear",(deprivation>0?.15f:-.05f)*hours);
                    // Death leaves a body, clears all activity and is announced once, because the
                    // dead are filtered out of later ticks.
                    if(p.health<=0){p.dead=true;CreateBody(p,p.position);p.activeActionKey="";p.activeMovement=false;p.route.Clear();SetAction(p,"Deceased","This person did not survive.");Event(p.name+" died on the island.");}
                    // The critical-health notice is skipped when the same tick was fatal.
                    if(oldHealth>=35&&p.health<35&&!p.dead)QueueNotable(p,"critical-health",p.name+" is in critical condition (health below 35).",false);
                    if(oldInjury<40&&p.Condition("Injury")>=40)QueueNotable(p,"serious-injury",p.name+" has a serious injury.",false);
                    if(oldIllness<40&&p.Condition("Illness")>=40)QueueNotable(p,"serious-illness",p.name+" is seriously ill.",false);
                    // Refreshes the carried food and water totals after this tick's actions may
                    // have changed the lots.
                    p.food=Food(p);
                    p.water=Water(p);
                }
                // The social pass runs once after all people have been updated, at most once per
                // 120 simulated seconds.
                if(state.simulationSeconds>=state.nextSocialSeconds)
                {
                    Social(true);
                    state.nextSocialSeconds=state.simulationSeconds+120;
                }
            }
        }
        void WalkSeconds(Person p,float dt)
        {
            // Speed factor is mobility for the person's age, times 0.6 + 0.004 × fitness (fitness
            // 100 gives 1.0), times an injury term that reaches zero at injury 150.
            var speedFactor=AgeRules.MobilityBase(p.age)*(.6f+p.Trait("Fitness")*.004f)*Mathf.Clamp01(1-p.Condition("Injury")/150);
            // Slope is measured against the map.
            float steepness=0;
            if(p.route.Count>0)
            {
                var toWaypoint=p.route[0]-p.position;toWaypoint.y=0;
                // Slope is sampled only when the waypoint is more than 1 m away horizontally;
                // nearer than that it counts as flat.
                if(toWaypoint.magnitude>1)
                {
                    var forward=p.position+toWaypoint.normalized*5;
                    // Steepness is the angle in degrees of the terrain height change over the next
                    // 5 m toward the waypoint.
                    steepness=Mathf.Abs(Mathf.Atan2(world.map.Height(forward.x,forward.z)-world.map.Height(p.position.x,p.position.z),5)*Mathf.Rad2Deg);
                }
            }
            bool running=ShouldRun(p)&&steepness<28;
            // Slopes over 28° cut speed to 0.4 and rule out running; running on gentler ground
            // multiplies speed by 2.3.
            float steepFactor=steepness>28?.4f:(running?2.3f:1);
            var startPosition=p.position;
            // At speed factor 1 this is 1.15 m/s walking, or 2.645 m/s running, which covers about
            // 26 m in a 10 s tick.
            float baseMetresPerSecond=1.15f*speedFactor*steepFactor;
            // This value holds metres to cover in this tick, and it is consumed
            // in steps of at most 0.35 m.
            float remainingWalkMetres=baseMetresPerSecond*dt;
            const float microStep=.35f;
            while(p.route.Count>0&&remainingWalkMetres>0)
            {
                // A destination may be satisfied before its exact point.
                if(FollowDestinationReached(p)){p.route.Clear();break;}
                var target=p.route[0];
                float distance=Vector2.Distance(new Vector2(p.position.x,p.position.z),new Vector2(target.x,target.z));
                // A waypoint is dropped, without spending distance, when it is within 1 cm or a
                // resource or shared-destination check says it has been reached.
                if(distance<.01f||ResourceDestinationReached(p)||SharedDestinationReached(p,target,distance))
                {
                    // A reachable interaction point counts as reaching this waypoint, also when
                    // another survivor occupies the space nearby.
                    p.route.RemoveAt(0);continue;
                }
                float step=Math.Min(microStep,Math.Min(remainingWalkMetres,distance));
                // A step that cannot be spaced from others ends walking for this tick; the
                // leftover distance is lost, not carried over.
                if(!TrySpacedStep(p,target,step))break;
                remainingWalkMetres-=step;
                if(Vector2.Distance(new Vector2(p.position.x,p.position.z),new Vector2(target.x,target.z))<.01f)p.route.RemoveAt(0);
            }
            // Progress is judged from the position at the start of the tick, which is how blocked
            // or circling routes are detected.
            CheckTravelProgress(p,startPosition,dt);
            // On arrival the site becomes the cell whose centre is nearest by squared distance,
            // and the new surroundings are observed.
            if(p.route.Count==0){p.siteId=world.state.cells.OrderBy(c=>(At(c)-p.position).sqrMagnitude).First().id;Observe(p);}
            p.fire=NearbyFire(p,6)!=null;
            // Running and movement on steeper ground are more fatiguing.
            p.energy=Mathf.Max(0,p.energy-dt/3600f*6*(running?2.4f:steepness>28?1.6f:1)/Mathf.Max(.3f,speedFactor));
        }
        // One completed simulation hour.
        public void HourlyEffects()
        {
            // Wildlife, dependence and ageing checks run once per hour for each living person.
            foreach(var p in state.people.Where(p=>!p.dead)){
                WildlifeEncounter(p);UpdateDependence(p);
                UpdateAgeAndCognition(p);
                p.Change("Injury",p.health>65?-.03f:0);
                // Grief eases only on the hour when the world hour is a multiple of 24, by 0.1 to
                // 0.3 depending on resilience.
                if(world.state.hour%24==0)p.Change("Grief",-.2f*(.5f+p.Trait("Resilience")/100));
                // Carried supplies belong to their owner. They remain located with them unless
                // deposited in storage.
                foreach(var f in world.state.food.Where(f=>f.ownerId==p.id&&f.structureId==0))f.cellId=p.siteId;
                foreach(var w in world.state.water.Where(w=>w.ownerId==p.id&&w.structureId==0))w.cellId=p.siteId;
            }
            Social(false);
        }
        /// <summary>
        /// Regression checks for loops seen in the simulation. Each adds real structures and lots
        /// to the live state and throws a named exception when an old fault reappears.
        /// </summary>
        public void CheckLoopRegressions()
        {
            var p=state.people.First();p.dead=false;p.nutrition=20;p.hydration=20;p.wood=0;
            // A campfire holding only ash and charcoal must not count as something worth
            // retrieving from.
            var fire=new StructureRecord{id=state.nextStructure++,owner=p.id,kind="Campfire",position=p.position,ashKg=1,charcoalKg=1};state.structures.Add(fire);
            if(CanRetrieveUseful(p,fire))throw new Exception("Ash retrieval still eligible");
            var store=new StructureRecord{id=state.nextStructure++,owner=p.id,kind="Storage",position=p.position,capacityKg=80};state.structures.Add(store);
            foreach(var w in world.state.water.Where(w=>w.ownerId==p.id))w.litres=0;
            // Forty boiled lots of 0.25 L give 10 L of carried water split into many small pieces.
            for(int i=0;i<40;i++)world.state.water.Add(new WaterLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,litres=.25f,process="Boiled"});
            var carried=Water(p);Deposit(p,store);
            // The deposit must move water, so at least 0.1 L fewer is carried, and it must still
            // leave about 2 L carried; it fails if under 1.99 L remains.
            if(Water(p)>=carried-.1f||Water(p)<1.99f)throw new Exception("Fragmented water deposit failed");
            foreach(var w in world.state.water.Where(w=>w.ownerId==p.id&&w.structureId==0))w.litres=0;
            if(!CanRetrieveUseful(p,store))throw new Exception("Actual stored water unavailable");
            // With carried water zeroed, retrieval must return at least 1.9 L of safe water from
            // storage.
            Retrieve(p,store);if(SafeWater(p)<1.9f)throw new Exception("Actual water retrieval failed");
            // Regress a stale-location pursuit without another comrade needing to become visible.
            var comrade=state.people.Skip(1).First();
            // The comrade is moved to the farthest cell, while the bond still says they were seen
            // at p's site this hour. Following that stale location must put a cooldown on pursuing
            // them.
            var newSite=world.state.cells.OrderByDescending(c=>(At(c)-p.position).sqrMagnitude).First();
            comrade.position=At(newSite);var bond=p.BondWith(comrade);bond.lastSeenHour=world.state.hour;bond.lastSeenSite=p.siteId;
            p.position=At(Cell(p));p.route.Clear();GoToKnownPerson(p,comrade,"stale-location regression");
            if(CanPursuePerson(p,comrade))throw new Exception("Stale-person pursuit has no cooldown");
            // A known burning resource site must not remain eligible, and an observed safe site
            // clears that hazard memory.
            var burning=Cell(p);burning.burningKg=2;Remember(p,burning);
            if(CanRetry(p,"route-"+burning.id))throw new Exception("Known burning resource site still eligible");
            burning.burningKg=0;Remember(p,burning);
            if(!CanRetry(p,"route-"+burning.id))throw new Exception("Observed safe site did not clear hazard memory");
            // An automatic campfire must not be placed right beside a shelter.
            var shelter=new StructureRecord{id=state.nextStructure++,kind="Shelter",owner=p.id,position=p.position};state.structures.Add(shelter);p.wood=5;var camp=CreateCampfire(p);if(camp!=null&&Vector3.Distance(camp.position,shelter.position)<4.99f)throw new Exception("Unsafe automatic campfire placement");
        }
    }
}
