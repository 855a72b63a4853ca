/*
 * Runs an hourly survival simulation of castaways on an island, with all mutable data held in one
 * IslandSave. Tick advances the clock one hour and drains each living person's needs. It then
 * applies health and mood drift and moves the person along the current task. When a task's hours
 * run out, Tick calls Complete and then Choose to start the next task, and it calls Social, which
 * only acts every twelve hours. Choose is a fixed priority ladder that hands work to Begin, while
 * Note records thoughts and, by chance, journal entries, drawing on the seeded generator Rand
 * stored in the save.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex {
public class IslandSimulation {
    public IslandSave state=new IslandSave();
    /// <summary>
    /// Begin looks targets up here by name, so a target string missing from this table throws.
    /// </summary>
    public static readonly Dictionary<string,Vector3> Places=new() {{"Beach",new(1180,0,-900)},{"Camp",new(1120,0,-810)},{"River",new(760,0,-800)},{"Food",new(1000,0,-700)},{"Wood",new(850,0,-500)},{"Lookout",new(-500,0,600)},{"Spring",new(-180,0,300)},{"West",new(-1400,0,-100)}};
    public int Living{get{return state.people.Count(p=>!p.dead);}}
    /// <summary>
    /// Days count from zero and rain falls on days 4 and 5 of every nine-day cycle; hour 100 is day
    /// 4, so it rains.
    /// </summary>
    public bool Rain{get{int day=state.hour/24;return day%9==4||day%9==5;}}
    /// <summary>
    /// Linear congruential step on the saved seed, wrapping with unchecked, then read as unsigned
    /// to land in 0..1. Every call advances shared state, so any added call shifts all later random
    /// outcomes.
    /// </summary>
    float Rand(){state.seed=unchecked(state.seed*1664525+1013904223);return (uint)state.seed/(float)uint.MaxValue;}
    /// <summary>
    /// Replaces the whole save and starts with one generated person whose first task is chosen at
    /// once.
    /// </summary>
    public void Reset(){state=new IslandSave();var a=ProfileCatalog.Generate(1,0,1729,true);state.people.Add(a);Note(a,"I survived a crash and washed ashore alone. I know nothing about this island or whether anyone is coming.");state.events.Add(new Entry(0,"One crash survivor on the beach."));Choose(a);}
    /// <summary>
    /// Builds candidates without touching the save; the ids are provisional, and Add reassigns them
    /// from nextId.
    /// </summary>
    public List<Person> Prepare(int scenario,int count){var g=new List<Person>();for(int i=0;i<count;i++)g.Add(ProfileCatalog.Generate(state.nextId+i,scenario,state.seed+(state.nextId+i)*9301,false));return g;}
    /// <summary>
    /// Returns null on success, otherwise a message. Only living people count toward the
    /// forty-person limit. Every member is validated before any is added, so a failing group adds
    /// nobody. The group number is the index the arrival event is about to take.
    /// </summary>
    public string Add(List<Person> group){if(group==null||group.Count<1||Living+group.Count>40)return "Choose a group that fits the forty-person capacity.";foreach(var p in group){string e=ProfileCatalog.Validate(p);if(e!=null)return p.name+": "+e;}int g=state.events.Count;foreach(var p in group){p.id=state.nextId++;p.group=g;p.arrivalHour=state.hour;p.task=null;state.people.Add(p);Note(p,"I reached the island via "+p.scenario+". I do not know its resources. My family background does not mean my relatives are on this island.");Choose(p);}state.events.Add(new Entry(state.hour,group.Count+" people arrived: "+group[0].scenario+". Introduced by you."));return null;}
    /// <summary>
    /// Every text goes into thoughts, newest first, trimmed to 60; the journal entry below is only
    /// written by chance.
    /// </summary>
    void Note(Person p,string text){p.thoughts.Insert(0,new Entry(state.hour,text));if(p.thoughts.Count>60)p.thoughts.RemoveAt(60);
        // Reflection is deliberately procedural: chance, memory, attention and emotions make the journal incomplete rather than omniscient.
        bool significant=text.Contains("Found")||text.Contains("loss")||text.Contains("survived")||text.Contains("Met ")||text.Contains("spring")||text.Contains("raft")||text.Contains("rescue");
        // With Attention, Memory and Creativity all at 60, memory is 0.4, giving a chance of 0.56
        // for significant text and 0.24 otherwise.
        float memory=(p.Trait("Attention")+p.Trait("Memory")+p.Trait("Creativity"))/450f;
        float chance=(significant?0.4f:0.08f)+memory*0.4f;
        // Rand is consumed even when no entry is written.
        if(Rand()>chance)return;
        float analytical=(p.Trait("Intelligence")+p.Trait("Practical judgment")+p.Trait("Attention"))/3f,creative=p.Trait("Creativity"),emotional=(p.Trait("Empathy")+p.Trait("Emotional stability")+p.Trait("Attachment"))/3f;
        // Creative wins only when it beats analytical by more than 5 and also beats emotional. For
        // example, 70 against 60 and 50 gives a sketch; otherwise notes need analytical more than
        // 4 above emotional.
        string format=creative>analytical+5&&creative>emotional?"sketch":analytical>emotional+4?"notes":"narrative";
        // Short-circuiting means the second Rand call happens only for people with Creativity
        // above 60.
        if(creative>60&&Rand()<0.25f)format="mixed";
        var e=new Entry(state.hour,text){format=format};
        if(format=="notes")e.text="Observation: "+text+"\n"+(p.Condition("Stress")>60?"Concentration poor. Recheck later.":"Keep this for reference.");
        if(format=="narrative")e.text=(p.Trait("Optimism")>60?"I want to believe I can make something of this day. ":p.Condition("Stress")>60?"It is hard to hold my thoughts still today. ":"I wanted to remember this. ")+text+" "+(p.Condition("Grief")>30?"My mind keeps returning to the people who are not here.":p.Trait("Desire for rescue")>60?"I keep looking out to sea, even when I tell myself to focus on today.":"For now, doing the next small thing is enough.");
        // The first matching keyword picks the picture, so text with both water and shelter draws
        // a stream. A pure sketch keeps only a short caption or empty text, while mixed keeps the
        // full text.
        if(format=="sketch"||format=="mixed"){e.sketch=text.IndexOf("water",System.StringComparison.OrdinalIgnoreCase)>=0||text.Contains("stream")||text.Contains("spring")?"stream":text.Contains("shelter")||text.Contains("lean-to")?"shelter":text.Contains("Met ")||text.Contains("people")?"people":"horizon";if(format=="sketch")e.text=p.Trait("Attention")>60?"A detail I don't want to forget.":"";else e.text=text;}
        // The journal holds up to 600 entries; the oldest is dropped from the end.
        p.notes.Insert(0,e);if(p.notes.Count>600)p.notes.RemoveAt(p.notes.Count-1);}
    /// <summary>
    /// Only the first discovery of a place produces a note; repeat visits are silent.
    /// </summary>
    void Discover(Person p,string place,string text){if(!p.known.Contains(place)){p.known.Add(place);Note(p,text);}}
    /// <summary>
    /// Speed multiplies the base hours. With an average of 50 across Fitness, Endurance and
    /// Strength and no injury or illness, speed is 1.0. Construction 50 makes a shelter ×0.85, so 6
    /// hours becomes 5.1, rounded to 5, never under 1. Sleep skips the fitness factor but still
    /// gets the grief term. The thought is inserted directly, so it never rolls a journal entry.
    /// </summary>
    void Begin(Person p,string kind,string title,float hours,string target,string reason){float fit=(p.Trait("Fitness")+p.Trait("Endurance")+p.Trait("Strength"))/3;float speed=kind=="sleep"?1:Mathf.Clamp(1.2f-fit*0.004f+(p.Condition("Injury")+p.Condition("Illness"))*0.002f,.65f,1.5f);if(kind=="shelter"||kind=="raft")speed*=1-p.Skill("Construction")*.003f;if(kind=="fire")speed*=1-p.Trait("Dexterity")*.002f;speed+=p.Condition("Grief")*0.001f;p.task=new TaskData{kind=kind,title=title,duration=Mathf.Max(1,Mathf.Round(hours*speed)),from=p.position,to=Places[target],reason=reason};p.decisions.Insert(0,new Entry(state.hour,title+" — "+reason));if(p.decisions.Count>12)p.decisions.RemoveAt(12);p.thoughts.Insert(0,new Entry(state.hour,reason+" "+(p.Condition("Fear")>60?"I am frightened, but I still need to choose what to do.":p.Condition("Grief")>35?"I am carrying that loss with me.":p.Trait("Caution")>65?"I should take this carefully.":"One thing at a time.")));if(p.thoughts.Count>60)p.thoughts.RemoveAt(60);}
    /// <summary>
    /// The first rule that fits wins and returns. The final maintain branch always starts a task,
    /// so a living person leaves with one.
    /// </summary>
    void Choose(Person p){if(p.dead)return;
        // The search task also targets the River, so the person walks toward it before it is
        // known.
        if(p.hydration<70){if(p.water>=.5f)Begin(p,"drink","Drinking water",1,"Camp","Thirst comes first.");else if(p.known.Contains("River"))Begin(p,"water","Collecting water",3,"River","Return to the stream I know.");else Begin(p,"search","Searching for water",4,"River","Follow the shore and look for a stream.");return;}
        if(p.nutrition<65&&p.food>=1){Begin(p,"eat","Eating a gathered meal",1,"Camp","Use my supplies before searching again.");return;}
        // Caution 60 puts the tiredness threshold at 31. Between 21:00 and 04:59 anyone under 78
        // energy also rests, as does anyone with Stress above 85.
        if(p.energy<22+p.Trait("Caution")*.15f || (((state.hour%24>=21||state.hour%24<5)&&p.energy<78)||p.Condition("Stress")>85)){Begin(p,"sleep",p.shelter?"Sleeping in my shelter":"Resting above the tide",6,"Camp","Rest before fatigue causes mistakes.");return;}
        if(!p.salvaged){Begin(p,"salvage","Checking the wreckage",2,"Beach","See what can be salvaged.");return;}
        if(p.food<1||p.nutrition<66){Begin(p,"forage","Searching the shore for food",3,"Food","Find familiar food; avoid unknown plants.");return;}
        // The wood thresholds match what Complete consumes: 3 for a shelter or signal, 1 per fire
        // attempt, and 4 per raft stage.
        if(!p.shelter){if(p.wood<3){Begin(p,"wood","Gathering fallen wood",3,"Wood","A shelter needs materials.");return;}Begin(p,"shelter","Building a lean-to",6,"Camp","Make a dry place above the tide.");return;}
        if(!p.signal){if(p.wood<3){Begin(p,"wood","Gathering signal material",3,"Wood","Make myself visible from the sea.");return;}Begin(p,"signal","Laying out a beach SOS",4,"Beach","I do not know if anyone is searching.");return;}
        if(!p.fire){if(p.wood<2){Begin(p,"wood","Looking for dry wood",3,"Wood","Prepare before trying a fire.");return;}Begin(p,"fire","Trying to make a fire",3,"Camp","This may take more than one attempt.");return;}
        // Exploration runs in a fixed order, and the lookout is skipped for incurious people with
        // under 2 food.
        if(!p.known.Contains("Lookout") && (p.Trait("Curiosity")>40||p.food>=2)){Begin(p,"lookout","Exploring higher ground",5,"Lookout","Learn what surrounds the island.");return;}if(!p.known.Contains("Spring")){Begin(p,"spring","Following the stream inland",4,"Spring","Find where the water comes from.");return;}if(!p.known.Contains("West")){Begin(p,"explore","Exploring the western shore",6,"West","Look for useful places and a way home.");return;}
        // The raft grows one stage per task up to 3. Scouting needs exactly 3 stages, a dry day
        // and energy above 65; otherwise the ladder falls through.
        if(p.food<3){Begin(p,"forage","Gathering tomorrow's food",3,"Food","Keep a small food reserve.");return;}if(!p.scouted&&p.raft<3){if(p.wood<4){Begin(p,"wood","Gathering raft materials",3,"Wood","Investigate a coastal craft.");return;}Begin(p,"raft","Working on a coastal raft",5,"Camp","Practice with salvage and driftwood.");return;}if(!p.scouted&&p.raft==3&&!Rain&&p.energy>65){Begin(p,"scout","Testing the raft near shore",4,"Beach","Stay close enough to return. No known open-water destination.");return;}
        // Watching uses the absolute hour, so it starts in the first four hours of every 36- or
        // 48-hour window.
        int cycle=p.Trait("Desire for rescue")>60?36:48;if(state.hour%cycle<4){Begin(p,"watch","Watching the horizon",3,"Beach","Look for any evidence of help.");return;}
        bool dependent=p.Trait("Independence")<45&&p.Trait("Attachment")>55&&p.relationships.Count>0;Begin(p,"maintain",dependent?"Checking on camp companions":"Maintaining camp and signals",3,"Camp",dependent?"Stay near people I know.":"Keep shelter and signals usable while waiting.");}
    /// <summary>
    /// The person snaps to the destination regardless of how far the lerp had reached.
    /// </summary>
    void Complete(Person p){string k=p.task.kind;p.position=p.task.to;
        // Water is capped at 5 and food at 7. A forage roll with Foraging and Fishing at 20 and
        // Attention and Practical judgment at 50 succeeds with chance 0.55. Each failed fire
        // attempt adds 0.17 to the next try.
        switch(k){case"search":Discover(p,"River","Found a flowing stream. I can return here for water.");break;case"water":p.water=Mathf.Min(5,p.water+4);break;case"drink":p.water=Mathf.Max(0,p.water-.5f);p.hydration=Mathf.Min(100,p.hydration+43);break;case"eat":p.food=Mathf.Max(0,p.food-1);p.nutrition=Mathf.Min(100,p.nutrition+40+p.Skill("Cooking")*.04f);break;case"salvage":p.salvaged=true;p.wood+=2;Note(p,"Recovered cord, cloth, note-taking materials and a damaged lighter. Still no island map or rescue information.");break;case"wood":p.wood+=2+p.Trait("Strength")/35;Discover(p,"Wood","Found fallen branches and driftwood.");break;case"forage":Discover(p,"Food","Found familiar shellfish and fallen fruit along the shore.");float chance=.35f+(p.Skill("Foraging")+p.Skill("Fishing"))*.0025f+(p.Trait("Attention")+p.Trait("Practical judgment"))*.001f;if(Rand()<Mathf.Min(.95f,chance)){p.food=Mathf.Min(7,p.food+2+p.Skill("Foraging")/50);Note(p,"Found food. Learning the productive patches takes practice.");}else{Note(p,"No usable food this time. I need another approach.");p.Change("Stress",4-p.Trait("Patience")*.04f);p.Change("Confidence",-1f);Person.Set(p.skills,"Foraging",p.Skill("Foraging")+p.Trait("Adaptability")*.02f);}break;case"shelter":p.wood-=3;p.shelter=true;Note(p,"Built a rough lean-to, not a permanent house.");break;case"signal":p.wood-=3;p.signal=true;Note(p,"A beach SOS is visible. That does not mean help is coming.");break;case"fire":p.fireTries++;p.wood--;float fireChance=.1f+p.fireTries*.17f+(p.Skill("Firecraft")+p.Trait("Creativity")+p.Trait("Dexterity"))*.0015f;if(Rand()<fireChance){p.fire=true;Note(p,"Got a small fire established after practice.");}else Note(p,"The fire attempt failed. I will have to learn from that.");break;case"lookout":Discover(p,"Lookout","From high ground I see sea in every direction. No known mainland or safe route.");break;case"spring":Discover(p,"Spring","The stream leads to an inland spring.");break;case"explore":Discover(p,"West","The western shore has woodland and another beach, but no obvious route home.");break;case"raft":p.wood-=4;p.raft++;Note(p,"Coastal raft work: "+p.raft+" of 3 stages.");break;case"scout":p.scouted=true;p.energy=Mathf.Max(0,p.energy-(100-p.Trait("Swimming"))*.08f);Note(p,"Tested the raft near shore and returned. No known destination or safe open-water route. I will keep surviving and signaling.");break;case"sleep":p.energy=Mathf.Min(100,p.energy+(p.shelter?65:43));p.Change("Stress",-3);break;case"watch":Note(p,"No rescue signal or visible mainland. I do not know if help is coming.");break;case"maintain":if(p.Skill("Farming")>55){p.food=Mathf.Min(7,p.food+.15f);if(state.hour%24<4)Note(p,"Tended a small trial patch of edible plants; only a little food so far.");}break;}
        // Only the listed kinds train a skill, but every completion adds a little confidence. The
        // task is cleared so that Choose can run next.
        string skill=k=="forage"?"Foraging":k=="raft"||k=="shelter"?"Construction":k=="fire"?"Firecraft":(k=="explore"||k=="spring")?"Navigation":k=="wood"?"Toolmaking":null;if(skill!=null)Person.Set(p.skills,skill,p.Skill(skill)+.1f+(p.Trait("Memory")+p.Trait("Intelligence"))/500);p.Change("Confidence",.1f);p.task=null;}
    /// <summary>
    /// The hour is incremented first, so the daily and weekly checks below see the new hour. Sleep
    /// roughly halves thirst and hunger drain and stops energy loss.
    /// </summary>
    public void Tick(){state.hour++;foreach(var p in state.people){if(p.dead)continue;if(p.task==null)Choose(p);var t=p.task;bool sleeping=t.kind=="sleep";p.hydration=Mathf.Max(0,p.hydration-(sleeping?.9f:1.8f));p.nutrition=Mathf.Max(0,p.nutrition-(sleeping?.7f:1.15f));p.energy=Mathf.Max(0,p.energy-(sleeping?0:Mathf.Clamp(.9f-p.Trait("Endurance")*.005f,.35f,.9f)));
            // Below 12, thirst hurts most, then hunger, then exhaustion; these losses stack.
            if(p.hydration<12)p.health-=2.5f;if(p.nutrition<12)p.health-=1.2f;if(p.energy<8)p.health-=.4f;
            // Recovery needs all three needs above their thresholds at the same time.
            bool stable=p.hydration>30&&p.nutrition>30&&p.energy>20;if(stable)p.health=Mathf.Min(100,p.health+.08f+p.Trait("Resilience")*.001f);
            // Mental state changes are produced by threat, exhaustion, resources and social outcomes.
            p.Change("Stress",(stable?-.12f:.6f)-(p.Trait("Emotional stability")-50)*.001f);p.Change("Fear",p.known.Count<2?.1f:-.06f);p.Change("Morale",(stable?.04f:-.2f)+(p.Trait("Optimism")-50)*.001f);p.Change("Confidence",stable?.02f:-.1f);
            // Illness grows only under severe thirst or hunger; above 50 it costs health every
            // hour.
            p.Change("Injury",stable?-.04f:0);p.Change("Illness",p.hydration<10||p.nutrition<10?.08f:-.01f);if(p.Condition("Illness")>50)p.health-=.08f;
            p.Change("Grief",-(.001f+p.Trait("Resilience")*.00003f));
            p.Change("Loneliness",p.relationships.Count==0?.02f:-.01f);
            // Every 168 hours, a person with losses recalls only the first one listed.
            if(p.Condition("Grief")>35){p.Change("Stress",.02f);p.Change("Morale",-.015f);}if(state.hour%168==0&&p.losses.Count>0)Note(p,"Thinking about "+p.losses[0].name+". "+(p.losses[0].fate=="Confirmed dead"?"Their loss is still with me.":"I still do not know what happened to them."));
            // At each midnight, stored food loses 0.2 to spoilage.
            if(state.hour%24==0){p.food=Mathf.Max(0,p.food-.2f);if(p.Skill("First aid")>55&&p.Condition("Injury")>5){p.Change("Injury",-1);Note(p,"Used my first-aid experience to tend minor injuries.");}}
            // The position moves linearly from where the task started toward its target as elapsed
            // hours accumulate.
            t.elapsed++;p.position=Vector3.Lerp(t.from,t.to,Mathf.Clamp01(t.elapsed/t.duration));
            // Death is checked before completion, so a dying person never finishes the task.
            // Otherwise a finished task is replaced in the same hour.
            if(p.health<=0){p.health=0;p.dead=true;p.task=null;Note(p,"This person did not survive.");state.events.Add(new Entry(state.hour,p.name+" died."));continue;}if(t.elapsed>=t.duration){Complete(p);Choose(p);}}Social();}
    /// <summary>
    /// Pairs of living people within 180 units interact every twelve hours. First meeting is judged
    /// from x's relationships before either BondWith call.
    /// </summary>
    void Social(){if(state.hour%12!=0)return;Person[] a=state.people.Where(p=>!p.dead).ToArray();for(int i=0;i<a.Length;i++)for(int j=i+1;j<a.Length;j++){var x=a[i];var y=a[j];if(Vector3.Distance(x.position,y.position)>180)continue;bool first=!x.relationships.Any(r=>r.other==y.id);x.BondWith(y);y.BondWith(x);if(first){Note(x,"Met "+y.name+". I am not alone here.");Note(y,"Met "+x.name+". I am not alone here.");}
            // A bond belongs to each person. One-sided mistrust, resentment and rivalry are therefore possible.
            foreach(var pair in new[] {new[]{x,y},new[]{y,x}}){Person p=pair[0],o=pair[1];Bond r=p.BondWith(o);float helping=(o.Trait("Empathy")+o.Trait("Generosity")+o.Trait("Fairness")+o.Trait("Cooperation"))/4;float friction=(p.Trait("Aggression")+p.Trait("Stubbornness")+p.Trait("Impulsiveness"))/3-(o.Trait("Patience")+o.Trait("Conflict resolution"))/2;r.friendship=Mathf.Clamp(r.friendship+(helping>45?2:-1),0,100);r.trust=Mathf.Clamp(r.trust+(o.Trait("Honesty")-40)*.05f,0,100);r.resentment=Mathf.Clamp(r.resentment+(friction>25?3:-1),0,100);r.rivalry=Mathf.Clamp(r.rivalry+(p.Trait("Ambition")>65&&o.Trait("Leadership")>65?2:-.2f),0,100);
                // Sharing is not automatic: low agreeableness or low trust reduces it sharply, and tension may occur.
                float sharing=p.Trait("Cooperation")+p.Trait("Generosity")*.2f+p.Trait("Empathy")*.1f-p.Trait("Aggression")*.4f+(r.trust-50)*.15f+(string.IsNullOrEmpty(r.family)?0:p.Trait("Loyalty")*.2f);
                // Cooperation, Generosity and Empathy at 50, Aggression at 40 and trust at 50 give
                // a sharing score of 49. That is above 32, so every place p knows is copied to o.
                if(sharing>32){foreach(string place in p.known){if(!o.known.Contains(place)){o.known.Add(place);Note(o,p.name+" described the route to "+place+".");}}
                    // A single unit moves only when the giver holds more than 2 and the receiver
                    // less than 1.
                    if(p.food>2&&o.food<1){p.food--;o.food++;var thanks=o.BondWith(p);thanks.gratitude=Mathf.Min(100,thanks.gratitude+4);Note(o,p.name+" shared a meal.");}if(p.water>2&&o.water<1){p.water--;o.water++;}}
                // Friction always raises stress, but the tense-exchange note appears only on a
                // first meeting.
                if(friction>25){p.Change("Stress",2);if(first)Note(p,"A tense exchange with "+o.name+" about sharing. Nobody was hurt.");}
                else{p.Change("Morale",p.Trait("Sociability")>40?.6f:.1f);p.Change("Stress",-o.Trait("Empathy")*.008f);p.Change("Loneliness",-1f);p.Change("Grief",-o.Trait("Empathy")*.001f);}}}}
    /// <summary>
    /// Returns null on success. Parent and Child are mirrored on the other bond, and any other role
    /// is stored the same on both. For example, Parent with ages 40 and 20 passes the sixteen-year
    /// gap.
    /// </summary>
    public string Link(Person a,Person b,string role){if(a==b)return"Choose another person.";if((role=="Partner"||role=="Spouse")&&(a.age<18||b.age<18))return"Partner links require adults.";if(role=="Parent"&&a.age-b.age<16||role=="Child"&&b.age-a.age<16)return"Parent/child ages need a gap of at least sixteen years.";string inverse=role=="Parent"?"Child":role=="Child"?"Parent":role;a.BondWith(b).family=role;b.BondWith(a).family=inverse;return null;}
    /// <summary>
    /// Hour 30 formats as Day 2 · 06:00.
    /// </summary>
    public static string Time(int hour){return"Day "+(1+hour/24)+" · "+(hour%24).ToString("00")+":00";}
    /// <summary>
    /// Returns null when consistent. Otherwise it reports the first problem: over capacity, a
    /// failed profile, or a NaN, infinite or negative value, with a tolerance of -0.001.
    /// </summary>
    public string Integrity(){if(Living>40)return"Over capacity";foreach(var p in state.people){string e=ProfileCatalog.Validate(p);if(e!=null)return p.name+": "+e;foreach(float v in new[]{p.health,p.hydration,p.nutrition,p.energy,p.food,p.water,p.wood})if(float.IsNaN(v)||float.IsInfinity(v)||v<-.001f)return"Invalid resource on "+p.name;}return null;}}
}
