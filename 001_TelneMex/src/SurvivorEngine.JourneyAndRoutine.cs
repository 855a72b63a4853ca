/*
 * Moves food, water and wood between a survivor and a structure, and estimates a survivor's
 * position along the planned journey from how long they remember travelling. It also lets
 * survivors share those estimates, offers the location actions as choices, queues notable events,
 * runs two self-checks, and sets up the paradise map and daily living needs. The location actions
 * rely on InitializeLocationKnowledge running first, which in turn runs InitializeJourney once per
 * incident. Supplies are moved by splitting lots: the source lot shrinks and a copy with a fresh
 * id from world.state.nextLot is added at the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex {
    public partial class SurvivorEngine {
        /// <summary>
        /// One capacity budget, from capacityKg minus StoredMass, is shared by food, water and wood
        /// in that order, so earlier kinds can use it all up. Food(p)-1 kg stays carried. Example:
        /// capacity 200 with 190 used leaves 10; carrying 4 kg of food and a 5 kg lot stores 3 kg.
        /// Each lot is copied through a JSON round trip so the stored part keeps every field but
        /// gets its own id, structure and cell.
        /// </summary>
        public void DepositActual(Person p,StructureRecord s){ if(!CanDepositUseful(p,s)||Vector3.Distance(s.position,p.position)>12)return;float used=StoredMass(s),capacity=Mathf.Max(0,s.capacityKg-used),foodSurplus=Mathf.Max(0,Food(p)-1);foreach(var f in world.state.food.Where(f=>f.ownerId==p.id&&f.structureId==0&&f.kg>0).ToArray()){float m=Mathf.Min(capacity,Mathf.Min(foodSurplus,f.kg));if(m<=0.0001f)continue;f.kg-=m;var copy=JsonUtility.FromJson<FoodLot>(JsonUtility.ToJson(f));copy.id=world.state.nextLot++;copy.structureId=s.id;copy.cellId=s.cellId;copy.kg=m;world.state.food.Add(copy);capacity-=m;foodSurplus-=m;}
            // Two litres of water stay carried, and litres are taken from the same kg capacity.
            // OrderBy on a bool puts lots whose Eligible is false before eligible ones, so those
            // are stored first.
            float waterSurplus=Mathf.Max(0,Water(p)-2);foreach(var w in world.state.water.Where(w=>w.ownerId==p.id&&w.structureId==0&&w.litres>0).OrderBy(w=>w.Eligible).ToArray()){float m=Mathf.Min(capacity,Mathf.Min(waterSurplus,w.litres));if(m<=0.0001f)continue;w.litres-=m;var copy=JsonUtility.FromJson<WaterLot>(JsonUtility.ToJson(w));copy.id=world.state.nextLot++;copy.structureId=s.id;copy.cellId=s.cellId;copy.litres=m;world.state.water.Add(copy);capacity-=m;waterSurplus-=m;}
            // Wood above WoodReserve goes in last, limited by what capacity is left. The success
            // check compares total stored mass with the starting value rather than adding up each
            // move, so any rise above 0.0001 kg counts.
            float wood=Mathf.Min(capacity,Mathf.Max(0,p.wood-WoodReserve(p)));p.wood-=wood;s.woodKg+=wood;if(StoredMass(s)<=used+0.0001f)RememberFailedAttempt(p,"deposit-"+s.id,1800,"There was no actual surplus I could store here.");SetAction(p,"Storing supplies","Stored "+(StoredMass(s)-used).ToString("0.00")+" kg of actual surplus while retaining working supplies.");}
        /// <summary>
        /// Food is only taken when nutrition is below 65 and carried calories are below 120. It
        /// tops carried edible food up to 1 kg. Lots that are not spoiled are taken edible first
        /// (OrderByDescending puts true before false), and each retrieved part becomes a carried
        /// lot at the person's current site.
        /// </summary>
        public void RetrieveActual(Person p,StructureRecord s){ if(!CanRetrieveUseful(p,s)||Vector3.Distance(s.position,p.position)>12)return;float got=0;if(p.nutrition<65&&CarriedCalories(p)<120){float need=Mathf.Max(0,1-world.state.food.Where(f=>f.ownerId==p.id&&f.structureId==0&&LivingWorld.IsEdible(f)).Sum(f=>f.kg));foreach(var f in world.state.food.Where(f=>f.ownerId==p.id&&f.structureId==s.id&&f.kg>0&&!f.spoiled).OrderByDescending(LivingWorld.IsEdible).ToArray()){float m=Mathf.Min(f.kg,need);if(m<=0.0001f)continue;f.kg-=m;var copy=JsonUtility.FromJson<FoodLot>(JsonUtility.ToJson(f));copy.id=world.state.nextLot++;copy.structureId=0;copy.cellId=p.siteId;copy.kg=m;world.state.food.Add(copy);need-=m;got+=m;}}
            // need is worked out once from SafeWater, so with 0.05 L of safe water the aim is 1.95
            // L, taken from eligible lots first. Litres and kilograms add into the same got total.
            if(p.hydration<65&&SafeWater(p)<.1f){float need=Mathf.Max(0,2-SafeWater(p));foreach(var w in world.state.water.Where(w=>w.ownerId==p.id&&w.structureId==s.id&&w.litres>0).OrderByDescending(w=>w.Eligible).ToArray()){float m=Mathf.Min(w.litres,need);if(m<=0.0001f)continue;w.litres-=m;var copy=JsonUtility.FromJson<WaterLot>(JsonUtility.ToJson(w));copy.id=world.state.nextLot++;copy.structureId=0;copy.cellId=p.siteId;copy.litres=m;world.state.water.Add(copy);need-=m;got+=m;}}
            // When carrying under 1 kg of wood, up to 2 kg is taken regardless of the other
            // branches. If nothing at all moved, the failure is remembered under the key
            // "retrieve-" plus the structure id.
            if(p.wood<1){float m=Mathf.Min(2,s.woodKg);s.woodKg-=m;p.wood+=m;got+=m;}if(got<=.0001f)RememberFailedAttempt(p,"retrieve-"+s.id,1800,"No useful supplies could actually be retrieved. Ash and charcoal are not meals or drinking water.");SetAction(p,"Retrieving supplies","Retrieved "+got.ToString("0.00")+" kg of actual supplies from "+s.name+".");}
        /// <summary>
        /// Haversine great-circle distance in kilometres; 12742 is twice Earth's mean radius.
        /// Min(1, …) keeps rounding from pushing Asin outside its domain.
        /// </summary>
        public static double GeographicDistance(double aLat,double aLon,double bLat,double bLon){double lat1=aLat*Math.PI/180,lat2=bLat*Math.PI/180,dLat=lat2-lat1,dLon=(bLon-aLon)*Math.PI/180;double h=Math.Pow(Math.Sin(dLat/2),2)+Math.Cos(lat1)*Math.Cos(lat2)*Math.Pow(Math.Sin(dLon/2),2);return 12742*Math.Asin(Math.Min(1,Math.Sqrt(h)));}
        /// <summary>
        /// Both endpoints become unit vectors with y = sin(latitude), are spherically interpolated,
        /// and are turned back into degrees. This gives a point on the great circle between them.
        /// The returned x is latitude and y is longitude.
        /// </summary>
        public static Vector2 RoutePoint(LocationData a,LocationData b,float fraction){Vector3 A=new Vector3((float)(Math.Cos(a.latitude*Math.PI/180)*Math.Cos(a.longitude*Math.PI/180)),(float)Math.Sin(a.latitude*Math.PI/180),(float)(Math.Cos(a.latitude*Math.PI/180)*Math.Sin(a.longitude*Math.PI/180)));Vector3 B=new Vector3((float)(Math.Cos(b.latitude*Math.PI/180)*Math.Cos(b.longitude*Math.PI/180)),(float)Math.Sin(b.latitude*Math.PI/180),(float)(Math.Cos(b.latitude*Math.PI/180)*Math.Sin(b.longitude*Math.PI/180)));Vector3 p=Vector3.Slerp(A,B,Mathf.Clamp01(fraction)).normalized;return new Vector2((float)(Math.Asin(p.y)*180/Math.PI),(float)(Math.Atan2(p.z,p.x)*180/Math.PI));}
        /// <summary>
        /// The navigationInitialized flag makes this run once per incident. The seed mixes
        /// state.seed with the incident id, so each incident always gets the same route data.
        /// Progress falls in [0.15, 0.85). Example: a 1500 km "Plane" route at 750 km/h gives 2 h.
        /// The draw order matters: progress is drawn first, then the 45% route-card chance, which
        /// never applies to "Lost divers".
        /// </summary>
        Incident Journey(Person p)=>state.incidents.Find(i=>i.id==p.group); void InitializeJourney(Incident incident){if(incident==null||incident.origin==null||incident.destination==null||incident.navigationInitialized)return;incident.navigationInitialized=true;var r=new System.Random(state.seed^(incident.id*531841));incident.routeDistanceKm=(float)GeographicDistance(incident.origin.latitude,incident.origin.longitude,incident.destination.latitude,incident.destination.longitude);incident.journeyProgress=.15f+(float)r.NextDouble()*.7f;float speed=incident.transport.Contains("Plane")?750:incident.transport.Contains("diver")?18:incident.transport.Contains("kayak")?6:25;incident.estimatedJourneyHours=Mathf.Max(.2f,incident.routeDistanceKm/Mathf.Max(1,speed));incident.routeCardPresent=r.NextDouble()<.45&&incident.transport!="Lost divers";}
        /// <summary>
        /// reports is ensured even for theories that are already set up. If the incident is
        /// missing, initialized stays false so a later call tries again. People aged 12 or over
        /// always know the route, those aged 7 to 11 have a 0.55×recall chance, and younger ones
        /// never do. Because of short-circuiting only the 7 to 11 group consumes that draw, so the
        /// later timing draw depends on age. Example: estimated 2 h, progress 0.5, draw 0.9, skill
        /// 0.4, recall 0.5 gives 2×(0.5+0.4×0.35×1.0)=1.28 h.
        /// </summary>
        void InitializeLocationKnowledge(Person p){if(p.locationTheory==null)p.locationTheory=new LocationTheory();var k=p.locationTheory;k.reports??=new List<LocationReport>();if(k.initialized)return;var incident=Journey(p);if(incident==null||incident.origin==null||incident.destination==null)return;InitializeJourney(incident);k.initialized=true;var r=new System.Random(state.seed^(p.id*778877));float recall=Mathf.Clamp01(p.cognitiveHealth.recall/100);k.routeKnown=p.age>=12||p.age>=7&&r.NextDouble()<.55*recall;k.origin=incident.origin.city;k.destination=incident.destination.city;float skill=p.Skill("Navigation")/100;k.rememberedHours=Mathf.Max(.05f,incident.estimatedJourneyHours*(incident.journeyProgress+((float)r.NextDouble()-.5f)*(.45f-skill*.25f)*(1.3f-recall*.6f)));k.evidence=k.routeKnown?"I remember travelling from "+k.origin+" toward "+k.destination+". The planned route is not proof of our actual course.":"I do not reliably remember the journey's route; I would need to ask someone.";}
        /// <summary>
        /// The remembered hours become a route fraction, and the point at that fraction becomes the
        /// estimate. Example: skill 60 and recall 80 give confidence 15+27+12=54, less 0.08 per
        /// point of Injury plus Fear, kept within 10 to 75. On a 1500 km route uncertainty is
        /// 1500×(0.08+0.12)=300 km, never under 30. The rescue evidence penalty is applied only on
        /// the first analysis, and updatedHour sets when reanalysis is offered again.
        /// </summary>
        public void AnalyzeLocation(Person p){InitializeLocationKnowledge(p);var incident=Journey(p);var k=p.locationTheory;if(!k.routeKnown||incident==null)return;float skill=p.Skill("Navigation");float fraction=Mathf.Clamp01(k.rememberedHours/Mathf.Max(.1f,incident.estimatedJourneyHours));Vector2 point=RoutePoint(incident.origin,incident.destination,fraction);k.latitude=point.x;k.longitude=point.y;k.routeProgress=fraction;k.departureKm=(float)GeographicDistance(point.x,point.y,incident.origin.latitude,incident.origin.longitude);k.destinationKm=(float)GeographicDistance(point.x,point.y,incident.destination.latitude,incident.destination.longitude);k.confidence=Mathf.Clamp(15+skill*.45f+p.cognitiveHealth.recall*.15f-(p.Condition("Injury")+p.Condition("Fear"))*.08f,10,75);k.uncertaintyKm=Mathf.Max(30,incident.routeDistanceKm*(.08f+(100-skill)*.003f));bool firstUse=!k.analyzed;k.analyzed=true;if(firstUse&&k.uncertaintyKm>100)Evidence(p,"rescue",-4,"Our possible location covers a broad, uncertain route corridor. This is not proof that nobody is searching.");k.updatedHour=world.state.hour;k.summary="If we followed the planned route, we might be about "+(fraction*100).ToString("0")+"% of the way from "+k.origin+" to "+k.destination+". This is an uncertain estimate, not our known position.";
            // Under-15s voice a question instead of the full estimate.
            k.evidence="I recall about "+k.rememberedHours.ToString("0.0")+" hours travelling. The route could have diverted and my timing may be wrong. Neither city distance tells me how far the nearest coast is.";Thought(p,p.age<15?"I remember we were going to "+k.destination+". Could someone who knows the route tell us where we might be?":k.summary+" "+k.evidence,true,"route");Record(p,"Geographic reasoning",k.summary+" Confidence "+k.confidence.ToString("0")+" / 100; uncertainty about "+k.uncertaintyKm.ToString("0")+" km around a route hypothesis.");SetAction(p,"Working out our location",k.summary);}

        /// <summary>
        /// Assumes locationTheory already exists. The read flag is set whether or not a card
        /// exists, so the wreck is checked only once per person. A card sets routeKnown even for
        /// someone who could not recall the route. When there is no card, SetAction shows whatever
        /// evidence text was already there.
        /// </summary>
        void ReadRouteCard(Person p){var incident=Journey(p);if(incident==null||p.siteId!=incident.wreckSite||p.locationTheory.readRouteCard)return;p.locationTheory.readRouteCard=true;if(incident.routeCardPresent){p.locationTheory.routeKnown=true;p.locationTheory.origin=incident.origin.city;p.locationTheory.destination=incident.destination.city;p.locationTheory.evidence="A surviving route card confirms the planned endpoints. It gives no verified crash coordinates.";Thought(p,p.locationTheory.evidence,true,"route");Record(p,"Discovery","Read a surviving route card: "+incident.origin.city+" to "+incident.destination.city+". No current position was recorded.");}else Thought(p,"I checked the wreckage for route information but found no readable route card. That does not tell me where we are.",true,"route");SetAction(p,"Checking route information",p.locationTheory.evidence);}
        /// <summary>
        /// Day means hour mod 24 in [6, 19). A clear sky (rain under 1 mm/h and cloud under 0.65)
        /// adds 15 orientation for Navigation above 40 and 6 otherwise, capped at 75.
        /// lastLookoutHour is updated even when the sky is unusable, which holds the next lookout
        /// back for 8 hours.
        /// </summary>
        void LookForLand(Person p){var k=p.locationTheory;bool day=world.state.hour%24>=6&&world.state.hour%24<19;bool usefulSky=world.state.rainMmHour<1f&&world.state.cloud<.65f;k.lastLookoutHour=world.state.hour;k.orientationConfidence=Mathf.Clamp(k.orientationConfidence+(usefulSky?(p.Skill("Navigation")>40?15:6):0),0,75);
            // The sun or stars line is only chosen when the sky is useful; otherwise the cloud
            // line replaces it.
            string outcome=(usefulSky?(day?"The sun gives me a rough direction, but not a location.":"I can look at the stars, although interpreting them takes skill."):"Cloud and rain limit what I can make out.")+" I have not identified a separate landmass or verified an offshore crossing. An unclear horizon is not proof that no land is nearby.";
            // Each lookout lowers an existing analysis's confidence by 2, down to a floor of 5.
            // The next AnalyzeLocation recomputes it within 10 to 75.
            k.evidence=outcome;if(k.analyzed)k.confidence=Mathf.Max(5,k.confidence-2);Thought(p,outcome,true,"coast");Record(p,"Geographic observation",outcome);SetAction(p,"Studying the horizon",outcome);}
        /// <summary>
        /// The speaker needs their own analysis, both must be alive and within 35 units, and the
        /// pair's retry timer must allow it. Willingness mixes value weights with trust and
        /// resentment. Below 0.2 the speaker withholds and returns false without starting a retry
        /// timer.
        /// </summary>
        public bool DiscussLocation(Person from,Person to){InitializeLocationKnowledge(from);InitializeLocationKnowledge(to);if(!from.locationTheory.analyzed||Vector3.Distance(from.position,to.position)>35||from.dead||to.dead||!CanRetry(from,"location-talk-"+to.id))return false;var bond=from.BondWith(to);float value=Weight(from,"Community welfare")*.6f+Weight(from,"Reciprocity")*.3f+bond.trust*.006f-Weight(from,"Privacy")*.4f-bond.resentment*.006f;if(value<.2f){Record(from,"Information withheld","Chose not to discuss my location theory with "+to.name+".");return false;}
            // Distrust takes priority over a conflict in the reply. A conflict needs the
            // listener's own analysis to differ by more than 0.15 of route progress. The stored
            // report discounts the speaker's confidence: 60 becomes 39 if trusted and 15 if not.
            bool trusts=to.BondWith(from).trust>=35;bool conflict=to.locationTheory.analyzed&&Mathf.Abs(to.locationTheory.routeProgress-from.locationTheory.routeProgress)>.15f;string response=!trusts?"I am not sure I trust that estimate.":conflict?"My recollection puts us somewhere else. We need more evidence.":"That gives us a possibility, but I would not trust it enough to sail out blindly.";Dialogue(from,to,"Location theory",from.locationTheory.summary+" I cannot verify the nearest land.",response);to.locationTheory.reports.Add(new LocationReport{source=from.id,hour=world.state.hour,claim=from.locationTheory.summary,confidence=from.locationTheory.confidence*(trusts?.65f:.25f),response=response});
            // A listener with no analysis who trusts the speaker adopts the summary at half
            // confidence. Their analyzed flag stays false, so they still cannot pass the theory on
            // through DiscussLocation. The retry timer is set only after a completed talk.
            if(!to.locationTheory.analyzed&trusts){to.locationTheory.summary="Reported by "+from.name+": "+from.locationTheory.summary;to.locationTheory.evidence="A person's account, not my own observation. "+response;to.locationTheory.confidence=from.locationTheory.confidence*.5f;}RememberLocationTalk(from,to);Thought(to,from.name+" suggested where we might be. "+response,true,"route");return true;}
        /// <summary>
        /// Keeps one memory entry per listener under the same key that DiscussLocation and
        /// LocationChoices check with CanRetry, and pushes retryAfter 21600 past PlanningTime.
        /// </summary>
        void RememberLocationTalk(Person from,Person to){from.attemptMemory??=new List<AttemptMemory>();var m=from.attemptMemory.Find(a=>a.key=="location-talk-"+to.id);if(m==null){m=new AttemptMemory{key="location-talk-"+to.id};from.attemptMemory.Add(m);}m.retryAfter=PlanningTime+21600;}
        /// <summary>
        /// Each add call takes a key, title, description, action, a flag, value weights and a final
        /// number. Reasoning is offered when the route is known and there has been no analysis yet,
        /// or the last one is at least 24 hours old.
        /// </summary>
        void LocationChoices(Person p,Action<string,string,string,Action,bool,Dictionary<string,float>,float> add){InitializeLocationKnowledge(p);var k=p.locationTheory;var incident=Journey(p);if(incident==null)return;if(k.routeKnown&&(!k.analyzed||world.state.hour-k.updatedHour>=24))add("reason-location","Work out where we might be","Remembering the route and elapsed travel might narrow down possibilities, but cannot verify our position.",()=>AnalyzeLocation(p),false,ValueWeights("Discovery",.3f,"Rescue and home",.45f,"Security",.2f,"Independence",.1f),6);
            // Offered only at the wreck site until the person has checked it once.
            if(!k.readRouteCard&&p.siteId==incident.wreckSite)add("read-route-card","Check wreckage for route clues","There may be readable route information where we came ashore.",()=>ReadRouteCard(p),false,ValueWeights("Discovery",.2f,"Rescue and home",.3f,"Security",.1f),6);
            // Requires an analysis and at least 8 hours since the last lookout. The lookout target
            // is the nearest remembered site seen more than 15 above the current cell, and it is
            // offered only when adultDependence is under 40. Scanning is possible from coastal
            // cells or cells higher than 35.
            if(k.analyzed&&world.state.hour-k.lastLookoutHour>=8){var current=Cell(p);var knownHigh=p.siteMemories.Where(m=>m.terrainObserved&&m.elevationSeen>current.height+15&&CanRetry(p,"route-"+m.id)).OrderBy(m=>(At(world.state.cells[m.id])-p.position).sqrMagnitude).FirstOrDefault();if(knownHigh!=null&&p.development.adultDependence<40){add("location-lookout","Reach a known lookout","Higher ground I have observed may offer a clearer horizon.",()=>Go(p,world.state.cells[knownHigh.id],"I want to look for nearby land and orient myself."),true,ValueWeights("Discovery",.25f,"Rescue and home",.3f,"Security",-.1f),12);}if(current.coastal||current.height>35)add("scan-horizon","Look for land and directional clues","I can examine the horizon and sky without assuming that an empty view proves no land exists.",()=>LookForLand(p),false,ValueWeights("Discovery",.2f,"Rescue and home",.35f,"Security",.1f),7);}
            // One discussion option is offered for each living person within 35 units whose talk
            // retry allows it. Reciprocity is weighted by trust/250.
            if(k.analyzed)foreach(var other in state.people.Where(q=>!q.dead&&q.id!=p.id&&Vector3.Distance(q.position,p.position)<35&&CanRetry(p,"location-talk-"+q.id)))add("location-discussion-"+other.id,"Discuss our location with "+other.name,"We may remember different parts of the journey. They may disagree or withhold information.",()=>DiscussLocation(p,other),false,ValueWeights("Community welfare",.25f,"Reciprocity",p.BondWith(other).trust/250,"Rescue and home",.2f,"Privacy",-.25f),8);}
        /// <summary>
        /// A null person is recorded as id 0. With once set, any earlier record with the same key
        /// and person blocks a new one. Otherwise only one from the last 21600 seconds does. Time
        /// is simulationSeconds when positive, or else hour×3600.
        /// </summary>
        public void QueueNotable(Person p,string key,string text,bool once=true){state.notableEvents??=new List<NotableEventRecord>();if(once&&state.notableEvents.Any(e=>e.key==key&&e.person==(p?.id??0)))return;double now=state.simulationSeconds>0?state.simulationSeconds:world.state.hour*3600d;if(!once&&state.notableEvents.Any(e=>e.key==key&&e.person==(p?.id??0)&&now-e.seconds<21600d))return;state.notableEvents.Add(new NotableEventRecord{id=state.nextNotableEvent++,person=p?.id??0,seconds=now,key=key,text=text,position=p?.position??Vector3.zero});Record(p,"Notable event",text);}
        /// <summary>
        /// Changes the first person's live state: it places them beside the first Market, starves
        /// them to nutrition 20, empties their carried food and gives them 2 kg of a toxic plant.
        /// It then requires the "home-market" choice to exist and to leave at least 500 carried
        /// calories. Example: id 5 is placed at x offset (1−1.5)×2 = −1.
        /// </summary>
        public void CheckMarketSafety(){var p=state.people.First();var market=state.structures.First(s=>s.kind=="Market");p.position=market.position+new Vector3((p.id%4-1.5f)*2,0,-4);p.siteId=market.cellId;p.nutrition=20;foreach(var f in world.state.food.Where(f=>f.ownerId==p.id&&f.structureId==0))f.kg=0;world.state.food.Add(new FoodLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,species="Bitter-root analogue",kg=2,toxin=.85f});var choice=Choices(p).FirstOrDefault(c=>c.record.key=="home-market");if(choice==null)throw new Exception("Carrying inedible plants blocked the market");choice.execute();if(CarriedCalories(p)<500)throw new Exception("Market supplied no usable food");}
        /// <summary>
        /// The unsupported idea must be marked "Needs simulation rules" and leave wood exactly at
        /// 2. The filter run must leave the last water lot ineligible with its salt and pathogens
        /// unchanged, and use 0.05 kg of charcoal, within 0.001.
        /// </summary>
        public void CheckExperimentSafety(){var p=state.people.First();p.wood=2;float before=p.wood;var unsupported=new ExperimentIdea{id="solar-still",hypothesis="Sunlight might condense water",method="Build a still",supported=false};RunExperiment(p,unsupported);if(unsupported.status!="Needs simulation rules"||p.wood!=before)throw new Exception("Unsupported idea created an invention or consumed unmodeled materials");p.charcoalKg=.1f;p.gear.Add(new SupplyItem{name="Cloth strips",kg=.1f});world.state.water.Add(new WaterLot{id=world.state.nextLot++,ownerId=p.id,cellId=p.siteId,source="Salt-water test sample",litres=.5f,saltGPerL=35,pathogens=.5f});var filter=new ExperimentIdea{id="charcoal-filter",hypothesis="Filtering might improve water",method="Filter sample",supported=true};RunExperiment(p,filter);var lot=world.state.water.Last();if(lot.Eligible||lot.saltGPerL!=35||lot.pathogens!=.5f||Mathf.Abs(p.charcoalKg-.05f)>.001f)throw new Exception("Filter safety or material accounting failed");}
        public bool Paradise=>world.map.settings.paradise;
        /// <summary>
        /// Places an x/z coordinate on the terrain surface.
        /// </summary>
        Vector3 FloorPoint(float x,float z)=>new Vector3(x,world.map.Height(x,z),z);
        /// <summary>
        /// An existing House stops this from running twice. Each of the five fixed layouts is tied
        /// to the nearest cell by squared distance. Houses provide cover for 4 occupants and hold
        /// 200 kg; the other buildings hold 500 kg and have no occupant places. RefreshCamps then
        /// runs with the new structures.
        /// </summary>
        public void InitializeParadise(){if(!Paradise||state.structures.Any(s=>s.kind=="House"))return;foreach(var d in new[]{new[]{"House","West house","-26","0"},new[]{"House","East house","26","0"},new[]{"Market","Shared market","0","0"},new[]{"Workshop","Workshop and first aid","0","30"},new[]{"Commons","Common garden","0","-34"}}){float x=float.Parse(d[2]),z=float.Parse(d[3]);var at=FloorPoint(x,z);var c=world.state.cells.OrderBy(c=>(At(c)-at).sqrMagnitude).First();state.structures.Add(new StructureRecord{id=state.nextStructure++,kind=d[0],name=d[1],position=at,cellId=c.id,publicAccess=true,usableCover=d[0]=="House",occupantCapacity=d[0]=="House"?4:0,capacityKg=d[0]=="House"?200:500,quality=.98f,materialKg=0});}RefreshCamps();}
        /// <summary>
        /// Only public structures that provide cover are added to known shelters, with no
        /// duplicates.
        /// </summary>
        void PrepareParadiseArrival(Person p){if(!Paradise)return;InitializeRoutine(p);foreach(var s in state.structures.Where(s=>s.publicAccess)){if(ProvidesCover(s)&&!p.knownShelters.Contains(s.id))p.knownShelters.Add(s.id);}Thought(p,"There are furnished houses, a market, workshop and common garden nearby. I still need to collect supplies and use the facilities myself.",true,"horizon");}
        /// <summary>
        /// bed −1 means no bed has been assigned; BedPoint sets 0 to 3.
        /// </summary>
        void InitializeRoutine(Person p){p.routine??=new LivingRoutine();if(!p.routine.initialized){p.routine.initialized=true;p.routine.hygiene=90;p.routine.bladder=10;p.routine.bed=-1;}}
        /// <summary>
        /// After 18 awake hours energy drops by 2 per hour. Hygiene falls 1.3 per hour while moving
        /// and 0.7 otherwise. Bladder rises 7 per hour, so from 10 it reaches the 100 cap in about
        /// 12.9 h. Below 15 hygiene, illness rises by 0.02 per hour.
        /// </summary>
        void AdvanceLivingRoutine(Person p,float hours){InitializeRoutine(p);p.routine.awakeHours+=hours;if(p.routine.awakeHours>18)p.energy=Mathf.Max(0,p.energy-hours*2);p.routine.hygiene=Mathf.Max(0,p.routine.hygiene-hours*(p.activeMovement?1.3f:.7f));p.routine.bladder=Mathf.Min(100,p.routine.bladder+hours*7);if(p.routine.hygiene<15)p.Change("Illness",hours*.02f);
            // The house gets dirtier only while it is the person's shelter and they are within 12
            // units of it.
            var sh=Structure(p.shelterStructureId);if(sh!=null&&sh.kind=="House"&&Vector3.Distance(sh.position,p.position)<12)sh.dirt=Mathf.Min(100,sh.dirt+hours*.8f);}
        /// <summary>
        /// Returns null unless the shelter is a House that is not burning and not destroyed.
        /// </summary>
        StructureRecord Home(Person p)=>state.structures.FirstOrDefault(s=>s.id==p.shelterStructureId&&s.kind=="House"&&!s.burning&&!s.destroyed);
        /// <summary>
        /// Occupants sorted by id get the corners in order: even indexes at x −3, odd at +3, the
        /// first two at z −2. Example: index 2 gives (−3, 0, 2). The stored bed is clamped to 0 to
        /// 3, but the position uses the raw index. A person not found gives −1, which lands at (+3,
        /// 0, −2).
        /// </summary>
        Vector3 BedPoint(Person p,StructureRecord home){var occupants=ShelterOccupants(home).OrderBy(q=>q.id).ToArray();int index=Array.FindIndex(occupants,q=>q.id==p.id);p.routine.bed=Mathf.Clamp(index,0,3);return home.position+new Vector3(index%2==0?-3:3,0,index<2?-2:2);}
        /// <summary>
        /// Candidates are the person's own house, any unoccupied house, or any workshop, as long as
        /// it is not destroyed or burning. It must also be free (bathroomUntil passed) or already
        /// held by this person. The nearest candidate wins, and the result is null if none qualify.
        /// </summary>
        StructureRecord Bathroom(Person p)=>state.structures.Where(s=>(s.kind=="House"&&(s.id==p.shelterStructureId||ShelterOccupants(s).Count==0)||s.kind=="Workshop")&&!s.destroyed&&!s.burning&&(s.bathroomUntil<=state.simulationSeconds||s.bathroomUser==p.id)).OrderBy(s=>(s.position-p.position).sqrMagnitude).FirstOrDefault();
    }
}
