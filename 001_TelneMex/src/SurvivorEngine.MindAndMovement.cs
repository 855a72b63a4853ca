/*
 * Builds and maintains each survivor's inner state and moves them around the island.
 * InitializeMind and InitializeValues fill in missing lists and seed beliefs, motives and value
 * weights once per person; Evidence adjusts beliefs, and Reconsider rebuilds motives and goals
 * from those beliefs and current needs. The movement helpers share per-person memory: failed
 * attempts set retry times in attemptMemory, which CanRetry then consults for routes, exploration
 * and person searches. Route-following, stall detection and collision-aware stepping keep living
 * people apart using PersonalRadius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public partial class SurvivorEngine
    {
        public void InitializeMind(Person p)
        {
            // Runs on every call so that data loaded without newer fields gets empty collections
            // before anything below reads them.
            InitializeRoutine(p);
            if(p.ideas==null)p.ideas=new List<ExperimentIdea>();
            if(p.plan==null)p.plan=new HorizonPlan();
            if(p.qualifications==null)p.qualifications=new List<string>();if(p.hobbies==null)p.hobbies=new List<string>();if(p.practicalExperience==null)p.practicalExperience=new List<PracticalExperience>();if(p.beliefs==null)p.beliefs=new List<PersonalBelief>();if(p.goals==null)p.goals=new List<PersonalGoal>();if(p.motivations==null)p.motivations=new List<PersonalMotivation>();if(p.siteMemories==null)p.siteMemories=new List<SiteMemory>();if(p.faith==null)p.faith=new FaithProfile();
            // Site memories that have a visit hour but no separate food or water record inherit
            // the visit hour at 0.8 confidence, as second-hand certainty rather than the 1.0 that
            // a direct observation gives in Remember.
            foreach(var m in p.siteMemories)
            {if(m.foodSource==0&&m.foodHour==0&&m.hour>0){m.foodHour=m.hour;m.foodConfidence=.8f;}
             if(m.waterSource==0&&m.waterHour==0&&m.hour>0){m.waterHour=m.hour;m.waterConfidence=.8f;}}
            // Everything after this guard runs only once per person; people already off the island
            // also get no seeded beliefs or motives.
            InitializeDevelopment(p);InitializeValues(p);if(p.mindInitialized)return;p.mindInitialized=true;
            if(!string.IsNullOrEmpty(p.offIslandStatus))return;
            // Settlers start at 5; others start at clamp(30 + 0.35×Optimism + 0.3×Desire for
            // rescue, 15, 95), e.g. Optimism 60 and Desire 50 give 30 + 21 + 15 = 66.
            float rescue=p.scenario=="Voluntary settlers"?5:Mathf.Clamp(30+p.Trait("Optimism")*.35f+p.Trait("Desire for rescue")*.3f,15,95);
            // This is the rescue wait the person expects; Reconsider divides elapsed days by it to
            // judge how overdue help is.
            p.expectedRescueHours=p.scenario=="Lost divers"?24:(p.scenario=="Plane crash"?72:120);
            p.beliefs.Add(new PersonalBelief{key="rescue",text="Help will probably reach me soon",confidence=rescue,evidence=p.scenario=="Voluntary settlers"?"I came to live here; rescue was not part of the plan.":"My expectation about the trip; I have seen no rescuers.",updatedHour=world.state.hour});
            if(p.faith.Religious)p.motivations.Add(new PersonalMotivation{key="faith",text="Live in keeping with my beliefs",source=p.faith.tradition+" · "+p.faith.meaning,intensity=p.faith.importance});
            p.beliefs.Add(new PersonalBelief{key="sharing",text="Other people will share when I need help",confidence=p.Trait("Trust"),evidence="My prior experience of people; not yet tested here.",updatedHour=world.state.hour});
            p.motivations.Add(new PersonalMotivation{key="survive",text="Stay alive",source="Self-preservation",intensity=95});
            p.motivations.Add(new PersonalMotivation{key="autonomy",text="Keep control over my own choices",source="Independence",intensity=p.Trait("Independence")});
            p.motivations.Add(new PersonalMotivation{key="connection",text="Have people I can rely on",source="Sociability and attachment",intensity=(p.Trait("Sociability")+p.Trait("Attachment"))/2});
            // Only family members whose off-island status is set produce a reunion motive and an
            // opening thought; family on the island is covered by the child loop below and by
            // Reconsider.
            foreach(var b in p.relationships.Where(b=>!string.IsNullOrEmpty(b.family)))
            {var o=Find(b.other);if(o!=null&&!string.IsNullOrEmpty(o.offIslandStatus))
                {p.motivations.Add(new PersonalMotivation{key="home-"+o.id,text="Be reunited with "+o.name,targetPerson=o.id,source="Family member last known at mainland home",intensity=p.Trait("Attachment")});
                 Thought(p,"I keep thinking about "+o.name+" at home. I wonder whether they know what happened.",true,"people");}}
            p.motivations.Add(new PersonalMotivation{key="rescue",text="Get home safely",source="Desire for rescue",intensity=p.Trait("Desire for rescue")});
            // A parent-and-child relationship creates a caring duty, not an experiment.
            foreach(var b in p.relationships.Where(b=>b.family=="Child"))
                p.motivations.Add(new PersonalMotivation{key="care-"+b.other,text="Protect "+(Find(b.other)?.name??"my child"),targetPerson=b.other,source="Family attachment",intensity=60+p.Trait("Attachment")*.4f});
        }
        /// <summary>
        /// Returns 50, a neutral midpoint, when the belief list is null or has no entry for the
        /// key.
        /// </summary>
        public float Belief(Person p,string key){return p.beliefs?.Find(b=>b.key==key)?.confidence??50;}
        void Evidence(Person p,string key,float delta,string evidence)
        {
            // Called first so the belief list exists and is seeded before it is searched; unknown
            // keys are then ignored.
            InitializeMind(p);
            var b=p.beliefs.Find(q=>q.key==key);if(b==null)return;
            float old=b.confidence;
            b.confidence=Mathf.Clamp(b.confidence+delta,0,100);b.evidence=evidence;b.updatedHour=world.state.hour;
            // A thought is raised only when confidence crosses a 20-point band, e.g. 66 to 58
            // moves from band 3 to band 2, so small daily drifts stay silent.
            if(Mathf.FloorToInt(old/20)!=Mathf.FloorToInt(b.confidence/20))
                Thought(p,key=="rescue"?(b.confidence<40?"I am losing confidence that help will come soon. I need to think further ahead.":"Another day without help. I still hope, but I cannot rely on rescue."):(b.confidence<40?"I cannot assume people will share with me.":"There are people here I may be able to rely on."),true,"people");
        }
        /// <summary>Update beliefs from evidence and derive new motives.</summary>
        public void Reconsider(Person p)
        {
            // Location knowledge must exist before the location goal below checks whether it is
            // initialized.
            InitializeMind(p);InitializeLocationKnowledge(p);
            // A rescue estimate becomes less certain by observation
            // alone after each day without any sign of rescue.
            if(world.state.hour>p.arrivalHour&&(world.state.hour-p.arrivalHour)%24==0&&p.lastBeliefReviewHour!=world.state.hour)
            {
                // Storing the hour stops the same daily review from being applied twice if
                // Reconsider runs more than once in that hour.
                p.lastBeliefReviewHour=world.state.hour;
                float days=(world.state.hour-p.arrivalHour)/24f;
                // Ratio of days passed to days expected, limited to 0.2–2; a plane-crash survivor
                // (72 h) on day 3 gets 1.
                float overdue=Mathf.Clamp(days/(p.expectedRescueHours/24f),.2f,2f);
                // Less stubborn and more adaptable people update faster: Stubbornness 50 and
                // Adaptability 40 give 0.5 + 0.5 + 0.2 = 1.2, so the day-3 example lowers rescue
                // confidence by 1 × 1.2 × 2.4 = 2.88.
                float susceptibility=.5f+(100-p.Trait("Stubbornness"))*.01f+p.Trait("Adaptability")*.005f;
                Evidence(p,"rescue",-overdue*susceptibility*2.4f,"No rescue observed during "+days.ToString("0")+" days on the island. Absence is not proof that nobody is searching.");
            }
            // Avoidance motives are rebuilt from scratch on every call, so one drops out as soon
            // as tension falls back under the threshold.
            p.motivations.RemoveAll(m=>m.key.StartsWith("avoid-"));
            foreach(var b in p.relationships)
            {
                if(Fate(b.other)=="On island"&&Find(b.other)!=null)
                {
                    // Tension rises with resentment and with trust below 35 and falls with
                    // friendship; resentment 20, trust 20 and friendship 10 give 20 + 10.5 − 2 =
                    // 28.5, just over the threshold of 28.
                    float tension=Mathf.Clamp(b.resentment+(35-b.trust)*.7f-b.friendship*.2f,0,100);
                    if(tension>28)p.motivations.Add(new PersonalMotivation{key="avoid-"+b.other,text="Keep away from "+Find(b.other).name,targetPerson=b.other,intensity=tension,source="My experience of tension and distrust"});
                }
            }
            // Goals are derived state: cleared and rebuilt each call, then sorted so the highest
            // priority comes first.
            p.goals.Clear();

            if(p.faith.Religious)p.goals.Add(new PersonalGoal{key="faith",text="Maintain my personal spiritual practice",priority=p.faith.importance*.5f,reason=p.faith.practice+" · "+p.faith.diet,status=world.state.hour-p.faith.lastPracticeHour<24?"Practiced today":"Considering"});
            // Need goals rise as the need falls; at hydration 30 the water goal has priority 70
            // and progress 0.3.
            p.goals.Add(new PersonalGoal{key="water",text="Secure drinking water",priority=100-p.hydration,status=p.hydration>80?"Satisfied for now":"Active",reason="Hydration and my own stored water",progress=p.hydration/100});
            p.goals.Add(new PersonalGoal{key="food",text="Find enough usable food",priority=95-p.nutrition,status=p.nutrition>85?"Satisfied for now":"Active",reason="Hunger and my own supplies",progress=p.nutrition/100});
            p.goals.Add(new PersonalGoal{key="rest",text="Recover energy",priority=95-p.energy,reason="Fatigue",progress=p.energy/100});
            float r=Belief(p,"rescue");p.goals.Add(new PersonalGoal{key="rescue",text="Be visible to rescuers",priority=r*.7f+p.Trait("Desire for rescue")*.25f,status=p.signal?"Signal placed; uncertain outcome":"Active",reason="I put the chance of help arriving soon at "+r.ToString("0")+" / 100",progress=p.signal?1:0});
            // Escape is deferred while rescue confidence is at least 65; below that, three or more
            // raft units mark it blocked rather than finished, and progress is raft/3.
            p.goals.Add(new PersonalGoal{key="escape",text="Investigate a safe way off the island",priority=(100-r)*.55f+p.Trait("Willingness to leave")*.25f,status=r>=65?"Deferred":p.raft>=3?"Blocked: no verified safe route":"Considering",reason=r>=65?"I expect rescue; I do not want to spend resources on a raft yet.":"I cannot count on rescue, but an unsafe crossing could kill me.",progress=p.raft/3f});
            // Every motive aimed at a person, such as care, reunion or avoidance, becomes a goal
            // at three quarters of its intensity.
            foreach(var m in p.motivations.Where(m=>m.targetPerson>0))p.goals.Add(new PersonalGoal{key=m.key,text=m.text,targetPerson=m.targetPerson,priority=m.intensity*.75f,reason=m.source,status=Fate(m.targetPerson)=="On island"?"Active":"No known island location"});
            // Value weights are on a 0–1 scale here, so this priority tops out at 55.
            if(p.locationTheory.initialized)p.goals.Add(new PersonalGoal{key="location",text="Work out where we are and whether other land might be reachable",priority=Weight(p,"Rescue and home")*35+Weight(p,"Discovery")*20,status=p.locationTheory.analyzed?"Unverified theory":"Considering",reason=p.locationTheory.summary});
            p.goals=p.goals.OrderByDescending(g=>g.priority).ToList();
        }

        /// <summary>
        /// Records a first-hand visit: the person becomes the source of the food and water data at
        /// full confidence and the present hour.
        /// </summary>
        void Remember(Person p,EcologyCell c)
        {
            var m=p.siteMemories.Find(x=>x.id==c.id);
            if(m==null){m=new SiteMemory{id=c.id};p.siteMemories.Add(m);} 
            m.hour=m.foodHour=m.waterHour=world.state.hour;m.foodSource=m.waterSource=p.id;m.foodConfidence=m.waterConfidence=1;
            m.terrainObserved=true;m.elevationSeen=c.height;m.fireObserved=c.burningKg>0;m.woodSeen=c.fallenWoodKg;
            m.foodSeen=Harvestable(c);m.waterSeen=Fresh(c);
        }
        /// <summary>
        /// Uses simulation seconds when they are positive, or else converts whole hours to seconds,
        /// so retry deadlines stay comparable in either mode.
        /// </summary>
        double PlanningTime=>state.simulationSeconds>0?state.simulationSeconds:world.state.hour*3600.0;
        bool CanRetry(Person p,string key)
        {
            // A route to a site remembered as burning in the last 6 hours is refused whatever the
            // attempt memory says.
            if(key.StartsWith("route-")&&int.TryParse(key.Substring(6),out var site)&&
                p.siteMemories.Any(m=>m.id==site&&m.fireObserved&&world.state.hour-m.hour<6))return false;
            p.attemptMemory??=new List<AttemptMemory>();
            var m=p.attemptMemory.Find(x=>x.key==key);
            // An attempt never tried before is always allowed; a failed one waits until its
            // retryAfter time.
            return m==null||PlanningTime>=m.retryAfter;
        }
        void RememberFailedAttempt(Person p,string key,float seconds,string reason)
        {
            p.attemptMemory??=new List<AttemptMemory>();
            var m=p.attemptMemory.Find(x=>x.key==key);
            if(m==null){m=new AttemptMemory{key=key};p.attemptMemory.Add(m);}
            m.failures++;m.lastSeconds=PlanningTime;
            float recall=Mathf.Clamp(p.cognitiveHealth.recall/100,.1f,1);
            // Each failure lengthens the wait by half the base period, up to 4×, and the result is
            // scaled by recall (minimum 0.1); a third failure on an 1800 s base gives 3600 s, or
            // 1800 s at recall 50.
            m.retryAfter=PlanningTime+seconds*Mathf.Min(4,1+(m.failures-1)*.5f)*recall;
            Record(p,"Action failed",reason+" I will reconsider before repeating this attempt.");
        }
        public int ExplorationFrontier(Person p)
        {
            // Breadth-first search outward from the current site over the cell adjacency graph.
            var seen=new HashSet<int>{p.siteId};var q=new Queue<int>();q.Enqueue(p.siteId);
            int guard=0;
            // The guard limits dequeues to the number of cells, so the loop always ends.
            while(q.Count>0&&guard++<world.state.cells.Count)
            {
                int id=q.Dequeue();
                // Neighbours are ordered by a hash mixed with the person's id, so different people
                // branch in different but repeatable orders.
                foreach(int next in edges[id].OrderBy(id=>unchecked((uint)(id*397^p.id))))
                    if(seen.Add(next))
                    {
                        // Returns the nearest unknown site that is not in a retry wait; known
                        // sites are only passed through.
                        if(!p.knownSites.Contains(next)&&CanRetry(p,"route-"+next))return next;
                        q.Enqueue(next);
                    }
            }
            return -1;
        }
        /// <summary>
        /// Counts the person's own unstored, unspoiled food that is edible now or becomes usable
        /// once cooked.
        /// </summary>
        float PotentialFood(Person p)=>world.state.food.Where(f=>f.ownerId==p.id&&f.structureId==0&&!f.spoiled&&(LivingWorld.IsEdible(f)||LivingWorld.Species[f.species].preparation=="Cook")).Sum(f=>f.kg);
        bool GoToPosition(Person p,Vector3 point,string why)
        {
            p.resourceArrival=false;
            // Snaps the point to the nearest cell centre so that Go can plan a cell route toward
            // it.
            var cell=world.state.cells.OrderBy(c=>(At(c)-point).sqrMagnitude).First();
            bool valid;
            // Already inside the target cell means no cell route is needed, and the route is
            // emptied.
            if(cell.id==p.siteId){p.route.Clear();valid=false;}else valid=Go(p,cell,why);
            // The flag is cleared again after Go, so walking to an exact point never counts as a
            // resource arrival.
            p.resourceArrival=false;
            // Fails only when the target is another cell and no route to it could be made.
            if(!valid&&p.route.Count==0&&cell.id!=p.siteId)return false;
            if(Vector2.Distance(new Vector2(p.position.x,p.position.z),new Vector2(point.x,point.z))>1)
            {
                // The exact point is added as the final waypoint unless it is already there,
                // leaving the last step to the precise position.
                if(p.route.Count==0||Vector3.Distance(p.route[p.route.Count-1],point)>.1f)p.route.Add(point);
                p.routePurpose=p.chosenActionKey;SetAction(p,"Walking",why);
                return true;
            }
            return valid;
        }
        bool CanPursuePerson(Person p,Person other)
        {
            if(!CanRetry(p,"person-search-"+other.id))return false;
            var bond=p.relationships.Find(b=>b.other==other.id);
            // Pursuit is allowed if the other person is within 180 units or was seen at a known
            // site in the last 24 hours, and is not in a search backoff.
            return Vector3.Distance(p.position,other.position)<180||
                (bond!=null&&bond.lastSeenSite>=0&&world.state.hour-bond.lastSeenHour<24);
        }
        bool GoToKnownPerson(Person p,Person other,string why)
        {
            if(!CanPursuePerson(p,other))return false;
            if(Vector3.Distance(p.position,other.position)<180)return GoToPosition(p,other.position,why);
            var bond=p.relationships.Find(b=>b.other==other.id);
            // CanPursuePerson has already ensured that a bond with a last-seen site exists when
            // the other person is far away.
            var c=world.state.cells[bond.lastSeenSite];
            // Heads to the last-seen cell while more than 12 units from it; once there, the search
            // fans out instead.
            if(Vector3.Distance(p.position,At(c))>12&&Go(p,c,why))return true;
            // Picks a neighbouring cell, with sites never visited (hour −1) first and then the
            // least recently seen, skipping the current site and blocked routes.
            var continuation=edges[c.id].Select(id=>world.state.cells[id]).Where(n=>CanRetry(p,"route-"+n.id)&&n.id!=p.siteId)
                .OrderBy(n=>p.siteMemories.Find(m=>m.id==n.id)?.hour??-1).FirstOrDefault();
            // The 900 s backoff stops the person from walking straight back to the same last-seen
            // spot.
            RememberFailedAttempt(p,"person-search-"+other.id,900,
                "I reached the last known area but cannot see "+other.name+". I need to search nearby and reassess, rather than return to the same point.");
            return continuation!=null&&Go(p,continuation,"I am searching near "+other.name+"'s last known location; their current location is unknown.");
        }
        bool MayWaitForDependent(Person p,Person other)
        {
            float d=Vector3.Distance(p.position,other.position);
            // Waiting stays allowed for 300 s of planning time, and longer only while the
            // dependent has come more than 10 units closer than when the wait began.
            return p.careWaitPerson!=other.id||p.careWaitStarted<0||PlanningTime-p.careWaitStarted<300||
                d<p.careWaitDistance-10;
        }
        void WaitForDependent(Person p,Person other)
        {
            float d=Vector3.Distance(p.position,other.position);
            // Starting a new wait, or seeing the dependent come more than 10 units closer, resets
            // the timer and the reference distance.
            if(p.careWaitPerson!=other.id||p.careWaitStarted<0||d<p.careWaitDistance-10)
            {p.careWaitPerson=other.id;p.careWaitStarted=PlanningTime;p.careWaitDistance=d;}
            p.energy=Mathf.Min(100,p.energy+3);
            SetAction(p,"Waiting for a dependent","I chose to wait for "+other.name+" rather than move farther away.");
        }
        void ApproachDependent(Person p,Person other)
        {
            // Clears the wait state so a later wait for this person starts a fresh 300 s window.
            p.careWaitPerson=0;p.careWaitStarted=-1;
            GoToKnownPerson(p,other,"Waiting has not brought "+other.name+" closer; I will go toward their last known position.");
        }
        void CheckTravelProgress(Person p,Vector3 before,float seconds)
        {
            if(p.route.Count==0)return;
            // Progress is measured horizontally against the final waypoint only.
            Vector3 target=p.route[p.route.Count-1];
            float distance=Vector2.Distance(new Vector2(p.position.x,p.position.z),new Vector2(target.x,target.z));
            // A new final target, or the first check, resets the best distance from the position
            // before this step.
            if(p.routeBestDistance<0||Vector3.Distance(target,p.routeProgressTarget)>.1f)
            {p.routeProgressTarget=target;p.routeBestDistance=Vector2.Distance(new Vector2(before.x,before.z),new Vector2(target.x,target.z));p.stalledTravelSeconds=0;}
            // Improvements must beat 0.05 units, so jitter in place does not count as progress.
            if(distance<p.routeBestDistance-.05f){p.routeBestDistance=distance;p.stalledTravelSeconds=0;}
            else p.stalledTravelSeconds+=seconds;
            // After 300 s without progress, the cell nearest the target is marked as a failed
            // route for 1800 s and all movement state is cleared.
            if(p.stalledTravelSeconds>=300)
            {
                var cell=world.state.cells.OrderBy(c=>(At(c)-target).sqrMagnitude).First();
                RememberFailedAttempt(p,"route-"+cell.id,1800,"My route made no progress for five minutes; "+p.routePurpose+" is blocked.");
                p.route.Clear();p.activeMovement=false;p.activeActionKey="";p.stalledTravelSeconds=0;
            }
        }
        /// <summary>
        /// Scales with body size and is clamped to 0.5–0.95; height 1.7 and width 1 give 0.32 × 1.7
        /// + 0.2 = 0.744.
        /// </summary>
        public static float PersonalRadius(Person p)=>Mathf.Clamp(.32f*p.bodyHeight*p.bodyWidth+.2f,.5f,.95f);
        bool PositionClear(Person p,Vector3 at)
        {
            if(!world.map.Land(at.x,at.z))return false;
            // Dead people are ignored; two people overlap when their centres are closer than the
            // sum of their radii.
            foreach(var q in state.people)if(q.id!=p.id&&!q.dead)
            {
                float r=PersonalRadius(p)+PersonalRadius(q),dx=at.x-q.position.x,dz=at.z-q.position.z;
                if(dx*dx+dz*dz<r*r)return false;
            }
            return true;
        }
        public Vector3 FindOpenPosition(Person p,Vector3 centre)
        {
            for(int i=0;i<4096;i++)
            {
                // Candidates spiral outward from the centre, the radius growing with the square
                // root of the index and the angle turning by a fixed step, so the disc fills
                // evenly out to about 109 units.
                float distance=i==0?0:1.7f*Mathf.Sqrt(i);
                float angle=i*2.39996323f;
                var c=centre+new Vector3(Mathf.Cos(angle)*distance,0,Mathf.Sin(angle)*distance);
                if(PositionClear(p,c)){c.y=world.map.Height(c.x,c.z);return c;}
            }
            // Throws rather than returning an overlapping spot when all 4096 candidates are
            // blocked.
            throw new InvalidOperationException("No free landing space found near this shore.");
        }
        public void SeparateExistingSurvivors()
        {
            // Processed in id order: lower ids keep their place and later people are moved away
            // from positions already settled.
            foreach(var p in state.people.Where(p=>!p.dead).OrderBy(p=>p.id))
                if(!PositionClear(p,p.position))
                {
                    p.position=FindOpenPosition(p,p.position);
                    p.previousPosition=p.position;
                }
        }
        bool ClearStep(Person p,Vector3 at)
        {
            if(!world.map.Land(at.x,at.z))return false;
            var start=new Vector2(p.position.x,p.position.z);
            var delta=new Vector2(at.x,at.z)-start;
            float lengthSq=delta.sqrMagnitude;
            foreach(var q in state.people)if(q.id!=p.id&&!q.dead)
            {
                var point=new Vector2(q.position.x,q.position.z);
                // Projects each other person onto the step segment and tests the closest point, so
                // a step that would pass through someone is rejected, not just one that ends on
                // them.
                float fraction=lengthSq>1e-6f?Mathf.Clamp01(Vector2.Dot(point-start,delta)/lengthSq):0;
                float r=PersonalRadius(p)+PersonalRadius(q);
                var closest=start+delta*fraction;
                if((point-closest).sqrMagnitude<r*r)return false;
            }
            return true;
        }
        public bool TrySpacedStep(Person p,Vector3 target,float step)
        {
            // Someone already overlapping another person is first moved to open ground, or every
            // step would fail.
            if(!PositionClear(p,p.position))
            {
                p.position=FindOpenPosition(p,p.position);
                p.previousPosition=p.position;
            }
            var direction=target-p.position;direction.y=0;
            if(direction.sqrMagnitude<1e-6f)return false;
            direction.Normalize();
            // Even ids try the positive turn first and odd ids the negative one.
            float rotation=p.id%2==0?1:-1;
            // Tries straight ahead, then 45° and 90° turns to each side; returns false if all five
            // are blocked.
            foreach(float angle in new[]{0,45*rotation,-45*rotation,90*rotation,-90*rotation})
            {
                var q=p.position+Quaternion.AngleAxis(angle,Vector3.up)*direction*step;
                if(ClearStep(p,q)){q.y=world.map.Height(q.x,q.z);p.position=q;return true;}
            }
            return false;
        }

        bool IsResourceJourney(Person p)=>p.chosenActionKey=="explore"||p.chosenActionKey=="search-water"||p.chosenActionKey=="seek-water"||p.chosenActionKey=="seek-food"||p.chosenActionKey=="seek-fuel";
        Vector3 ResourceApproach(Person p,EcologyCell c)
        {
            // Each person gets a different point 2.4 units from the cell centre, chosen from their
            // id and the cell id, so several people do not converge on one spot.
            float angle=Mathf.Repeat(p.id*2.39996323f+c.id*.31f,Mathf.PI*2);
            var q=At(c)+new Vector3(Mathf.Cos(angle),0,Mathf.Sin(angle))*2.4f;
            // Falls back to the cell centre when the offset point is not land.
            if(!world.map.Land(q.x,q.z))return At(c);
            q.y=world.map.Height(q.x,q.z);return q;
        }
        bool ResourceDestinationReached(Person p)=>p.resourceArrival&&p.route.Count==1&&Vector2.Distance(new Vector2(p.position.x,p.position.z),new Vector2(p.resourceDestination.x,p.resourceDestination.z))<=3;
        /// <summary>
        /// Counts as arrived on the last leg when someone else already stands on the target and
        /// this person is touching distance from them, since the exact point cannot be reached.
        /// </summary>
        bool SharedDestinationReached(Person p,Vector3 target,float distance)=>p.route.Count==1&&state.people.Any(q=>q.id!=p.id&&!q.dead&&Vector2.Distance(new Vector2(q.position.x,q.position.z),new Vector2(target.x,target.z))<PersonalRadius(q)+.1f&&distance<=PersonalRadius(p)+PersonalRadius(q)+.25f);
        /// <summary>
        /// Ids below CampIdBase are real structures; higher ids are answered by a camp summary.
        /// </summary>
        public StructureRecord Structure(int id)=>id<CampIdBase?state.structures?.Find(s=>s.id==id):CampSummary(id);
        public StructureRecord EnsureShelter(Person p)
        {
            // Lookup order: the assigned shelter if it still provides cover, then any shelter this
            // person owns, and only then a new one.
            var s=state.structures.Find(x=>x.id==p.shelterStructureId&&ProvidesCover(x));
            if(s!=null)return s;
            s=state.structures.Find(x=>x.owner==p.id&&x.kind=="Shelter");
            // Re-linking an owned shelter also syncs its quality to the person's shelter quality.
            if(s!=null){p.shelterStructureId=s.id;s.quality=p.shelterQuality;return s;}
            s=new StructureRecord{id=state.nextStructure++,owner=p.id,cellId=p.siteId,kind="Shelter",
                name=p.name+"'s shelter",position=p.shelterPosition,quality=p.shelterQuality,
                materialKg=5,capacityKg=35f};
            state.structures.Add(s);p.shelterStructureId=s.id;return s;
        }
        void BuildStorage(Person p)
        {
            if(p.wood<8)return;
            // The same 8 kg is moved between ledger accounts so that wood totals still balance.
            p.wood-=8;world.state.ledger.personalWoodKg-=8;world.state.ledger.constructionWoodKg+=8;
            state.structures.Add(new StructureRecord{id=state.nextStructure++,owner=p.id,cellId=p.siteId,kind="Storage",
                name=p.name+"'s storage",position=p.position+new Vector3(2,0,2),materialKg=8,capacityKg=80});
            SetAction(p,"Building storage","I made a small personal storage chest.");
        }
        /// <summary>
        /// Adds stored fuel, items, and food and water linked by structure id, counting litres of
        /// water directly as mass.
        /// </summary>
        public float StoredMass(StructureRecord s)=>s.woodKg+s.ashKg+s.charcoalKg+s.items.Sum(i=>i.kg)+world.state.food.Where(f=>f.structureId==s.id).Sum(f=>f.kg)+world.state.water.Where(w=>w.structureId==s.id).Sum(w=>w.litres);
        public void Deposit(Person p,StructureRecord s)=>DepositActual(p,s);

        public void Retrieve(Person p,StructureRecord s)=>RetrieveActual(p,s);

        public void InitializeValues(Person p)
        {
            // These collections are created on every call; the rest runs only once.
            p.values??=new PersonalValues();p.values.weights??=new List<Score>();p.consideredActions??=new List<ConsideredAction>();p.disclosures??=new List<Disclosure>();
            if(p.values.initialized)return;
            InitializeDevelopment(p);
            // Seeding from the world seed and person id makes the jitter below repeatable for the
            // same world and person.
            var rng=new System.Random(state.seed^(p.id*374761393));
            // Indices match ValueNames; some slots keep fixed defaults and the rest are
            // overwritten from traits below.
            float[] idealized={55,45,0,0,0,0,0,0,0,50,0};
            idealized[2]=p.faith.Religious?p.faith.importance*(.5f+p.faith.observance*.005f):0;
            idealized[3]=p.Trait("Attachment");idealized[4]=.5f*p.Trait("Generosity")+.5f*p.Trait("Cooperation");
            idealized[5]=p.Trait("Independence");idealized[6]=p.Trait("Caution");idealized[7]=p.Trait("Desire for rescue");
            idealized[8]=p.Trait("Curiosity");idealized[10]=100-p.Trait("Trust");
            // Children under 15 get raised floors for several values and a reduced independence
            // weight.
            if(p.age<15){idealized[0]=Mathf.Max(60,idealized[0]);idealized[3]=Mathf.Max(75,idealized[3]);idealized[5]*=.35f;idealized[6]=Mathf.Max(75,idealized[6]);idealized[7]=Mathf.Max(65,idealized[7]);}
            // Each weight gets a uniform jitter of −24 to +24; slot 2 stays exactly 0 for
            // non-religious people.
            for(int i=0;i<ValueNames.Length;i++)Person.Set(p.values.weights,ValueNames[i],i==2&&!p.faith.Religious?0:idealized[i]+rng.Next(-24,25));
            p.values.initialized=true;
        }
        /// <summary>
        /// Converts a stored 0–100 value weight to a 0–1 multiplier.
        /// </summary>
        float Weight(Person p,string key)=>p.values.Get(key)/100;
    }
}
