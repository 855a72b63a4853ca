/*
 * Draws the explorer's immediate-mode HUD: a top bar with clock and time-speed buttons, a world
 * menu, a survivor or structure roster drawer, a draggable profile window with foldable sections,
 * and an incident history panel. CleanHudGUI is the entry point for each GUI pass. It refreshes
 * styles and viewport size, draws the top bar, then draws either one exclusive layer or the normal
 * panel set, and ends with a status strip. Panels share fields of the partial class such as
 * peopleOpen, worldMenuOpen, incidentOpen, selectedPerson and the scroll positions; buttons mostly
 * flip these flags, and the next pass draws whatever they now select. Fold states live in
 * dictionaries keyed by roster mode or selected person, so they survive across passes.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public partial class ExplorerApp : MonoBehaviour {
        /// <summary>
        /// Lays out the bar in a 48-pixel-high area inset 14 pixels from each side. Buttons on the
        /// left mostly toggle shared flags, and the clock and speed controls are pushed to the
        /// right by the flexible space.
        /// </summary>
        void DrawTopBar(float w)
        {
            GUI.Box(new Rect(0,0,w,hudHeight),GUIContent.none,panel);
            GUILayout.BeginArea(new Rect(14,9,w-28,48));
            GUILayout.BeginHorizontal();
            GUILayout.Label("TELNEMEX",new GUIStyle(heading){fontSize=16,wordWrap=false},GUILayout.Width(174),GUILayout.Height(36));
            // Opening the drawer from this button also pins it, and closing it unpins it.
            // rosterLeftAt is stamped with unscaled time so the stamp does not depend on the
            // simulation speed.
            if(HButton("Survivors",92)){peopleOpen=!peopleOpen;rosterPinned=peopleOpen;rosterLeftAt=Time.unscaledTime;}
            if(HButton("Add stranding",122))OpenArrival();
            if(HButton("World",70))worldMenuOpen=!worldMenuOpen;
            if(HButton("Save",62))SaveWorld();
            if(HButton("Island log",86))OpenIslandLog();
            // The world is saved only on the transition into pause, not when resuming.
            if(HButton("Menu",64)){paused=!paused;if(paused)SaveWorld(); }
            GUILayout.FlexibleSpace();
            var state=ecology.state;
            // ecoFraction is clamped to 0..1 and spread over one simulated hour, so 0.5 shows as
            // minute 30, second 00; the hour itself comes from state.hour.
            var seconds=Mathf.FloorToInt(Mathf.Clamp01(ecoFraction)*3600f);
            int minutes=seconds/60;
            // Day is 1-based: state.hour 0..23 is Day 1, and hour 50 shows as Day 3 at 02:mm:ss.
            GUILayout.Label($"Day {state.hour/24+1} · {state.hour%24:00}:{minutes:00}:{seconds%60:00}",hudSmall,GUILayout.Width(150),GUILayout.Height(36));
            // Time controls stay disabled where the caller disabled the bar, and are disabled while
            // paused, during an audit, or while a notable popup is open, so speed cannot change
            // underneath those states; GUI.enabled is restored right after the buttons.
            GUI.enabled&=!paused&&!auditBusy&&!notablePopupOpen;
            // The button reads "Pause" while time runs; when stopped it uses the active style so
            // the stopped state stands out.
            bool running=ecologyRunning&&!paused; if(GUILayout.Button(running?"Pause":"Play",running?hudButton:hudActive,GUILayout.Width(64),GUILayout.Height(36)))ToggleIslandTime();
            // ecologicalHoursPerSecond*3600 gives simulated seconds per real second, and dividing
            // by BaseSimulationSpeed gives the multiplier. A button is highlighted when that
            // multiplier is within 0.01 of its value, so a computed 10.005 lights "10×". The 120
            // and 360 buttons get 54 pixels to fit three digits.
            foreach(float speed in new[]{1,2,3,10f,60,120,360}){bool active=ecologyRunning&&Mathf.Abs(ecologicalHoursPerSecond*3600f/BaseSimulationSpeed-speed)<0.01f; if(GUILayout.Button(new GUIContent(speed+"×",speed==1?"Base speed: ten simulated seconds per real second":"Time passes "+speed+" times the base speed ("+(speed*BaseSimulationSpeed)+" simulated seconds per real second)"),active?hudActive:hudButton,GUILayout.Width(speed>=100?54:44),GUILayout.Height(36)))SetTimeMultiplier(speed);}
            GUI.enabled=true;
            GUILayout.EndHorizontal(); GUILayout.EndArea();
        }
        /// <summary>
        /// Each entry runs its action and then closes the menu. The panel sits at a fixed x of 260,
        /// just under the top bar.
        /// </summary>
        void DrawWorldMenu(float w,float h)
        {
            if(!worldMenuOpen)return; GUILayout.BeginArea(new Rect(260,hudHeight,270,720),panel);
            if(HButton("Settings and controls",0)){OpenSettings();worldMenuOpen=false;}
            if(HButton("Routines and experiments",0)){routineMonitorOpen=true;worldMenuOpen=false;}
            // This entry appears only when the active world has paradise set, just as Ruins
            // appears only when active.resolved is "Ruined city".
            if(active.paradise&&HButton("Paradise facilities",0)){ParadiseCamera();worldMenuOpen=false;}
            if(HButton("Reset region · show all",0)){ResetSidebarRegion();worldMenuOpen=false;}
            if(HButton("Relationship web",0)){OpenRelationshipWeb();worldMenuOpen=false;}
            if(HButton("Animation preview",0)){OpenAnimationPreview();worldMenuOpen=false;}
            if(HButton("World systems",0)){showEcology=true;characterWindowOpen=false;worldMenuOpen=false;}
            if(HButton("Incident history",0)){incidentOpen=true;worldMenuOpen=false;}
            // The camera view jumps also switch off following, so the camera does not go on
            // tracking a survivor after the jump.
            if(HButton("Island overview",0)){Overview();following=false;worldMenuOpen=false;}
            if(HButton("Coast",0)){CoastView();following=false;worldMenuOpen=false;}
            if(HButton("Forest",0)){ForestView();following=false;worldMenuOpen=false;}
            if(active.resolved=="Ruined city"&&HButton("Ruins",0)){RuinsView();following=false;worldMenuOpen=false;}
            if(HButton(Fullscreen?"Windowed · F11":"Full screen · F11",0)){SetFullscreen(!Fullscreen);worldMenuOpen=false;}
            GUILayout.EndArea();
        }
        void DrawRoster()
        {
            // While the drawer is closed, only a 12-pixel edge tab is drawn. textEntryActive is
            // cleared here because the search field is not drawn and cannot hold focus.
            if(!peopleOpen){textEntryActive=false;GUI.Box(new Rect(0,hudHeight+16,12,104),"›",hudButton);return;}
            GUILayout.BeginArea(DrawerRect,panel);
            GUILayout.BeginHorizontal();
            // Mode 8 lists structures; other modes list survivors. With a region filter the count
            // reads "in region / total", for example "Survivors · 3 / 12".
            GUILayout.Label(rosterMode==8?"Structures · "+RegionalStructures().Count:"Survivors · "+(RegionFilterActive?survivors.state.people.Count(p=>RegionIncludes(p.position))+" / ":"")+survivors.state.people.Count,heading);
            if(GUILayout.Button(rosterPinned?"Unpin":"Pin",hudButton,GUILayout.Width(60))) rosterPinned=!rosterPinned;
            if(GUILayout.Button("×",hudButton,GUILayout.Width(34))){peopleOpen=false;rosterPinned=false;}
            GUILayout.EndHorizontal();
            if(GUILayout.Button("View: "+SurvivorRoster.Modes[rosterMode]+"  ▾",hudButton)) rosterModeOpen=!rosterModeOpen;
            // Picking a mode closes the choice list and resets the scroll to the top, since the
            // new list has different length and content.
            if(rosterModeOpen) foreach(var choice in SurvivorRoster.Modes.Select((name,index)=>new{name,index})) if(GUILayout.Button(choice.name,choice.index==rosterMode?hudActive:hudButton)){rosterMode=choice.index;rosterModeOpen=false;rosterScroll=Vector2.zero;}
            if(RegionFilterActive){
                Small("REGION FILTER ACTIVE · live results");
                if(HButton("Reset region · show whole island",0))ResetSidebarRegion();
            }
            // The field is given a control name so focus can be checked by name. textEntryActive
            // is true only while this search field holds keyboard focus.
            GUI.SetNextControlName("survivor-search"); rosterSearch=GUILayout.TextField(rosterSearch,input); textEntryActive=GUI.GetNameOfFocusedControl()=="survivor-search"; Small(rosterMode==8?"Search structure, item, owner or condition":"Search name, gender, age, job or activity");
            if(rosterMode==5) Small("Formal alliances only. Trust and family ties do not automatically create an alliance.");
            rosterScroll=GUILayout.BeginScrollView(rosterScroll);
            if(rosterMode==8){
                // The structure view returns early, so it closes the scroll view and area itself
                // to keep every Begin matched by an End.
                DrawStructureRoster(); GUILayout.EndScrollView(); GUILayout.EndArea(); return;
            }
            var rosterGroups=SurvivorRoster.Groups(survivors,rosterMode,rosterSearch,p=>RegionIncludes(p.position),RegionIncludesCamp);
            if(rosterGroups.Count==0) Small(survivors.state.people.Count==0?"The island is empty. Use Add stranding when ready.":"No matching survivors.");
            foreach(var group in rosterGroups){
                // The fold key joins the mode number and group key, so mode 7 with "camp-4" gives
                // "7camp-4". A group with no stored entry starts open.
                bool parentFolderOpen=rosterFolders.TryGetValue(rosterMode+group.key,out bool storedFolderOpen)?storedFolderOpen:true;
                // Mode 0 is drawn as a flat list with no group headers, extra buttons or
                // indentation.
                if(rosterMode!=0){
                    GUILayout.Space(12);
                    if(RosterGroupHeader(group.key,group.name,group.people.Count,parentFolderOpen)){parentFolderOpen=!parentFolderOpen;rosterFolders[rosterMode+group.key]=parentFolderOpen;}
                    // The camp id is the text after the five-character "camp-" prefix, so
                    // "camp-12" selects structure 12. The button is drawn first, and the selection
                    // happens only if that text parses as a number.
                    if(rosterMode==7&&group.key.StartsWith("camp-")&&HButton("Inspect site · structures and supplies",0)&&int.TryParse(group.key.Substring(5),out int campId))SelectStructure(campId);
                    // The pact is looked up through the first person in the group. A null result
                    // leaves the click without effect.
                    if(rosterMode==5&&group.key.StartsWith("alliance-")&&HButton("Pact details · hierarchy and titles",0)){var pact=survivors.AllianceOf(group.people[0].id);if(pact!=null)OpenPactDetails(pact.id);}
                }
                // A horizontal group with 12 pixels of leading space indents the group's rows
                // under its header.
                if(rosterMode!=0){GUILayout.BeginHorizontal();GUILayout.Space(12);GUILayout.BeginVertical();}
                if(parentFolderOpen)foreach(var person in group.people){
                    // Each row gets its own copy of rowStyle, so the highlight for the selected
                    // person does not change the shared style.
                    var style=new GUIStyle(rowStyle);if(person.id==selectedPerson){style.normal.background=selectedTex;style.normal.textColor=selected.normal.textColor;}
                    if(GUILayout.Button(SurvivorRoster.Row(person,rosterMode==6),style))SelectPerson(person.id);
                }
                if(rosterMode!=0){GUILayout.EndVertical();GUILayout.EndHorizontal();}
            }
            GUILayout.EndScrollView(); GUILayout.EndArea();
        }
        /// <summary>
        /// Fold state is keyed by selected person and section name, for example "42/Personality",
        /// so each person keeps their own open sections. initiallyOpen applies until the header is
        /// first clicked. The returned value already includes a toggle made in this same pass.
        /// </summary>
        bool Section(string name,bool initiallyOpen=false)
        {
            string key=selectedPerson+"/"+name;bool open=categories.TryGetValue(key,out bool storedOpen)?storedOpen:initiallyOpen;
            if(GUILayout.Button((open?"▾ ":"▸ ")+name,foldStyle)){open=!open;categories[key]=open;}return open;
        }

        void DrawProfileWindow(int windowId){
            // A selected structure takes precedence over the selected person. If neither is
            // present, the window closes itself and draws nothing.
            var structure=selectedStructure>0?survivors.Structure(selectedStructure):null;
            Person selectedProfilePerson=SelectedPerson;
            if(structure==null&&selectedProfilePerson==null){characterWindowOpen=false;return;}
            string title=structure?.name??selectedProfilePerson.name;
            // Collapsed, the window shows only its title. A left double-click restores it through
            // NameTabClick and consumes the event, and the top 32 pixels remain draggable.
            if(characterCollapsed){
                float width=CharacterDisplayRect.width;
                GUI.Label(new Rect(10,5,width-20,24),new GUIContent(title,"Drag to move · double-click to restore"),new GUIStyle(heading){fontSize=16,wordWrap=false});
                if(Event.current.type==EventType.MouseDown&&Event.current.button==0&&Event.current.clickCount==2){NameTabClick(Event.current.clickCount);Event.current.Use();}
                GUI.DragWindow(new Rect(0,0,width,32));
                return;
            }
            GUI.Label(new Rect(14,7,characterRect.width-(characterCollapsed?94:220),28),title,new GUIStyle(heading){fontSize=16,wordWrap=false});
            if(structure==null&&!characterCollapsed){
                // The four header icons appear only for people and sit 35 pixels apart, counting
                // in from the right edge.
                HeaderIcon(new Rect(characterRect.width-216,4,33,32),"Thought log",1);
                HeaderIcon(new Rect(characterRect.width-181,4,33,32),"Personal journal",2);
                HeaderIcon(new Rect(characterRect.width-146,4,33,32),"Conversations",3);
                HeaderIcon(new Rect(characterRect.width-111,4,33,32),"Carried inventory",4);
            }
            if(GUI.Button(new Rect(characterRect.width-72,5,30,30),characterCollapsed?"+":"–",hudButton))SetWindowCollapsed(!characterCollapsed);
            if(GUI.Button(new Rect(characterRect.width-38,5,30,30),"×",hudButton))characterWindowOpen=false;
            if(!characterCollapsed){
                // personTextScope is raised only while the content is drawn and is lowered again
                // after both branches.
                personTextScope=true;
                if(structure!=null){
                    GUILayout.BeginArea(new Rect(12,46,characterRect.width-24,characterRect.height-56));
                    profileScroll=GUILayout.BeginScrollView(profileScroll);
                    DrawStructureContent(structure);
                    GUILayout.EndScrollView();
                    GUILayout.EndArea();
                }else{
                string bio=DemographicText(selectedProfilePerson);
                // The top block is the bio height plus 80, clamped to 156..330. A 40-pixel bio
                // gives 120, raised to 156; a 300-pixel bio gives 380, cut to 330.
                float topHeight=Mathf.Min(330,Mathf.Max(156,small.CalcHeight(new GUIContent(bio),characterRect.width-66)+80));
                GUILayout.BeginArea(new Rect(12,43,characterRect.width-24,topHeight));
                Small(survivors.Fate(selectedProfilePerson.id));
                Small(bio);
                GUILayout.BeginHorizontal();
                // The camera buttons are enabled only when the person's fate is "On island".
                GUI.enabled=survivors.Fate(selectedProfilePerson.id)=="On island";
                if(HButton("Move camera",0))PersonCamera(false);
                // When this person is already followed the button stops following; otherwise
                // PersonCamera(true) starts it. The lock button next to it toggles the same way.
                if(HButton(following&&followedPerson==selectedProfilePerson.id?"Stop following":"Follow",0)){if(following&&followedPerson==selectedProfilePerson.id)following=false;else PersonCamera(true);}
                if(HButton(cameraLocked&&cameraLockedPerson==selectedProfilePerson.id?"Unlock camera":"Lock camera",0)){if(cameraLocked&&cameraLockedPerson==selectedProfilePerson.id)cameraLocked=false;else LockPersonCamera();}
                GUI.enabled=true;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
                // The scrolling area starts right below the top block and fills the remaining
                // height, with at least 80 pixels.
                GUILayout.BeginArea(new Rect(12,43+topHeight,characterRect.width-24,Mathf.Max(80,characterRect.height-53-topHeight)));
                profileScroll=GUILayout.BeginScrollView(profileScroll);
                DrawDedicatedContent(selectedProfilePerson);
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                }
                personTextScope=false;
            }
            // The drag strip leaves out the right-hand 220 pixels, where the icons and buttons
            // sit, so clicks there reach those controls.
            GUI.DragWindow(new Rect(0,0,characterRect.width-(characterCollapsed?78:220),40));
        }
        /// <summary>
        /// currentObservation is true only when the person is in the current people list. The
        /// health and possessions sections show placeholder text instead of live values when it is
        /// false.
        /// </summary>
        void DrawProfileCategories(Person p){
            if(Section("Plans: now, next, overall",true))DrawHorizon(p);
            if(Section("Daily living routines"))Small(survivors.RoutineSummary(p));
            if(Section("Ideas and experiments"))DrawIdeas(p);
            bool currentObservation=survivors.state.people.Any(q=>q.id==p.id);
            if(Section("Health and needs")){
                if(currentObservation){
                    Small($"Health {p.health:0} · hydration {p.hydration:0} · nutrition {p.nutrition:0} · energy {p.energy:0} / 100");
                    foreach(var c in p.conditions)Small($"{c.key}: {c.value:0}");
                }else Small("No current island health observations.");
            }
            if(Section("Current activity",true)){Label(p.activity);Small(p.reason);}
            // Up to seven considered actions are listed. Factor values use the "+0.0;-0.0;0"
            // format, so 1.2 shows "+1.2", -0.4 shows "-0.4" and zero shows "0".
            if(Section("Decision comparisons")){foreach(var a in p.consideredActions.Take(7)){Label((a.selected?"Chosen: ":"")+a.title+" · "+a.score.ToString("0.0"));Small(a.reason);Small(string.Join(" · ",a.factors.Select(f=>f.key+" "+f.value.ToString("+0.0;-0.0;0"))));}
            // Still inside the comparisons section, this lists up to 15 recorded decisions with
            // their hour.
            foreach(var d in p.decisions.Take(15)) Small($"Hour {d.hour} · {d.text}");}
            if(Section("Profession, education and experience"))
            { Small($"{p.career} · {p.careerSpecialty}\nPrevious: {p.previousCareer} / {p.previousSpecialty}\n{p.education} · {p.experienceYears} career years"); foreach(var q in p.qualifications)Small(q); foreach(var exp in p.practicalExperience)Small($"{exp.skill} · {exp.years} years · {exp.context}");Small("Hobbies: "+string.Join(", ",p.hobbies));}
            // The caregiver button is drawn only for a positive caregiver id. Its name uses a
            // null-conditional lookup, so an unknown id shows an empty name.
            if(Section("Age, development and care")){DevelopmentProfile dp=p.development;Small($"Age band {dp.ageBand} · mobility {dp.mobility:0.00}×\nInjury vulnerability {dp.injuryVulnerability:0.0}× · illness vulnerability {dp.illnessVulnerability:0.0}×\nPlanning horizon {dp.planningHours:0} h\nEmotional regulation {dp.emotionRegulation:0} · risk bias {dp.recklessness:0}\nSupport dependence {dp.adultDependence:0} · separation distress {dp.separationDistress:0}\n{dp.familyContext}");if(dp.temporaryCaregiver>0&&HButton("Caregiver: "+survivors.Find(dp.temporaryCaregiver)?.name,0))SelectPerson(dp.temporaryCaregiver);}
            if(Section("Cognitive health")){var ch=p.cognitiveHealth;Small($"{ch.condition} · {ch.stage}\nRecall {ch.recall} · orientation {ch.orientation}\nPlanning function {ch.executiveFunction} · communication {ch.communication}\nInsight {ch.insight} · support need {ch.supportNeed}");}
            if(Section("Religion and worldview")){var faith=p.faith;Small($"{faith.tradition} · {faith.denomination}\nImportance {faith.importance:0} · observance {faith.observance:0}\nEmergency flexibility {faith.emergencyFlexibility:0}\n{faith.practice} · {faith.diet}\n{faith.meaning}\nGrief practice: {faith.griefPractice}");}
            // Each trait group is an array whose first element is the heading and whose remaining
            // elements are trait names passed to p.Trait.
            if(Section("Personality")) foreach(var g in ProfileCatalog.TraitGroups){Label(g[0]);for(int i=1;i<g.Length;i++)Small($"{g[i]}: {p.Trait(g[i]):0}");}
            if(Section("Practical skills"))foreach(var skill in p.skills)Small($"{skill.key}: {skill.value:0}");
            if(Section("Personal values and motivations")){Small("Weights are independent, 0–100. Scores describe this person's priorities, not success probabilities.");foreach(var value in p.values.weights)Small($"{value.key}: {value.value:0}");foreach(var motive in p.motivations){Label(motive.text);Small($"Intensity {motive.intensity:0} · {motive.source}");if(motive.targetPerson>0&&HButton("View "+survivors.Find(motive.targetPerson)?.name,0))SelectPerson(motive.targetPerson);}}
            // The route estimate appears only once the theory is analyzed; routeProgress is a
            // fraction, so 0.4 shows "40% travelled". Each report offers a button to select its
            // source person.
            if(Section("Location and route beliefs",true)){LocationTheory loc=p.locationTheory;if(loc==null||!loc.initialized)Small("No retained location reasoning.");else{Small(loc.summary);Small(loc.evidence);Small($"Confidence {loc.confidence:0} / 100 · directional confidence {loc.orientationConfidence:0} / 100");if(loc.analyzed)Small($"Unverified route estimate: {loc.routeProgress*100f:0}% travelled\nDeparture city roughly {loc.departureKm:0} km away · destination city {loc.destinationKm:0} km\nUncertainty about {loc.uncertaintyKm:0} km. These are not distances to the nearest coastline.");foreach(var report in loc.reports){if(HButton("Theory from "+survivors.Find(report.source)?.name,0))SelectPerson(report.source);Small(report.claim+"\n"+report.response+" · confidence "+report.confidence.ToString("0"));}}}
            if(Section("Goals, expectations and assumptions")){foreach(var goal in p.goals){Label(goal.text);Small($"Priority {goal.priority:0.0} · {goal.status}\n{goal.reason}");}Small("Beliefs are the person's assumptions, not world facts.");foreach(var b in p.beliefs)Small($"{b.text} · confidence {b.confidence:0}\n{b.evidence} · updated hour {b.updatedHour}");}
            // A copy of the relationship list is iterated, and entries whose other person cannot
            // be found are skipped. The label prefers the family tie, then the care role, then
            // "Acquaintance".
            if(Section("Relationships and family")){if(HButton("Open relationship web",0))OpenRelationshipWeb(p.id);if(p.relationships.Count==0)Small("No recorded relationships.");foreach(var r in p.relationships.ToArray()){var other=survivors.Find(r.other);if(other!=null){string t=!string.IsNullOrEmpty(r.family)?r.family:(!string.IsNullOrEmpty(r.careRole)?r.careRole:"Acquaintance");if(GUILayout.Button(other.name+" · "+t+"\n"+survivors.Fate(other.id),rowStyle))SelectPerson(other.id);Small("Standing: "+survivors.SocialStanding(p,other)+" · "+survivors.CooperationStanding(p,other)+"\nTheir view: "+survivors.SocialStanding(other,p)+"\nActual help given "+r.helpGiven+" · received "+r.helpReceived);Small($"Trust {r.trust:0} · friendship {r.friendship:0} · resentment {r.resentment:0}\nGratitude {r.gratitude:0} · rivalry {r.rivalry:0} · last seen hour {r.lastSeenHour}");}}foreach(var loss in p.losses)Small(loss.relationship+": "+loss.name+" · "+loss.fate);}
            // Food confidence and disclosure confidence are stored as fractions and multiplied by
            // 100 for display, so 0.75 shows "75%".
            if(Section("Knowledge and information sharing")){foreach(var k in p.known)Small(k);foreach(var site in p.siteMemories)Small($"Site {site.id} · food {site.foodSeen:0.0} kg seen, confidence {site.foodConfidence*100:0}% · {(site.waterSeen?"water reported":"no water knowledge")}");foreach(var d in p.disclosures){Label(d.outcome+" · "+d.topic);Small("Hour "+d.hour+" · "+survivors.Find(d.other)?.name+"\n"+d.text+"\n"+d.reason+"\nObservation hour "+d.observedHour+" · confidence "+(d.confidence*100).ToString("0")+"%");}}
            // Only food portions with weight above zero and water portions with volume above zero
            // that this person owns are listed.
            if(Section("Possessions and camp")){if(currentObservation){Small($"Food {survivors.Food(p):0.00} kg · water {survivors.Water(p):0.00} L · wood {p.wood:0.0} kg\nShelter {(p.shelter?"built":"none")} · quality {p.shelterQuality:0.00}\nFire {(p.fire?"lit":"out")} · attempts {p.fireTries}\nRescue signal {(p.signal?"placed":"none")} · raft material tests {p.raft}\nNotebook {(p.hasNotebook?"yes":"no")}");foreach(var portion in ecology.state.food.Where(f=>f.ownerId==p.id&&f.kg>0))Small($"{portion.species} · {portion.kg:0.00} kg · {portion.storage} / {portion.preparation}{(portion.spoiled?" · spoiled":"")}");foreach(var water in ecology.state.water.Where(f=>f.ownerId==p.id&&f.litres>0))Small($"{water.source} · {water.litres:0.00} L · {water.process}");}else Small("No current island inventory observations.");}
        }
        void DrawIncidents(float w,float h){
            // The panel is 700 pixels wide and centred on the screen, filling the height below the
            // top bar.
            GUILayout.BeginArea(new Rect(w/2-350,hudHeight+18,700,h-hudHeight-56),panel);
            GUILayout.BeginHorizontal();GUILayout.Label("Incident history",heading);if(HButton("×",38))incidentOpen=false;GUILayout.EndHorizontal();
            incidentScroll=GUILayout.BeginScrollView(incidentScroll);
            foreach(var incident in survivors.state.incidents){Label(incident.transport+" · group "+incident.id);Small(string.IsNullOrEmpty(incident.impactType)?"Earlier shore arrival":incident.impactType);
                // The site button appears only when wreckSite indexes an existing cell. The target
                // height comes from the terrain generator at that cell's x and z.
                if(incident.wreckSite>=0&&incident.wreckSite<ecology.state.cells.Count&&HButton("Show incident site",0)){incidentOpen=false;var cell=ecology.state.cells[incident.wreckSite];LocateNotable(new Vector3(cell.x,world.generator.Height(cell.x,cell.z),cell.z));}
                // "Aboard" is passengers plus crew, shown against capacity, for example 180 / 200.
                Small($"{incident.origin.city} → {incident.destination.city}\n{incident.passengers+incident.crew} / {incident.capacity} aboard · {incident.crew} crew\n{incident.survivors} reached island · {incident.deaths} confirmed dead · {incident.missing} missing");
                // Clicking a manifest entry closes the panel and selects the linked survivor.
                foreach(var entry in incident.manifest) if(GUILayout.Button(entry.name+" · "+entry.age+" yr · "+entry.fate,hudButton)){incidentOpen=false;SelectPerson(entry.survivorId);}}
            if(survivors.state.incidents.Count==0)Small("No incidents have been added.");
            GUILayout.EndScrollView(); GUILayout.EndArea();
        }
        void CleanHudGUI(float w,float h)
        {
            // The top bar is drawn disabled while a notable popup or the relationship web is open,
            // then GUI.enabled is reset for the rest of the pass.
            HudStyles();viewportW=w;viewportH=h; GUI.enabled=!notablePopupOpen&&!relationshipWebOpen; DrawTopBar(w); GUI.enabled=true;
            // Exclusive layers are tested in this order: notable popup, island log, pause,
            // relationship web, incidents. The first match draws alone and returns. Pausing hides
            // everything except the top bar.
            if(notablePopupOpen){DrawNotablePopup(w,h);return;}
            if(islandLogOpen){DrawIslandLog(w,h);return;}
            if(paused) return;
            // The relationship web still draws character windows and pact details, so profiles can
            // be opened from it.
            if(relationshipWebOpen){DrawRelationshipWeb(w,h);DrawCharacterWindows();DrawPactDetails();return;}
            if(incidentOpen){DrawIncidents(w,h);return;}
            // In the normal pass, panels drawn later appear over earlier ones, so the world menu
            // and minimap sit above the roster and windows.
            DrawRegionOverlay(); DrawRoster(); EcologyGUI(w,h);DrawCharacterWindows();DrawPactDetails();DrawWorldMenu(w,h); DrawMinimap();
            // The bottom strip shows the tooltip of the control under the pointer in this pass if
            // there is one. Otherwise it shows the status text, or a hint built from the current
            // key bindings.
            GUI.Box(new Rect(0,h-24,w,24),GUIContent.none,panel);GUI.Label(new Rect(14,h-23,w-28,24),!string.IsNullOrEmpty(GUI.tooltip)?GUI.tooltip:(string.IsNullOrEmpty(status)?"Move to the left edge for survivors · "+KeyLabel("pause")+" pauses time · "+KeyLabel("fullscreen")+" full screen":status),hudSmall);
        }

    }
}
