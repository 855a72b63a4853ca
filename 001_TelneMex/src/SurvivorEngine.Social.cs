/*
 * Handles the social side of survivors: asking about water, rechecking whether an active plan is
 * still worth following, forming and leaving alliances, labelling relationships, logging
 * conversations, and child development, dependence and care requests. Alliance checks go through
 * AllianceOf and Allied. ProposeAlliance first passes AllianceProposalPossible, then gathers each
 * invitee's consent from AllianceConsent and trust. Every spoken line goes through
 * BeginConversation and Say, which write to state.conversations and the person's record.
 * Development values are cached on the person and recomputed only when their age changes.
 */
namespace TelneMex{using UnityEngine;using System;using System.Collections.Generic;using System.Linq;
public partial class SurvivorEngine{
/// <summary>
/// The retry time is set to PlanningTime+1800 before the question is asked, so it applies whether
/// or not the other person shares anything; whether they share is left to ShareInformation, called
/// with the other person as the sharer.
/// </summary>
void AskAboutWater(Person p,Person other){AttemptMemory at=p.attemptMemory.Find(z=>z.key=="ask-water-"+other.id);if(at==null){at=new AttemptMemory{key="ask-water-"+other.id};p.attemptMemory.Add(at);}at.retryAfter=PlanningTime+1800;
Dialogue(p,other,"Water request","Have you seen fresh water? I need something to drink.","I will decide what I can tell you.");ShareInformation(other,p);SetAction(p,"Asking about water","I asked for information; the other person may share or withhold it.");}
/// <summary>
/// Checks whether the current plan should be dropped, either because a moving target has been
/// reached or because another choice now scores clearly higher.
/// </summary>
void ReviewActivePlan(Person p)
{
 // Test actions are never reviewed or cleared here.
 if(String.IsNullOrEmpty(p.activeActionKey)||p.activeActionKey.StartsWith("test-"))return;
 if(p.activeMovement)
 {
  // The target id is the numeric suffix after one of the care or family prefixes, so a key like
  // "family-7" gives id 7; target stays 0 when no prefix matches.
  int target=0;foreach(string k in new[]{"follow-care-","family-","return-care-"})if(p.activeActionKey.StartsWith(k))int.TryParse(p.activeActionKey.Substring(k.Length),out target);
  Person moving=state.people.Find(q=>q.id==target&&!q.dead);
  // Arrival radius is 8 units for under-15s and 12 for everyone else. Reaching the target clears
  // the whole movement state so the person stops following a stale route.
  if(moving!=null&&Vector3.Distance(p.position,moving.position)<(p.age<15?8f:12f)){Record(p,"Movement complete","Reached "+moving.name+"; no need to keep chasing an old position.");p.route.Clear();p.activeMovement=false;p.activeActionKey="";p.resourceArrival=false;return;}
  // The person is re-routed only while the target is still within 180 units and the route's end
  // point has drifted more than 20 units from where the target now stands.
  if(moving!=null&&Vector3.Distance(p.position,moving.position)<180f&&p.route.Count>0&&Vector3.Distance(p.route.Last(),moving.position)>20f)GoToKnownPerson(p,moving,"Updating the route toward "+moving.name+" rather than their old position.");
 }
 // && binds tighter than ||, so the review stops when there is no fire danger and every need is
 // above its floor, or when the last review was under 120 seconds ago. For example, hydration 18
 // fails the needs test, so the review goes ahead unless one ran within the last 120 seconds.
 if(!ImmediateFireDanger(p)&&p.hydration>=20f&&p.nutrition>=15f&&p.energy>=15f&&p.health>=35f||state.simulationSeconds-p.lastUrgentReview<120)return;
 // The timestamp is stored before scoring, so a review that changes nothing still throttles the
 // next one.
 p.lastUrgentReview=state.simulationSeconds;Choice[] choices=Choices(p).OrderByDescending(c=>c.record.score).ToArray();Choice best=choices.FirstOrDefault();Choice active=choices.FirstOrDefault(c=>c.record.key==p.activeActionKey);
 if(best==null||best.record.key==p.activeActionKey||best.record.key=="continue-route")return;
 // There is a 5-point margin against flip-flopping: with the active plan at 40, a best of 44 keeps
 // it and a best of 45 replaces it. If the active plan is no longer offered, any best choice wins.
 if(active!=null&&best.record.score<active.record.score+5f)return;
 // Only the current plan is cleared here; no replacement action is started.
 Record(p,"Plan reconsidered","Changing needs prompted a comparison: "+best.record.title+" now scores "+best.record.score.ToString("0.0")+" versus "+(active==null?"an unavailable plan":active.record.score.ToString("0.0"))+" for "+p.activeActionKey+". My own values still determine the choice.");p.route.Clear();p.activeMovement=false;p.activeActionKey="";p.resourceArrival=false;
}
/// <summary>
/// Collapses duplicate alliance notices so each pact keeps a single formation notice.
/// </summary>
void NormalizePactNotices(){
 if(state.notableEvents==null)return;
 // Events are grouped by the second dash-separated part of the key, so "alliance-3-x" falls in
 // group "3". Keys starting "left-alliance-" are not picked up here.
 var formed=state.notableEvents.Where(e=>e.key!=null&&e.key.StartsWith("alliance-")).GroupBy(e=>e.key.Split('-').Length>1?e.key.Split('-')[1]:"");
 // The earliest event in each group, ordered by seconds and then id, is renamed
 // "pact-formed-<group>". The rest are marked acknowledged.
 foreach(var group in formed){bool first=true;foreach(var e in group.OrderBy(n=>n.seconds).ThenBy(n=>n.id)){if(first){e.key="pact-formed-"+group.Key;first=false;}else e.acknowledged=true;}}
 foreach(var e in state.notableEvents.Where(n=>n.key!=null&&n.key.StartsWith("left-alliance-")))e.acknowledged=true;
}
/// <summary>
/// Returns the first alliance listing the person, or null when there are no alliances or none
/// contains them.
/// </summary>
public AllianceRecord AllianceOf(int person){var a=state.alliances;return a==null?null:a.FirstOrDefault(x=>x.members.Contains(person));}
public bool Allied(int a,int b){var x=AllianceOf(a);return x!=null&&x.members.Contains(b);}
/// <summary>
/// Needs add to consent: need is the larger of the two deficits, so hydration 30 and nutrition 80
/// give 0.7 and add 7. Independence, resentment and stress subtract from it.
/// </summary>
float AllianceConsent(Person person,Person newcomer){InitializeValues(person);Bond b=person.BondWith(newcomer);float need=Mathf.Max(1f-person.hydration/100f,1f-person.nutrition/100f);return Weight(person,"Community welfare")*35f+Weight(person,"Security")*20f+Weight(person,"Reciprocity")*15f+b.trust*.35f+b.friendship*.15f+need*10f-Weight(person,"Independence")*35f-b.resentment*.4f-person.Condition("Stress")*.1f;}
/// <summary>
/// Both people must be alive, at least 15, able to communicate (40 or more), within 35 units of
/// each other, not already allied, and the proposer must be past any retry wait for this pair.
/// </summary>
bool AllianceProposalPossible(Person from,Person to){if(from.id==to.id||from.dead||to.dead||from.age<15||to.age<15||from.cognitiveHealth.communication<40f||to.cognitiveHealth.communication<40f||Vector3.Distance(from.position,to.position)>35f||to.activeActionKey=="faith"||Allied(from.id,to.id)||!CanRetry(from,"alliance-"+to.id))return false;
 // The proposal is refused when both already belong to alliances. When one does, every living
 // member of that pact must be within 35 units of the proposer.
 AllianceRecord first=AllianceOf(from.id),second=AllianceOf(to.id);if(first!=null&&second!=null)return false;var pact=first??second;return pact==null||pact.members.Select(Find).Where(p=>p!=null&&!p.dead).All(p=>Vector3.Distance(p.position,from.position)<35f);
}
public bool ProposeAlliance(Person from,Person to){
 if(!AllianceProposalPossible(from,to))return false;AllianceRecord existing=AllianceOf(from.id)??AllianceOf(to.id);bool created=existing==null;
 // The participants are the living existing members plus both parties, with duplicate ids removed.
 List<Person> participants=(existing==null?new List<Person>():existing.members.Select(Find).Where(p=>p!=null&&!p.dead).ToList()).Concat(new[]{from,to}).GroupBy(p=>p.id).Select(g=>g.First()).ToList();
 ConversationRecord exchange=BeginConversation("Alliance proposal","Working together by agreement",participants);Say(exchange,from,from.Trait("Leadership")>65?"Would you work with me? We could coordinate, while each deciding what we can spare.":"Would you be willing to team up? I think we could help each other survive.");
 // Existing members judge whichever party is new to the pact, and anyone else judges the proposer.
 // Acceptance needs trust of at least 25 and consent of at least 35. The loop does not stop at a
 // refusal, so every invitee still speaks.
 bool accepted=true;foreach(Person invitee in participants.Where(p=>p.id!=from.id)){Person inviter=existing!=null&&existing.members.Contains(invitee.id)?(existing.members.Contains(from.id)?to:from):from;bool ok=invitee.BondWith(inviter).trust>=25f&&AllianceConsent(invitee,inviter)>=35f;Say(exchange,invitee,ok?"I agree to work together. That does not mean I promise everything I have.":invitee.Trait("Independence")>65?"I need to make my own plans. I am not agreeing to a pact.":"I do not feel able to agree to that yet.");accepted&=ok;}
 // A refusal blocks this proposal for 21600 and leaves the alliance unchanged.
 if(!accepted){RememberFailedAttempt(from,"alliance-"+to.id,21600,"The proposal to team up with "+to.name+" was not accepted by everyone.");SetAction(from,"Discussing cooperation","The proposal did not become an alliance.");return false;}
 if(state.alliances==null)state.alliances=new List<AllianceRecord>();
 // The id counter is raised past the highest existing id before use: with ids 2 and 5 and
 // nextAlliance 3, the new pact gets id 6 and the name "Survival pact 6".
 if(existing==null){state.nextAlliance=Math.Max(state.nextAlliance,(state.alliances.Count==0?0:state.alliances.Max(a=>a.id))+1);existing=new AllianceRecord{id=state.nextAlliance++,founder=from.id,createdSeconds=PlanningTime,name="Survival pact "+(state.nextAlliance-1)};state.alliances.Add(existing);}
 foreach(Person joined in participants)if(!existing.members.Contains(joined.id))existing.members.Add(joined.id);
 // Every ordered pair of participants gains 5 trust and 3 friendship, each capped at 100.
 foreach(Person a in participants)foreach(Person o in participants.Where(p=>p.id!=a.id)){a.BondWith(o).trust=Mathf.Min(100,a.BondWith(o).trust+5);a.BondWith(o).friendship=Mathf.Min(100,a.BondWith(o).friendship+3);}Record(from,"Action completed",existing.name+" agreed: "+string.Join(", ",participants.Select(p=>p.name))+". Membership does not grant automatic access to anyone's supplies.");
 // Only a newly created pact queues a formation notice; joining an existing pact does not.
 if(created)QueueNotable(from,"pact-formed-"+existing.id,existing.name+" was formed by "+string.Join(", ",participants.Select(p=>p.name))+".",true);SetAction(from,"Agreeing to cooperate","We made a voluntary survival pact.");return true;
}
/// <summary>
/// The record stays in state.alliances even if no members are left. formerMembers never holds the
/// same id twice.
/// </summary>
void LeaveAlliance(Person p)
{AllianceRecord a=AllianceOf(p.id);if(a==null)return;a.members.Remove(p.id);if(a.formerMembers==null)a.formerMembers=new List<int>();if(!a.formerMembers.Contains(p.id))a.formerMembers.Add(p.id);Record(p,"Action completed","Left "+a.name+". Personal relationships and possessions remain separate.");SetAction(p,"Leaving an alliance","I chose to withdraw from the pact.");}
/// <summary>
/// The first matching rule wins, so hostility is checked before friendship. Trust 30 with
/// resentment 0 gives "Distrustful" whatever the friendship value.
/// </summary>
public string SocialStanding(Person from,Person to){var b=from.relationships.Find(x=>x.other==to.id);if(b==null)return "Unknown";if(b.resentment>=80&&b.trust<20)return "Enemy";if(b.resentment>=60&&b.trust<40)return "Hostile";if(b.trust<35)return "Distrustful";if(b.friendship>=80&&b.trust>=85&&b.helpGiven+b.helpReceived>=5)return "Trusted companion";if(b.friendship>=70&&b.trust>=70)return "Close friend";if(b.friendship>=50&&b.trust>=60)return "Friend";if(b.friendship>=25&&b.trust>=50)return "Friendly";if(b.friendship>=10)return "Acquaintance";return "Neutral";}
/// <summary>
/// A pact counts as committed after 3*24*3600 seconds, with at least 6 help given between members,
/// and every member pair at trust 65 or more and resentment under 40. Outside a pact, 3 combined
/// helps at trust 55 or more gives an informal team.
/// </summary>
public string CooperationStanding(Person from,Person to){var pact=AllianceOf(from.id);if(pact!=null&&pact.members.Contains(to.id)){Person[] members=pact.members.Select(Find).Where(p=>p!=null&&!p.dead).ToArray();int shared=members.Sum(p=>p.relationships.Where(r=>pact.members.Contains(r.other)).Sum(r=>r.helpGiven));bool durable=PlanningTime-pact.createdSeconds>=3*24*3600&&shared>=6&&members.All(p=>members.Where(q=>q.id!=p.id).All(q=>p.BondWith(q).trust>=65f&&p.BondWith(q).resentment<40f));return durable?"Committed alliance":"Formal alliance";}var b=from.relationships.Find(x=>x.other==to.id);if(b==null)return "No agreement";if(b.helpGiven+b.helpReceived>=3&&b.trust>=55)return "Informal team (repeated cooperation)";return b.helpGiven+b.helpReceived>0||!String.IsNullOrEmpty(b.careRole)?"Temporary cooperation":"No agreement";}

/// <summary>
/// Falls back to the world hour in seconds before the simulation clock has started.
/// </summary>
double ConversationTime => state.simulationSeconds>0?state.simulationSeconds:world.state.hour*3600.0;
/// <summary>
/// New conversations go to the front of the list. Once the list passes 10000, the entry at index
/// 10000, the oldest, is dropped.
/// </summary>
ConversationRecord BeginConversation(string kind,string topic,IEnumerable<Person> participants){if(state.conversations==null)state.conversations=new List<ConversationRecord>();ConversationRecord c=new ConversationRecord{id=state.nextConversation++,kind=kind,topic=topic,seconds=ConversationTime,participants=participants.Select(p=>p.id).Distinct().ToList()};state.conversations.Insert(0,c);if(state.conversations.Count>10000)state.conversations.RemoveAt(10000);return c;}
/// <summary>
/// The talk animation lasts 18 seconds. The partner is the first other participant id, or 0 if the
/// speaker is the only participant.
/// </summary>
void Say(ConversationRecord record,Person speaker,string text){Record(speaker,"Conversation",record.kind+" · "+record.topic+" · with "+String.Join(", ",record.participants.Select(id=>Find(id)?.name??"Unknown"))+": "+text);speaker.visualAction="talk";speaker.visualUntilSeconds=ConversationTime+18;speaker.visualPartner=record.participants.FirstOrDefault(id=>id!=speaker.id);record.lines.Add(new SpokenLine{speaker=speaker.id,seconds=ConversationTime,text=text});}
void Dialogue(Person from,Person to,string topic,string words,string response){ConversationRecord c=BeginConversation("One to one",topic,new[]{from,to});Say(c,from,words);if(!String.IsNullOrEmpty(response))Say(c,to,response);}
/// <summary>
/// Only living audience members within 35 units take part, and at least two must be present or the
/// talk is called off.
/// </summary>
void GroupTalk(Person speaker,List<Person> audience,bool speech){List<Person> present=audience.Where(p=>!p.dead&&Vector3.Distance(p.position,speaker.position)<35f).ToList();if(present.Count<2){SetAction(speaker,"Looking for company","The group had moved away before I could speak.");return;}ConversationRecord c=BeginConversation(speech?"One to group / speech":"Small group",speech?"Addressing nearby survivors":"Needs and information",new[]{speaker}.Concat(present));
 Say(c,speaker,speech?(Belief(speaker,"rescue")>60?"I think we should make ourselves visible if help passes. That does not mean we know rescue is coming.":"We cannot count on help soon. We each need to think about water and food."):"Can we talk about what we need and what we have found?");
 // A water memory is shared only if disclosure would score positive for every person present.
 SiteMemory fact=speaker.siteMemories.FirstOrDefault(memory=>memory.waterSeen&&present.All(to=>{string s;return DisclosureScore(speaker,to,speaker.BondWith(to),memory,true,out s)>0f;}));
 // Listeners who trust the speaker at 20 or more adopt the memory with reduced confidence: the
 // factor is 0.3+trust*0.0065, giving 0.43 at trust 20 and 0.95 at trust 100.
 if(fact!=null){Say(c,speaker,"I remember water at site "+fact.id+". It may need treatment, and my information could be old.");foreach(Person to in present)if(to.BondWith(speaker).trust>=20f){SiteMemory m=to.siteMemories.Find(x=>x.id==fact.id);if(m==null){m=new SiteMemory{id=fact.id,foodConfidence=0,waterConfidence=0};to.siteMemories.Add(m);}m.waterSeen=true;m.waterHour=fact.waterHour;m.waterSource=speaker.id;m.waterConfidence=fact.waterConfidence*(.3f+to.BondWith(speaker).trust*.0065f);if(!to.knownSites.Contains(fact.id))to.knownSites.Add(fact.id);}}
 // In a small group, each person present answers with their most pressing concern, checked in
 // order: young age, thirst, hunger, independence.
 if(!speech)foreach(Person p in present)Say(c,p,p.age<12?"I want someone to help me get home.":p.hydration<40?"I need drinking water before I can take on much else.":p.nutrition<40?"Finding food is my priority right now.":p.Trait("Independence")>65?"I am listening, but I want to make my own decisions.":"I will consider what you have said. I cannot promise what I can spare.");
 // A speech stamps only the speaker's last group-talk time, while a small group stamps it for
 // everyone present.
 if(!speech)foreach(Person p in present)p.lastGroupTalkSeconds=ConversationTime;speaker.lastGroupTalkSeconds=ConversationTime;SetAction(speaker,speech?"Addressing nearby survivors":"Talking with a small group","I chose to speak with the people nearby. Their agreement is not assumed.");}
#region Development, human needs, dependency, and mental health
/// <summary>
/// Values are recomputed only when the age differs from the age at the last setup. With attention
/// and adaptability at 50, a 30-year-old gets 18+0.5*150=93 planning hours, scaled by executive
/// function with a floor of 0.2. Dependence is 100 under 6, 85-(age-6)*5 from 6 to 14 (65 at age
/// 10) and 0 for adults, raised to supportNeed if that is higher.
/// </summary>
void InitializeDevelopment(Person p){if(p.cognitiveHealth==null)p.cognitiveHealth=new CognitiveHealth();if(p.development==null)p.development=new DevelopmentProfile();DevelopmentProfile d=p.development;if(d.initialized&&d.initializedAge==p.age)return;d.initialized=true;d.initializedAge=p.age;d.ageBand=AgeRules.Band(p.age);float ability=(p.Trait("Attention")+p.Trait("Adaptability"))/200f;d.planningHours=(p.age<6?1f:p.age<15?2f+ability*12f:p.age<26?10f+ability*48f:18f+ability*150f)*Mathf.Max(.2f,p.cognitiveHealth.executiveFunction/100f);d.emotionRegulation=p.age<15?20+p.Trait("Resilience")*.4f:p.age<26?30f+p.Trait("Resilience")*.5f:35f+p.Trait("Resilience")*.6f;d.adultDependence=Mathf.Max(p.age<6?100:p.age<15?85-(p.age-6)*5:0,p.cognitiveHealth.supportNeed);d.mobility=AgeRules.MobilityBase(p.age)*(.6f+p.Trait("Fitness")*.004f);d.injuryVulnerability=AgeRules.InjuryFactor(p.age);d.illnessVulnerability=AgeRules.IllnessFactor(p.age);d.recklessness=Mathf.Clamp((p.age>=15&&p.age<=25?40:10)+p.Trait("Impulsiveness")*.55f-p.Trait("Caution")*.2f,0,100);if(p.age<18){var parent=p.relationships.Where(b=>b.family=="Parent").Select(b=>Find(b.other)).FirstOrDefault(q=>q!=null&&q.offIslandStatus!=null&&q.offIslandStatus.Contains("at home"));d.familyContext=parent!=null?"A parent was last known at home, outside this incident.":"Other parent's whereabouts/history were not recorded; do not assume they are on the mainland.";}}
/// <summary>
/// A person feels supported when a living parent or the caregiver is within 180 units. Distress
/// changes by -3 when supported, +2.5 when a parent is missing and +1.5 otherwise, each scaled by
/// 1-emotionRegulation/150. At regulation 60, a missing parent adds 1.5.
/// </summary>
void UpdateDependence(Person p){InitializeDevelopment(p);if(p.development.adultDependence<=0)return;DevelopmentProfile d=p.development;Person caregiver=state.people.Find(q=>q.id==d.temporaryCaregiver&&!q.dead);bool known=p.relationships.Any(b=>b.family=="Parent"&&state.people.Any(q=>q.id==b.other&&!q.dead&&Vector3.Distance(q.position,p.position)<180))||(caregiver!=null&&Vector3.Distance(caregiver.position,p.position)<180);bool lost=p.relationships.Any(b=>b.family=="Parent"&&Fate(b.other).StartsWith("Missing"));d.separationDistress=Mathf.Clamp(d.separationDistress+(known?-3f:lost?2.5f:1.5f)*(1-d.emotionRegulation/150),0,100);p.Change("Fear",known?-.3f:d.adultDependence*.005f);p.Change("Stress",known?-.2f:d.separationDistress*.006f);if(!known&&world.state.hour%12==0)Thought(p,p.age>=18?"I need help finding my bearings and keeping track of what I need.":lost?"I cannot find my parent. I want someone safe to stay with.":"I do not want to be on my own. I want a familiar grown-up.",true,"people");}
/// <summary>
/// Need rises as the adult's own supplies fall: hydration and nutrition of 50 each give 0.5, which
/// scales the self-preservation penalty. The adult accepts when the total exceeds 0.25.
/// </summary>
bool CareAccepted(Person child,Person adult){InitializeValues(adult);float need=(200-adult.hydration-adult.nutrition)/200;return Weight(adult,"Community welfare")*.7f+adult.Trait("Empathy")/100*.4f-Weight(adult,"Self-preservation")*need*.4f-adult.Trait("Aggression")/100*.2f-adult.Condition("Stress")/100*.1f>.25f;}
/// <summary>
/// Beyond 35 units the child moves toward the adult instead of asking. Acceptance raises the
/// child's trust to at least 60. Refusal lowers it by 8, not below 0, and blocks asking again for
/// 900.
/// </summary>
void AskForCare(Person child,Person adult){if(Vector3.Distance(child.position,adult.position)>35){GoToKnownPerson(child,adult,"I want to ask "+adult.name+" if I can stay near them.");return;}bool yes=CareAccepted(child,adult);Dialogue(child,adult,"Request for care",child.age<18?"Can I stay near you? I cannot find my family.":"Could you help me keep track of what I need?",yes?"You can stay near me for now. I will try to help.":"I cannot take responsibility for you right now.");if(yes){child.development.temporaryCaregiver=adult.id;child.BondWith(adult).careRole="Temporary caregiver";adult.BondWith(child).careRole=child.age<18?"Child in my care":"Person I am assisting";child.BondWith(adult).trust=Mathf.Max(60,child.BondWith(adult).trust);Thought(child,adult.name+(child.age<18?" said I can stay with them. They are not my parent.":" agreed to help me keep track of things for now."),true,"people");Thought(adult,"I agreed to look after "+child.name+" for now.",true,"people");SetAction(child,"Seeking safety","I asked "+adult.name+" for help and they accepted.");}else{RememberFailedAttempt(child,"care-"+adult.id,900,adult.name+" declined my request for care.");child.BondWith(adult).trust=Mathf.Max(0,child.BondWith(adult).trust-8);Thought(child,adult.name+" did not agree to look after me. I still need help.",true,"people");SetAction(child,"Asking for help","The adult did not agree to take responsibility for me.");}}
/// <summary>
/// Speakers aged 12 or older keep their words, as do lines about parents, care or meetings.
/// Otherwise the first matching topic sets the child's line. Only the "water" test ignores case.
/// </summary>
string ChildVoice(Person p,string original){if(p.age>=12)return original;if(original.Contains("parent")||original.Contains("said I can stay")||original.Contains("look after")||original.Contains("Met "))return original;if(original.IndexOf("water",StringComparison.OrdinalIgnoreCase)>=0||original.Contains("thirst"))return "I need a drink. I wish a grown-up could help me check the water.";if(original.Contains("food")||original.Contains("meal")||original.Contains("eat"))return "I am hungry. I want something I know I can eat.";if(original.Contains("shelter")||original.Contains("cover"))return "I want somewhere safe and dry to stay.";if(original.Contains("spiritual")||original.Contains("belief")||original.Contains("pray"))return "I want to pray the way I remember. It makes me feel a little less alone.";if(original.Contains("rescue")||original.Contains("help will"))return "I want someone to find us. I keep wondering when we can go home.";if(original.Contains("rest")||original.Contains("tired"))return "I am tired. I want to rest somewhere safe.";return original;}
/// <summary>
/// Counts people not marked dead.
/// </summary>
public int Living => state.people.Count(p=>!p.dead);
#endregion
}
}
