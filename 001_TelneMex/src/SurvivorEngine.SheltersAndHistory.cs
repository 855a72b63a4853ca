/*
 * Lets survivors pass remembered water and food sites to one another, and handles caves and
 * shelters, an observer history log, and a few movement and foraging helpers. In ShareInformation,
 * each fact the recipient lacks, or knows from an older observation, is scored by DisclosureScore.
 * The two best positive offers are told, and the recipient's trust decides whether its site memory
 * changes. Both sides log the exchange through LogDisclosure and Trim. Shelter choices offer
 * UpgradeShelter, while UseExistingShelter gates entry through ShelterAvailable and
 * ShelterAdmission. Record appends to the shared history, which InitializeHistory seeds from older
 * logs once and SearchHistory filters.
 */
using System;using System.Collections.Generic;using System.Linq;using UnityEngine;
namespace TelneMex{public partial class SurvivorEngine{
 /// <summary>
 /// The score is (benefit minus cost) times 100, and a positive score means the giver is willing to
 /// share. For example, take water with trust 60, no resentment, recipient hydration 40, no family
 /// tie and every weight 1. Benefit is 0.92 plus 0.33, which is 1.25. Cost is 0.36 plus 0.215 plus
 /// 0.05, which is 0.625. The score is 62.5. For food, scarcity drops to zero once foodSeen reaches
 /// 5.
 /// </summary>
 float DisclosureScore(Person from,Person to,Bond bond,SiteMemory memory,bool water,out string reason){InitializeValues(from);float trust=bond.trust/100f,resent=bond.resentment/100f;bool family=!string.IsNullOrEmpty(bond.family);float recipientNeed=water?(1-to.hydration/100f):(1-to.nutrition/100f);float scarcity=water?.1f:Mathf.Clamp01(1-memory.foodSeen/5f);float benefit=Weight(from,"Community welfare")*(.2f+recipientNeed*1.2f)+Weight(from,"Family duty")*(family?.9f:0)+Weight(from,"Reciprocity")*trust*.55f;float cost=Weight(from,"Privacy")*(.2f+(1-trust)*.4f)+Weight(from,"Security")*((1-trust)*.5f+scarcity*(water?.15f:.9f))+resent*.5f+.05f;float score=(benefit-cost)*100;reason=(score>0?"Helping this person seems worth the disclosure":"I prefer to keep this information private")+"; trust "+bond.trust.ToString("0")+", recipient "+(water?"thirst":"hunger")+" "+(recipientNeed*100).ToString("0")+(family?", family tie":"")+(!water&&scarcity>.5f?", scarce food remembered":"")+". Community/family/reciprocity benefits "+(benefit*100).ToString("0.0")+" vs privacy/security/tension costs "+(cost*100).ToString("0.0");return score;}
 /// <summary>
 /// Only living pairs within 35 units exchange anything. The Initialize calls run before BondWith
 /// and Weight are read, for both people.
 /// </summary>
 public void ShareInformation(Person from,Person to){if(from.dead||to.dead||Vector3.Distance(from.position,to.position)>35)return;InitializeMind(from);InitializeMind(to);InitializeValues(from);InitializeValues(to);
  Bond bond=from.BondWith(to);var offers=new List<FactOffer>();
  // Each of the giver's site memories is matched against the recipient's memory of the same site
  // id, which is null if the recipient has never recorded it.
  foreach(var memory in from.siteMemories){var sharedMemory=to.siteMemories.Find(m=>m.id==memory.id);
   // Water is offered only if the recipient has no water record for the site or holds an older
   // observation hour.
   if(memory.waterSeen&&(sharedMemory==null||!sharedMemory.waterSeen||sharedMemory.waterHour<memory.waterHour)){string reason;float s=DisclosureScore(from,to,bond,memory,true,out reason);offers.Add(new FactOffer{topic="Water location",site=memory.id,observedHour=memory.waterHour,confidence=memory.waterConfidence,score=s,text="Water was observed at site "+memory.id+". It may need treatment.",reason=reason});}
   if(memory.foodSeen>.05f&&(sharedMemory==null||sharedMemory.foodSeen<=0||sharedMemory.foodHour<memory.foodHour)){string reason;float s=DisclosureScore(from,to,bond,memory,false,out reason);offers.Add(new FactOffer{topic="Food location",site=memory.id,observedHour=memory.foodHour,confidence=memory.foodConfidence,amount=memory.foodSeen,score=s,text="Food was observed at site "+memory.id+"; the amount may have changed.",reason=reason});}}
  // Offers are ranked by score, with site and topic as tie-breaks so the order is repeatable. At
  // most two positive facts are told per encounter, and a distrusted fact still uses one of the
  // two slots. Whether to act on a fact depends on the recipient's own trust in the giver. For
  // example, trust 20 and a community weight of 0.2 give 0.15 plus 0.05, which is 0.2, just
  // enough.
  int shared=0;foreach(var fact in offers.OrderByDescending(f=>f.score).ThenBy(f=>f.site).ThenBy(f=>f.topic)){if(fact.score>0&&shared<2){shared++;float trust=to.BondWith(from).trust/100f;bool discuss=trust*.75f+Weight(to,"Community welfare")*.25f>=.2f;
    // Reported confidence is scaled from 0.3 times at zero trust up to 0.95 times at full trust.
    // For example, confidence 0.8 at trust 0.5 becomes 0.8 times 0.625, which is 0.5.
    if(discuss){SiteMemory m=to.siteMemories.Find(x=>x.id==fact.site);if(m==null){m=new SiteMemory{id=fact.site,foodConfidence=0,waterConfidence=0};to.siteMemories.Add(m);}float confidence=Mathf.Clamp01(fact.confidence*(.3f+trust*.65f));
     // The report replaces the recipient's earlier value for that topic, and the site hour becomes
     // the later of the water and food hours.
     if(fact.topic=="Water location"){m.waterSeen=true;m.waterHour=fact.observedHour;m.waterSource=from.id;m.waterConfidence=confidence;}else{m.foodSeen=fact.amount;m.foodHour=fact.observedHour;m.foodSource=from.id;m.foodConfidence=confidence;}m.hour=Math.Max(m.waterHour,m.foodHour);if(!to.knownSites.Contains(fact.site))to.knownSites.Add(fact.site);}
    // A distrusted report is logged by the recipient but leaves its site memory unchanged. Offers
    // left untold are logged only by the giver, as "Not discussed this encounter" when the score
    // was positive or "Withheld" otherwise.
    Dialogue(from,to,fact.topic,fact.text,discuss?"I will remember where you said, but I have not checked it myself.":"I am not sure I trust that information.");LogDisclosure(from,to,fact,"Shared",fact.reason);to.disclosures.Insert(0,new Disclosure{hour=world.state.hour,other=from.id,site=fact.site,topic=fact.topic,outcome=discuss?"Received report":"Heard but distrusted",observedHour=fact.observedHour,confidence=fact.confidence*(.3f+trust*.65f),text=fact.text,reason=discuss?"I remember who told me and when the observation was made.":"I do not trust this source enough to act on the report."});Trim(to.disclosures);Thought(to,from.name+" told me about "+fact.topic.ToLower()+" at site "+fact.site+(discuss?". It is a report, not something I have verified.":", but I do not trust the report."),false,fact.topic=="Water location"?"stream":"plants");}else LogDisclosure(from,to,fact,fact.score>0?"Not discussed this encounter":"Withheld",fact.score>0?"I discussed other facts first; conversation limit reached.":fact.reason);}}
 /// <summary>
 /// New entries go to index 0, so Trim keeps the 100 most recent.
 /// </summary>
 void LogDisclosure(Person from,Person to,FactOffer fact,string outcome,string reason){from.disclosures.Insert(0,new Disclosure{hour=world.state.hour,other=to.id,site=fact.site,topic=fact.topic,outcome=outcome,observedHour=fact.observedHour,confidence=fact.confidence,text=fact.text,reason=reason});Trim(from.disclosures);}static void Trim(List<Disclosure> log){if(log.Count>100)log.RemoveRange(100,log.Count-100);}
 /// <summary>
 /// Caves are placed at most once per state, because the flag is set before the loop. The seeded
 /// generator gives the same caves for the same seed. Candidates are high, steep cells taken
 /// highest first. Each has a 3.5% chance, must lie at least 150 times LinearScale from any other
 /// cave, and placement stops at four caves. A roll n from 1 to 8 sets capacity, name and storage.
 /// For example, n = 4 gives "Mountain cave" with 105 kg.
 /// </summary>
 void GenerateCaves(){if(state.cavesGenerated)return;state.cavesGenerated=true;var r=new System.Random(state.seed^771711);foreach(var c in world.state.cells.Where(c=>c.height>65&&c.slope>6).OrderByDescending(c=>c.height)){if(state.structures.Count(s=>s.kind=="Cave")>=4)return;if(r.NextDouble()>.035||state.structures.Any(s=>s.kind=="Cave"&&Vector3.Distance(s.position,At(c))<150f*world.map.LinearScale))continue;int n=r.Next(1,9);state.structures.Add(new StructureRecord{id=state.nextStructure++,kind="Cave",name=n<3?"Small mountain cave":n<6?"Mountain cave":"Large mountain cave",cellId=c.id,position=At(c),occupantCapacity=n,quality=.55f+(float)r.NextDouble()*.3f,capacityKg=25+n*20,caveDampness=(float)r.NextDouble()*.6f});}}
 public bool UpgradeShelter(Person p,StructureRecord shelter){
  // Only the person's own intact shelter, within 12 units and below tier 4, can be upgraded.
  if(shelter==null||shelter.kind!="Shelter"||shelter.destroyed||shelter.burning||shelter.tier>=4||Vector3.Distance(p.position,shelter.position)>12||p.shelterStructureId!=shelter.id)return false;
  // Because tier is below 4 here, the target is 2 to 4. Wood costs the step difference in
  // TierWood, and fibre is target times 1.5 kg taken from the cell's litter, so target 3 needs 4.5
  // kg.
  int current=Mathf.Clamp(shelter.tier,1,4),target=current+1;float wood=TierWood[target]-TierWood[current],fibre=target*1.5f;EcologyCell c=Cell(p);
  // Both materials are checked before anything is deducted, so a failed attempt costs nothing. The
  // ledger moves the wood from personal to construction totals. Quality is 0.3 plus 0.1 per tier
  // plus small skill and trait terms, clamped to 0.3 to 0.95. For example, target 3 with
  // Construction 50 gives 0.7. Occupants cache shelterQuality, so each of them is updated.
  if(p.wood<wood||c.litterKg<fibre)return false;p.wood-=wood;c.litterKg-=fibre;world.state.ledger.personalWoodKg-=wood;world.state.ledger.constructionWoodKg+=wood;shelter.materialKg+=wood;shelter.tier=target;shelter.occupantCapacity=TierPlaces[target];shelter.quality=Mathf.Clamp(.3f+target*.1f+p.Skill("Construction")*.002f+p.Trait("Practical judgment")*.001f,.3f,.95f);shelter.lastModifiedBy=p.id;foreach(var q in ShelterOccupants(shelter))q.shelterQuality=shelter.quality;
  // The notable key includes both shelter id and tier, so each step is a distinct event.
  Record(p,"Action completed","Upgraded the shelter to "+ShelterTiers[target]+" using "+wood.ToString("0")+" kg wood and "+fibre.ToString("0.0")+" kg plant fibre. Capacity "+shelter.occupantCapacity+" people; sharing is not automatic.");QueueNotable(p,"shelter-upgrade-"+shelter.id+"-"+target,p.name+" improved a shelter to "+ShelterTiers[target]+".",true);SetAction(p,"Improving shelter","I chose better cover or room over my other priorities.");RefreshCamps();return true;}
 bool ShelterAdmission(Person newcomer,StructureRecord shelter){
  // Public shelters, and shelters with nobody else inside, admit anyone.
  if(shelter.publicAccess)return true;var occupants=ShelterOccupants(shelter).Where(p=>p.id!=newcomer.id).ToArray();if(occupants.Length==0)return true;
  // Each current occupant can veto. A non-family newcomer needs every occupant within 20 units of
  // the shelter, trusting at least 45 and scoring at least 20. For example, community weight 1,
  // trust 60, resentment 10 and privacy weight 0.5 give 20 plus 21 minus 5 minus 7.5, which is
  // 28.5, a pass.
  foreach(var rater in occupants){Bond bond=rater.BondWith(newcomer);bool family=!string.IsNullOrEmpty(bond.family);bool near=Vector3.Distance(rater.position,shelter.position)<20;float score=Weight(rater,"Community welfare")*20+Weight(rater,"Family duty")*(family?25:0)+bond.trust*.35f-bond.resentment*.5f-Weight(rater,"Privacy")*15;if(!family&&(!near||bond.trust<45||score<20))return false;}return true;}
 void ShelterDevelopmentChoices(Person p,Action<string,string,string,Action,bool,Dictionary<string,float>,float> add){
  // These guards repeat UpgradeShelter's conditions, so no choice is offered that the action would
  // refuse.
  var shelter=Structure(p.shelterStructureId);if(!p.shelter||shelter==null||shelter.kind!="Shelter"||shelter.tier>=4||shelter.destroyed||shelter.burning||Vector3.Distance(p.position,shelter.position)>12)return;
  // Coldness rises as temperature falls below 18°C. For example, at 8°C it is 0.5, plus 0.25 when
  // rain exceeds 1 mm per hour.
  int target=Mathf.Clamp(shelter.tier,1,3)+1;float wood=TierWood[target]-TierWood[target-1];float cold=Mathf.Clamp01((18-world.state.temperatureC)/20)+(world.state.rainMmHour>1?.25f:0);
  // Each living, unsheltered family member within 60 units adds 0.25.
  float family=p.relationships.Where(b=>!string.IsNullOrEmpty(b.family)).Select(b=>state.people.Find(q=>q.id==b.other&&!q.dead&&!q.shelter&&Vector3.Distance(q.position,p.position)<60f)).Count(q=>q!=null)*.25f;
  float benefit=cold*.7f+(1-shelter.quality)*.2f;var w=ValueWeights("Self-preservation",cold*.35f,"Comfort",benefit,"Family duty",family,"Security",.15f,"Independence",-.1f);
  // If wood and fibre are already at hand, the upgrade itself is offered. Otherwise gathering wood
  // is offered only when fallen wood is present and there is cold or family pressure.
  if(p.wood>=wood&&Cell(p).litterKg>=target*1.5f)add("upgrade-shelter-"+shelter.id,"Improve to "+ShelterTiers[target],"More protection or space might be worth the material and work; I need not improve this shelter.",()=>UpgradeShelter(p,shelter),false,w,15);else if(Cell(p).fallenWoodKg>.2f&&(cold>.2f||family>.1f))add("upgrade-wood","Gather wood for a shelter improvement","I could prepare more cover or room, rather than spend that work elsewhere.",()=>Gather(p),false,w,12);}
 public bool ProvidesCover(StructureRecord s){return s!=null&&(s.kind=="House"||s.kind=="Shelter"||s.kind=="Cave"||s.usableCover);}
 public List<Person> ShelterOccupants(StructureRecord shelter){return state.people.Where(q=>!q.dead&&q.shelter&&q.shelterStructureId==shelter.id).ToList();}
 public int ShelterCapacity(StructureRecord shelter){return Mathf.Max(1,shelter.occupantCapacity);}
 /// <summary>
 /// The person asking is left out of the head count, so a current occupant still sees its own place
 /// as available. ShelterCapacity never drops below 1.
 /// </summary>
 public bool ShelterAvailable(Person p,StructureRecord shelter){return ProvidesCover(shelter)&&!shelter.destroyed&&!shelter.burning&&!shelter.coverHazard&&shelter.integrity>.35f&&ShelterOccupants(shelter).Count(q=>q.id!=p.id)<ShelterCapacity(shelter);}
 void NormalizeShelters(){foreach(var p in state.people){if(p.knownShelters==null)p.knownShelters=new List<int>();if(p.shelter)EnsureShelter(p);}}
 void ObserveShelters(Person p){
  if(p.knownShelters==null)p.knownShelters=new List<int>();
  foreach(var s in state.structures.Where(s=>ProvidesCover(s)&&Vector3.Distance(p.position,s.position)<120)){
   // Sight is tested at seven interior points on the line from eye height to just above the
   // shelter. Terrain rising above any one of them blocks the view.
   bool clear=true;for(int i=1;i<8;i++){Vector3 point=Vector3.Lerp(p.position+Vector3.up*1.6f,s.position+Vector3.up*1.4f,i/8f);if(world.map.Height(point.x,point.z)>point.y){clear=false;break;}}
   // Only the first sighting is recorded, so the discovery entry and thought are not repeated.
   if(clear&&!p.knownShelters.Contains(s.id)){p.knownShelters.Add(s.id);Record(p,"Discovery","Observed an existing shelter at "+s.position.x.ToString("0")+", "+s.position.z.ToString("0")+".");Thought(p,"There is a shelter here. I need to check whether anyone is using it.",false,"shelter");}}}
 public bool UseExistingShelter(Person p,StructureRecord shelter){
  // A refusal is remembered under the shelter's key, so CanRetry can hold off repeat attempts.
  if(Vector3.Distance(p.position,shelter.position)>12||!ShelterAvailable(p,shelter)||!ShelterAdmission(p,shelter)){RememberFailedAttempt(p,"shelter-"+shelter.id,1800,"I could not use that shelter; it is out of reach or already claimed by someone living.");SetAction(p,"Checking an existing shelter","I need to reconsider whether this shelter is available.");return false;}
  // Only the newcomer's own occupancy fields change, and the structure record is left as it was.
  p.shelter=true;p.shelterStructureId=shelter.id;p.shelterPosition=shelter.position;p.shelterQuality=shelter.quality;
  Record(p,"Action completed","Chose to use an existing shelter. Its original builder and stored supplies are unchanged.");QueueNotable(p,"shelter-reused-"+shelter.id,p.name+" chose to use an existing shelter.",true);SetAction(p,"Using an existing shelter","I chose available cover rather than building another shelter.");return true;}
 public string ShelterUsers(StructureRecord s){return string.Join(", ",state.people.Where(p=>!p.dead&&p.shelter&&p.shelterStructureId==s.id).Select(p=>p.name));}
 /// <summary>
 /// A null person is logged as "Island" with id 0. The time is simulationSeconds when positive, and
 /// the hour converted to seconds otherwise.
 /// </summary>
 public void Record(Person p,string kind,string text){if(state.history==null)state.history=new List<SimulationHistoryEntry>();state.history.Add(new SimulationHistoryEntry{id=state.nextHistory++,person=p?.id??0,name=p?.name??"Island",seconds=state.simulationSeconds>0?state.simulationSeconds:world.state.hour*3600d,kind=kind,text=text,position=p?.position??Vector3.zero});}
 void InitializeHistory(){
  if(state.history==null)state.history=new List<SimulationHistoryEntry>();
  // A nonzero historyVersion means the import already ran, so it happens once per state.
  if(state.historyVersion>0)return;
  state.historyVersion=1;state.historyImported=state.people.Count>0||state.events.Count>0;state.historyStartSeconds=state.simulationSeconds>0?state.simulationSeconds:world.state.hour*3600d;
  foreach(var p in state.people){foreach(var e in p.thoughts)ImportHistory(p,"Thought",e);foreach(var e in p.decisions)ImportHistory(p,"Decision",e);foreach(var e in p.notes)ImportHistory(p,"Journal",e);}
  foreach(var e in state.events)ImportHistory(null,"World",e);foreach(var e in world.state.journal)ImportHistory(null,"World",e);
  // Conversation lines keep their own per-line seconds rather than an hour-based time.
  foreach(var c in state.conversations??new List<ConversationRecord>())foreach(var l in c.lines){var p=Find(l.speaker);state.history.Add(new SimulationHistoryEntry{id=state.nextHistory++,person=l.speaker,name=p?.name??"Unknown",kind="Conversation",seconds=l.seconds,text=c.kind+" · "+c.topic+": "+l.text,position=p?.position??Vector3.zero,imported=true});}
  // Imports are appended source by source, so sorting restores time order, with id breaking ties.
  state.history=state.history.OrderBy(e=>e.seconds).ThenBy(e=>e.id).ToList();
  if(state.historyImported)foreach(var p in state.people.Where(p=>p.fireTries>0))Record(p,"Fire","Status at start of full recording: "+p.fireTries+" earlier fire-lighting attempts; personal fire "+(p.fire?"lit":"not lit")+". Earlier attempts may not all have retained entries.");
  Record(null,"World",state.historyImported?"Full history recording starts here. Earlier entries were imported from retained logs; discarded earlier events cannot be recovered. Imported event positions are approximate.":"Full history recording started. This observer log does not share knowledge between survivors.");}
 void ImportHistory(Person p,string kind,Entry e){state.history.Add(new SimulationHistoryEntry{id=state.nextHistory++,person=p?.id??0,name=p?.name??"Island",kind=kind,seconds=e.seconds>0?e.seconds:e.hour*3600d,text=e.text,position=p?.position??Vector3.zero,imported=true});}
 /// <summary>
 /// Because &amp;&amp; binds tighter than ||, each category clause stands alone. The query matches
 /// name, kind or text, ignoring case, and results come newest first.
 /// </summary>
 public IEnumerable<SimulationHistoryEntry> SearchHistory(string query,string category="All"){return (state.history??new List<SimulationHistoryEntry>()).Where(e=>category=="All"||category=="Actions"&&(e.kind.StartsWith("Action")||e.kind.StartsWith("Movement")||e.kind=="Decision"||e.kind=="Fire")||category=="Thoughts"&&e.kind=="Thought"||category=="Discoveries"&&e.kind=="Discovery"||category=="Conversations"&&e.kind=="Conversation"||category=="World"&&(e.kind=="World"||e.kind=="Notable event")).Where(e=>string.IsNullOrWhiteSpace(query)||(e.name??"").IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0||(e.kind??"").IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0||(e.text??"").IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0).OrderByDescending(e=>e.seconds).ThenByDescending(e=>e.id);}
 /// <summary>
 /// The target id is parsed from the key suffix after a known prefix and stays 0 if no prefix
 /// matches. Children under 15 must come within 8 units, and others within 12.
 /// </summary>
 bool FollowDestinationReached(Person p){string key=p.activeActionKey??p.chosenActionKey;int id=0;foreach(string prefix in new[]{"follow-care-","family-","return-care-"})if(key.StartsWith(prefix))int.TryParse(key.Substring(prefix.Length),out id);Person target=state.people.Find(q=>q.id==id&&!q.dead);return target!=null&&Vector3.Distance(p.position,target.position)<(p.age<15?8:12);}
 /// <summary>
 /// Danger means a burning structure within 3 units, a lit campfire within 0.8 units, or fire in
 /// the person's own cell.
 /// </summary>
 bool ImmediateFireDanger(Person p){return state.structures.Any(s=>s.burning&&Vector3.Distance(s.position,p.position)<3||s.kind=="Campfire"&&s.lit&&Vector3.Distance(s.position,p.position)<.8f)||Cell(p).burningKg>0;}
 void FireAvoidanceChoices(Person p,Action<string,string,string,Action,bool,Dictionary<string,float>,float> add){
  if(!ImmediateFireDanger(p))return;
  // The target is the nearest neighbouring cell that is not burning and whose route is not blocked
  // by a remembered failure.
  var target=edges[p.siteId].Select(id=>world.state.cells[id]).Where(c=>c.burningKg<=0&&CanRetry(p,"route-"+c.id)).OrderBy(c=>(At(c)-p.position).sqrMagnitude).FirstOrDefault();
  if(target!=null)add("avoid-fire","Move away from fire","Flames are an immediate physical threat. I can compare leaving with my other priorities.",()=>Go(p,target,"I am getting clear of fire."),true,ValueWeights("Self-preservation",3,"Security",2.5f,"Family duty",-.1f),3);}
 /// <summary>
 /// Ripe fruit up to 2% of plant capacity is held back. For example, ripe 3 kg with capacity 100 kg
 /// and fallen 0.5 kg gives 1.5 kg.
 /// </summary>
 public float Harvestable(EcologyCell c){return Mathf.Max(0,c.ripeKg-c.plantCapacityKg*.02f)+c.fallenFruitKg;}
 /// <summary>
 /// Meal calories count only food carried by the person, with structureId 0, that is edible and
 /// unspoiled. A harvest of under 0.005 kg counts as a failure and blocks retrying that cell.
 /// </summary>
 float MealCalories(Person p,string species){return world.state.food.Where(f=>f.ownerId==p.id&&f.structureId==0&&f.species==species&&LivingWorld.IsEdible(f)&&!f.spoiled).Sum(f=>f.kg*LivingWorld.Species[f.species].kcal*f.nutritionScale);}void ForageWithFeedback(Person p){var c=Cell(p);float available=Harvestable(c);var lot=world.Harvest(c.id,.5f,false,false,p.id);Remember(p,c);if(lot==null||lot.kg<.005f){RememberFailedAttempt(p,"forage-"+c.id,1800,"Gathering here produced no useful amount. I need another source or time for regrowth.");SetAction(p,"Gathering food","There was not enough accessible food to justify another immediate attempt.");return;}Record(p,"Action completed","Gathered "+lot.kg.ToString("0.000")+" kg of "+lot.species+" from "+available.ToString("0.000")+" kg accessible.");SetAction(p,"Gathering food","I gathered "+lot.kg.ToString("0.000")+" kg here.");}
 /// <summary>
 /// A breadth-first walk runs through known sites only. An unknown neighbour joins the frontier and
 /// is not expanded, and once one is found, nodes as deep as it are skipped, which keeps the
 /// nearest layer.
 /// </summary>
 public int WaterSearchFrontier(Person p){var visited=new HashSet<int>{p.siteId};var q=new Queue<int>();var depth=new Dictionary<int,int>{[p.siteId]=0};q.Enqueue(p.siteId);var frontier=new List<int>();int shallowest=int.MaxValue;while(q.Count>0){int i=q.Dequeue();if(depth[i]>=shallowest)continue;foreach(int n in edges[i])if(visited.Add(n)&&CanRetry(p,"route-"+n)){depth[n]=depth[i]+1;if(!p.knownSites.Contains(n)){shallowest=depth[n];frontier.Add(n);}else q.Enqueue(n);}}
  // Rank is depth times 30, plus 0.03 times the lowest observed neighbour elevation, plus a fixed
  // per-person, per-site jitter under 3. For example, depth 1 with elevation 40 scores 31.2 plus
  // jitter. The result is -1 when no frontier exists.
  return frontier.OrderBy(id=>depth[id]*30+edges[id].Select(n=>p.siteMemories.Find(m=>m.id==n&&m.terrainObserved)).Where(m=>m!=null).Select(m=>m.elevationSeen*.03f).DefaultIfEmpty(0).Min()+((uint)(id*374761393^p.id*668265263)%100)*.03f).DefaultIfEmpty(-1).First();}
}}
