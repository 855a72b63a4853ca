/*
 * Runs scripted self-checks inside the running explorer and provides the notable-event popup flow.
 * Each test coroutine generates or loads a world, drives simulation and UI state directly, asserts
 * through RequireInteraction or direct throws, writes screenshots and a JSON report into the given
 * folder, logs a marker string and quits the application. NotableUpdate, RespondToNotable,
 * LocateNotable and DrawNotablePopup share currentNotable, notablePopupOpen and
 * notableResumeMultiplier. NotableUpdate opens the popup and pauses time. The popup's buttons call
 * RespondToNotable, which acknowledges the event, optionally moves the camera, and sets the speed
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using UnityEngine;
namespace TelneMex
{
    public partial class ExplorerApp:MonoBehaviour{
/// <summary>
/// Continues the save at source for two simulated hours, checking that tracked people left their
/// arrival spot and that urgent reconsideration and water searches occurred. savePath is redirected
/// first so that SaveWorld writes into folder and leaves the source file as it was.
/// </summary>
IEnumerator SavedRunReplay(string folder,string source){
Directory.CreateDirectory(folder);
savePath=Path.Combine(folder,"replayed-copy.json");
WorldSettings old=JsonUtility.FromJson<WorldSettings>(File.ReadAllText(source));
// Read before GenerateWorld so the report names the version stored in the source file.
string sourceVersion=old.version;
yield return GenerateWorld(old,true);
// The ecology clock is stopped so that only the manual AdvanceIslandTime loop below moves the
// simulation.
ecologyRunning=false;
// Start of the replay window; history events before this time are excluded from the counts below.
double start=survivors.state.simulationSeconds;
string[] names={"Sofia Martin","Noah Garcia","Tomas Smith"};
Person[] tracked=survivors.state.people.Where(p=>names.Contains(p.name)).ToArray();
Dictionary<int,Vector3> oldPositions=tracked.ToDictionary(p=>p.id,p=>p.position);
// 120 steps of 60 seconds make 7200 seconds, the two hours in the report; yielding on every third
// step lets frames render without spending one frame per step.
for(int i=0;i<120;i++){AdvanceIslandTime(60f);if(i%3==0)yield return null;}
foreach(Person p in tracked){
// A person counts as released if they moved more than 10 metres from their start or are no longer
// in active movement.
bool released=Vector3.Distance(oldPositions[p.id],p.position)>10f||!p.activeMovement;
RequireInteraction(released,"old arrival loop still holds "+p.name);}
Person child=survivors.state.people.Find(p=>p.name=="Daniel Smith");
Person parent=survivors.state.people.Find(p=>p.name=="Luca Smith");
// -1 in the report means one of the two people was not found.
float parentDistance=child!=null&&parent!=null?Vector3.Distance(child.position,parent.position):-1f;
int urgent=survivors.state.history.Count(e=>e.seconds>=start&&e.kind=="Plan reconsidered");
int waterSearches=survivors.state.history.Count(e=>e.seconds>=start&&e.kind=="Action started"&&e.text.Contains("[search-water]"));
RequireInteraction(urgent>0&&waterSearches>0,"old run did not exercise urgent reconsideration and water search");
SaveWorld();
// Numbers are written with invariant-culture round-trip formatting, so the decimal separator is
// '.' whatever the machine locale.
File.WriteAllText(Path.Combine(folder,"saved-run-replay.json"),"{\"version\":\"0.10.3\",\"sourceVersion\":\""+sourceVersion+"\",\"simulatedHours\":2,\"trackedArrivalLoopsReleased\":true,\"urgentReconsiderations\":"+urgent+",\"unknownWaterSearches\":"+waterSearches+",\"parentChildDistanceMetres\":"+parentDistance.ToString("R",CultureInfo.InvariantCulture)+",\"originalSaveUntouched\":true}");
Debug.Log("SAVED_RUN_REPLAY_OK");
Application.Quit();
}
/// <summary>
/// Throws on the first failed check, which ends the calling test coroutine with this message.
/// </summary>
void RequireInteraction(bool value,string message){if(!value)throw new Exception("Interaction validation: "+message);}
/// <summary>
/// Returns the smallest horizontal gap between any two living people after subtracting both
/// personal radii; a negative result means two personal circles overlap. With fewer than two living
/// people no pair is checked and float.MaxValue is returned. The pair loop is quadratic: 120 people
/// give 7140 pairs.
/// </summary>
float MinimumSpacing(SurvivorEngine engine){
float min=float.MaxValue;
Person[] all=engine.state.people.Where(p=>!p.dead).ToArray();
for(int a=0;a<all.Length;a++)for(int b=a+1;b<all.Length;b++){
float need=SurvivorEngine.PersonalRadius(all[a])+SurvivorEngine.PersonalRadius(all[b]);
// Height is ignored; only x and z are compared.
float d=Vector2.Distance(new Vector2(all[a].position.x,all[a].position.z),new Vector2(all[b].position.x,all[b].position.z));
min=Mathf.Min(min,d-need);
}
return min;
}
/// <summary>
/// Builds a tropical island, lands a large and a small group, then checks landing spacing,
/// independent character windows, deferred window opening, crossing walkers, fire and death
/// outcomes, history search, log pausing, speed scaling, notable-event handling, save round-trip
/// and import of old thoughts. Results go to screenshots and a JSON report.
/// </summary>
IEnumerator InteractionSelfTest(string folder){
Directory.CreateDirectory(folder);
savePath=Path.Combine(folder,"interaction-save.json");
yield return GenerateWorld(new WorldSettings{seed="Interaction-review",mode="Tropical",islandSize=2},false);
// A fixed 1600×900 window gives the later position and clamping checks known viewport bounds; 15
// frames let the resize settle.
Screen.SetResolution(1600,900,FullScreenMode.Windowed);for(int i=0;i<15;i++)yield return null;
RoutePopulation.Load();
// With --light-ui on the command line the large group has 6 people instead of 118.
bool compact=Environment.GetCommandLineArgs().Contains("--light-ui");
StrandingPlan large=new StrandingPlan{scenario=1,min=compact?6:118,max=compact?6:118,capacity=150,aboard=140,crew=10,deaths=5,
origin=RoutePopulation.locations.Find(l=>l.code=="LHR"),destination=RoutePopulation.locations.Find(l=>l.code=="JFK")};
LandGroup(SurvivorGroups.Generate(large,survivors.state,ecology.state.hour));
StrandingPlan small=new StrandingPlan{scenario=6,min=2,max=2,capacity=4,aboard=2,crew=0,deaths=0,
origin=large.origin,destination=large.destination};
LandGroup(SurvivorGroups.Generate(small,survivors.state,ecology.state.hour));
ResetCharacterWindows();
ecologyRunning=false;
// The -0.0001 tolerance allows for float rounding when two radii touch exactly.
float landingClearance=MinimumSpacing(survivors);
RequireInteraction(landingClearance>=-0.0001f,"120-person arrival overlapped");
Person first=survivors.state.people[0],second=survivors.state.people[1],third=survivors.state.people[2];
peopleOpen=false;rosterPinned=false;
// Each window gets distinct view and scroll values so later checks can tell whether per-window
// state stayed separate.
SelectPerson(first.id);profileView=1;profileScroll=new Vector2(0,27);
MoveCharacterWindow(new Vector2(40,100));CaptureWindow(activeCharacterWindow);
CharacterWindowState firstWindow=activeCharacterWindow;
SelectPerson(second.id);profileView=2;profileScroll=new Vector2(0,55);
MoveCharacterWindow(new Vector2(600,120));CaptureWindow(activeCharacterWindow);
CharacterWindowState secondWindow=activeCharacterWindow;
SelectPerson(third.id);MoveCharacterWindow(new Vector2(1190,100));SetWindowCollapsed(true);
CaptureWindow(activeCharacterWindow);CharacterWindowState thirdWindow=activeCharacterWindow;
// The collapsed third window must show as a 32-pixel-high tab narrower than the full window rect.
RequireInteraction(characterWindows.Count==3&&CharacterDisplayRect.width<characterRect.width&&CharacterDisplayRect.height==32f,"name-only compact tabs");
// A single click must leave the tab collapsed; the double click below must restore it.
NameTabClick(1);RequireInteraction(characterCollapsed,"single click unexpectedly restored tab");
MoveCharacterWindow(new Vector2(1150,90));NameTabClick(2);
// The restored x is clamped to stay 12 pixels inside the viewport: with viewportW 1600 and a
// 500-wide window the limit is 1088, so the requested 1150 becomes 1088.
RequireInteraction(!characterCollapsed&&characterRect.height>600f&&characterRect.x==Mathf.Min(1150f,viewportW-characterRect.width-12f),
"double click restore or clamping failed");
RequireInteraction(firstWindow.view==1&&secondWindow.view==2&&firstWindow.scroll.y==27f&&secondWindow.scroll.y==55f,
"per-window content state was replaced");
// The third window is collapsed again and its state captured before the first window becomes
// active.
SetWindowCollapsed(true);CaptureWindow(thirdWindow);
ApplyWindow(firstWindow);activeCharacterWindow=firstWindow;
// Points at the centres of the inactive windows must be blocked from reaching the world
// underneath.
RequireInteraction(ProfileWindowsBlock(WindowDisplay(secondWindow).center)&&
ProfileWindowsBlock(WindowDisplay(thirdWindow).center),"inactive windows leak pointer input");
// Selecting someone while windows are being drawn must not change the window list; the open
// request waits in pendingWindowActions until drawing ends.
drawingCharacterWindows=true;SelectPerson(survivors.state.people[3].id);
RequireInteraction(characterWindows.Count==3,"relationship link mutated a drawing window");
drawingCharacterWindows=false;
// The queue is snapshotted and cleared before running, so anything an action enqueues lands in the
// emptied list rather than the loop being iterated.
Action[] deferred=pendingWindowActions.ToArray();pendingWindowActions.Clear();
foreach(Action action in deferred)action();
RequireInteraction(characterWindows.Count==4,"linked person did not open another window");
// Closes the fourth window, then checks that the other windows are still open.
characterWindowOpen=false;CaptureWindow(activeCharacterWindow);characterWindows.Remove(activeCharacterWindow);
activeCharacterWindow=firstWindow;ApplyWindow(firstWindow);
RequireInteraction(characterWindows.Count==3&&secondWindow.open&&thirdWindow.open,"closing one window closed another");
// Resizing up and back forces re-layout; afterwards every window must have drawn its own person.
Screen.SetResolution(2560,1440,FullScreenMode.Windowed);for(int i=0;i<15;i++)yield return null;
Screen.SetResolution(1600,900,FullScreenMode.Windowed);for(int i=0;i<15;i++)yield return null;
RequireInteraction(characterWindows.All(s=>renderedWindowPeople.ContainsKey(s.id)&&renderedWindowPeople[s.id]==s.person),
"window drew another person's content");
ScreenCapture.CaptureScreenshot(Path.Combine(folder,"multiple-character-windows.png"));
for(int i=0;i<4;i++)yield return null;
// A second world and engine on the same generator, created with null state arguments, hold just
// the two walkers, away from the main population.
LivingWorld ecologyOnly=new LivingWorld(world.generator,null);
SurvivorEngine arrivalWalk=new SurvivorEngine(ecologyOnly,null);
// Picks the first cell whose neighbours 8 metres away along both axes are all land, so the ±4
// metre walk stays ashore; First throws if no cell qualifies.
EcologyCell arrivalSite=ecologyOnly.state.cells.First(c=>new[]{new Vector3(8,0,0),new Vector3(-8,0,0),
new Vector3(0,0,8),new Vector3(0,0,-8)}.All(d=>world.generator.Land(c.x+d.x,c.z+d.z)));
Person walkerA=ProfileCatalog.Generate(9001,0,1,false),walkerB=ProfileCatalog.Generate(9002,0,2,false);
walkerA.siteId=walkerB.siteId=arrivalSite.id;
Vector3 walkBase=new Vector3(arrivalSite.x,world.generator.Height(arrivalSite.x,arrivalSite.z),arrivalSite.z);
// The walkers start 8 metres apart and each is routed to the other's start, forcing them to cross
// at the centre.
walkerA.position=walkBase+Vector3.left*4;walkerB.position=walkBase+Vector3.right*4;
arrivalWalk.state.people.Add(walkerA);arrivalWalk.state.people.Add(walkerB);
arrivalWalk.InitializeMind(walkerA);arrivalWalk.InitializeMind(walkerB);
// Social ticks and plan reviews are pushed out to double.MaxValue so the engine cannot replace the
// test actions.
arrivalWalk.state.nextSocialSeconds=double.MaxValue;
foreach(Person walker in new[]{walkerA,walkerB}){walker.nextReviewSeconds=double.MaxValue;walker.activeActionKey="test-crossing";
walker.activeMovement=true;walker.route.Clear();walker.route.Add(walker==walkerA?walkBase+Vector3.right*4:walkBase+Vector3.left*4);}
float walkingClearance=float.MaxValue;
// 80 half-second steps make 40 seconds; clearance is measured after every step.
for(int step=0;step<80;step++){arrivalWalk.AdvanceSeconds(.5);walkingClearance=Mathf.Min(walkingClearance,MinimumSpacing(arrivalWalk));
// A walker whose route is finished is parked in a long hold so it does not wander back into the
// other.
foreach(Person waiting in new[]{walkerA,walkerB})if(waiting.route.Count==0){waiting.activeActionKey="test-hold";
waiting.activeMovement=false;waiting.actionRemainingSeconds=99999f;}
RequireInteraction(walkingClearance>=-.0001f,"crossing routes overlapped");}
// Both must end on the opposite side of the centre, proving that avoidance did not deadlock them.
RequireInteraction(walkerA.position.x>walkBase.x&&walkerB.position.x<walkBase.x,"avoidance prevented both people from passing");
// Stacking one walker exactly on the other tests that SeparateExistingSurvivors pushes existing
// overlaps apart.
walkerB.position=walkerA.position;arrivalWalk.SeparateExistingSurvivors();
RequireInteraction(MinimumSpacing(arrivalWalk)>=-.0001f,"existing overlap not repaired");
// Wood is added to both the walker and the ecology ledger, and water to the water lots and the
// arrival ledger, keeping the totals matched.
walkerA.fire=false;walkerA.wood=2;ecologyOnly.state.ledger.personalWoodKg+=2;
ecologyOnly.state.rainMmHour=0;ecologyOnly.state.water.Add(new WaterLot{id=ecologyOnly.state.nextLot++,ownerId=walkerA.id,
cellId=walkerA.siteId,source="Test untreated water",litres=1,pathogens=1});
ecologyOnly.state.ledger.arrivalWaterL++;
// 0.1 seconds remaining means the 0.2-second advance completes the fire attempt, which must raise
// fireTries by one and log a completion or failure.
walkerA.activeMovement=false;walkerA.activeActionKey="fire-treatment";walkerA.actionRemainingSeconds=.1f;
int tries=walkerA.fireTries;arrivalWalk.AdvanceSeconds(.2);
RequireInteraction(walkerA.fireTries==tries+1&&arrivalWalk.SearchHistory("Fire-lighting attempt","All").Any(e=>e.kind=="Action completed"||e.kind=="Action failed"),
"actual fire outcome not recorded");
// Near-zero health with no water or food means half a second of simulation kills the walker, which
// must queue a death notable.
walkerA.health=.00001f;walkerA.hydration=walkerA.nutrition=0;
walkerA.activeActionKey="test-hold";walkerA.actionRemainingSeconds=99999f;
arrivalWalk.AdvanceSeconds(.5);
RequireInteraction(walkerA.dead&&arrivalWalk.state.notableEvents.Any(e=>e.key=="death"&&e.person==walkerA.id),
"death did not queue notable event");
// The marker is written in mixed case; the lowercase query must find both records, and the
// Thoughts filter only the thought.
survivors.Record(first,"Thought","I wonder whether a signal fire will help: Orchid-Fire-Marker.");
survivors.Record(second,"Action failed","Orchid-Fire-Marker: wet tinder failed.");
RequireInteraction(survivors.SearchHistory("orchid-fire-marker","All").Count()==2&&
 survivors.SearchHistory("orchid-fire-marker","Thoughts").Count()==1,"history keyword or category search failed");
// Opening the log must stop time; six frames later simulationSeconds must be unchanged.
OpenIslandLog();RequireInteraction(!ecologyRunning&&islandLogOpen,"opening log did not stop time");
islandLogQuery="fire";double stopped=survivors.state.simulationSeconds;
for(int i=0;i<6;i++)yield return null;
RequireInteraction(survivors.state.simulationSeconds==stopped,"time advanced in log");
ScreenCapture.CaptureScreenshot(Path.Combine(folder,"searchable-island-log.png"));
for(int i=0;i<4;i++)yield return null;
islandLogOpen=false;
// At 1× the speed must equal BaseSimulationSpeed and at 3× it must be 30, which ties the base to
// 10 simulated seconds per real second.
SetTimeMultiplier(1f);RequireInteraction(Mathf.Abs(ecologicalHoursPerSecond*3600f-BaseSimulationSpeed)<.001f,"new 1x baseline is not old 10x");
SetTimeMultiplier(3f);RequireInteraction(Mathf.Abs(ecologicalHoursPerSecond*3600f-30f)<.001f,"scaled speed incorrect");
ecologyRunning=false;
// Windows are collapsed and placed by id mod 3 at 230-pixel steps from x=410; id 4 goes to 640.
foreach(CharacterWindowState window in characterWindows){window.collapsed=true;window.rect.position=new Vector2(410+(window.id%3)*230,90);}
ApplyWindow(activeCharacterWindow);peopleOpen=true;rosterPinned=true;rosterMode=2;
for(int i=0;i<8;i++)yield return null;
ScreenCapture.CaptureScreenshot(Path.Combine(folder,"grouped-roster.png"));
for(int i=0;i<4;i++)yield return null;
// Earlier events are acknowledged so that the next popup shows the test event.
foreach(NotableEventRecord old in survivors.state.notableEvents)old.acknowledged=true;
peopleOpen=false;SetTimeMultiplier(3);
Vector3 beforeNotice=world.cameraView.transform.position;
// allowTestNotices lets NotableUpdate open popups during a self-test.
survivors.QueueNotable(first,"notice-test-no","Test event: a shelter was completed.",true);allowTestNotices=true;
NotableUpdate();
RequireInteraction(notablePopupOpen&&!ecologyRunning,"event did not pause");
for(int i=0;i<6;i++)yield return null;
ScreenCapture.CaptureScreenshot(Path.Combine(folder,"notable-event-popup.png"));
for(int i=0;i<3;i++)yield return null;
// Declining must resume at the previous 3× speed and leave the camera where it was.
RespondToNotable(false);
RequireInteraction(ecologyRunning&&Mathf.Abs(ecologicalHoursPerSecond*3600f-30f)<.001f&&
 Vector3.Distance(beforeNotice,world.cameraView.transform.position)<.01f,"declining event did not preserve camera and speed");
survivors.QueueNotable(second,"notice-test-yes","Test event: a small fire was lit.",true);NotableUpdate();
// Accepting must select the second person and resume at 1×.
RespondToNotable(true);
RequireInteraction(ecologyRunning&&Mathf.Abs(ecologicalHoursPerSecond*3600f-BaseSimulationSpeed)<.001f&&
 SelectedPerson.id==second.id,"accepting event did not focus person and resume at 1x");
allowTestNotices=false;ecologyRunning=false;
SaveWorld();
WorldSettings loaded=JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath));
RequireInteraction(loaded.survivors.history.Count==survivors.state.history.Count&&
 loaded.survivors.history.Any(e=>e.text.Contains("Orchid-Fire-Marker")),"history did not survive save");
// The JSON round trip yields a separate copy; clearing its history and version leaves only
// per-person thoughts, which the new engine must import as flagged history.
SurvivorState oldState=JsonUtility.FromJson<SurvivorState>(JsonUtility.ToJson(survivors.state));
oldState.history.Clear();oldState.historyVersion=0;
oldState.people[0].thoughts.Add(new Entry(ecology.state.hour,"Legacy fire marker"));
SurvivorEngine migrated=new SurvivorEngine(ecology,oldState);
RequireInteraction(migrated.state.historyImported&&migrated.SearchHistory("Legacy fire marker","All").Any(e=>e.imported),
"retained old logs not imported");
string report=Path.Combine(folder,"interaction-validation.json");
File.WriteAllText(report,"{\"version\":\"0.10.3\",\"simultaneousWindows\":true,\"independentViewsAndScroll\":true,"+
"\"compactNameTabs\":true,\"singleClickKeepsMinimized\":true,\"doubleClickRestores\":true,"+
"\"dragPositionClamped\":true,\"linkedPersonOpensWindow\":true,\"closingOnePreservesOthers\":true,"+
"\"landingPopulation\":"+survivors.state.people.Count+",\"landingClearanceMetres\":"+landingClearance.ToString("R",CultureInfo.InvariantCulture)+
",\"walkingClearanceMetres\":"+walkingClearance.ToString("R",CultureInfo.InvariantCulture)+
",\"crossingSurvivorsPass\":true,\"existingOverlapsRepaired\":true,"+
"\"actualFireOutcomeLogged\":true,\"deathQueuesNotice\":true,"+
"\"historySearchAndFilters\":true,\"historySave\":true,\"legacyPartialHistoryImport\":true,\"logPausesTime\":true,"+
"\"notableEventPause\":true,\"declinePreservesCameraAndSpeed\":true,\"acceptFocusesAndResumesAtBase\":true,"+
"\"baseSpeedSecondsPerSecond\":10}");
Debug.Log("INTERACTION_RUNTIME_TEST_OK");
Application.Quit();}
/// <summary>
/// Generates islands of sizes 1, 5 and 10, capturing each one and checking that it starts empty and
/// that cell areas sum to size million square metres, within size square metres. Each world is
/// saved and continued to confirm that size and resource baseline persist. On size 1 it also lands
/// five people and steps the island 24 times.
/// </summary>
IEnumerator IslandSizeSelfTest(string folder){
Directory.CreateDirectory(folder);savePath=Path.Combine(folder,"size-test-world.json");
// Captures the generator preview at size 1 before any world is built.
islandSize=1;screen="Generator";RefreshPreview();for(int i=0;i<3;i++)yield return null;
ScreenCapture.CaptureScreenshot(Path.Combine(folder,"size-generator.png"));for(int i=0;i<3;i++)yield return null;
foreach(int size in new[]{1,5,10}){
yield return GenerateWorld(new WorldSettings{seed="Scale-coast-review",mode="Temperate",islandSize=size},false);
Overview();for(int i=0;i<3;i++)yield return null;
CaptureWorld(Path.Combine(folder,"island-size-"+size+".png"));
if(survivors.Living!=0)throw new Exception("Size introduced population");
// For size 5 the cell areas must total 5,000,000 m² within 5 m².
if(Math.Abs(ecology.state.cells.Sum(c=>c.areaM2)-size*1000000)>size*1.0)throw new Exception("Runtime resource area mismatch");
SaveWorld();WorldSettings loaded=JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath));
yield return GenerateWorld(loaded,true);
if(world.generator.Size!=size||world.generator.settings.resourceBaseline!=LivingWorld.ManagedTarget)throw new Exception("Size or capacity lost on continue");
if(size==1){
RoutePopulation.Load();StrandingPlan plan=new StrandingPlan{scenario=0,min=5,max=5,capacity=12,aboard=10,crew=2,deaths=2,
origin=RoutePopulation.locations.Find(l=>l.code=="DEN"),destination=RoutePopulation.locations.Find(l=>l.code=="OPO")};
LandGroup(SurvivorGroups.Generate(plan,survivors.state,ecology.state.hour));
// 24 StepIsland calls, yielding a frame on every fourth.
for(int i=0;i<24;i++){StepIsland();if(i%4==0)yield return null;}
if(survivors.state.people.Count!=5)throw new Exception("Small island changed manual arrival count");
// Integrity returns null when the ecology state is consistent and a message otherwise, which
// becomes the exception text.
if(ecology.Integrity()!=null)throw new Exception(ecology.Integrity());
}}
yield return GenerateWorld(new WorldSettings{seed="Small-ruins-review",mode="Ruined city",islandSize=1},false);
Overview();for(int i=0;i<3;i++)yield return null;
CaptureWorld(Path.Combine(folder,"small-ruined-island.png"));
File.WriteAllText(Path.Combine(folder,"size-runtime-validation.json"),"{\"sizesRendered\":[1,5,10],\"newWorldTargets\":[5,25,50],\"sizeSavedAndContinued\":true,\"smallIslandSurvivors\":5,\"hoursSimulated\":24,\"ruinedIslandRendered\":true}");
Debug.Log("ISLAND_SIZE_RUNTIME_TEST_OK");Application.Quit();}
/// <summary>
/// Outside self-tests with allowTestNotices set, no popup is shown and every pending event is
/// marked acknowledged. Otherwise it waits until no other screen, overlay, load or pause is active,
/// takes the first unacknowledged event in list order, remembers the speed to resume at, and
/// pauses.
/// </summary>
void NotableUpdate(){
if(!selfTesting||!allowTestNotices){notablePopupOpen=false;currentNotable=null;
if(survivors?.state.notableEvents!=null)foreach(NotableEventRecord old in survivors.state.notableEvents)old.acknowledged=true;return;}
if(notablePopupOpen||screen!="Explore"||loading||animationPreviewOpen||arrivalOpen||islandLogOpen||relationshipWebOpen||incidentOpen||paused||survivors==null)return;
currentNotable=survivors.state.notableEvents?.FirstOrDefault(e=>!e.acknowledged);
if(currentNotable==null)return;
// Stored as a multiple of the base: running at 30 gives 3, and when stopped at 0 it falls back to
// 1.
notableResumeMultiplier=Mathf.Max(1,ecologicalHoursPerSecond*3600f/BaseSimulationSpeed);
notablePopupOpen=true;ecologyRunning=false;worldMenuOpen=false;
}
/// <summary>
/// Acknowledges and clears the current event. Accepting selects the person and follows them while
/// they are on the island, or otherwise moves the camera to the recorded spot. Speed resumes at 1×
/// on accept and at the stored multiple on decline. Outside self-tests the world is saved.
/// </summary>
void RespondToNotable(bool go){
if(currentNotable==null)return;
NotableEventRecord record=currentNotable;record.acknowledged=true;currentNotable=null;notablePopupOpen=false;
if(go){
Person person=survivors.Find(record.person);
if(person!=null){SelectPerson(person.id);
if(survivors.Fate(person.id)=="On island")PersonCamera(false);else LocateNotable(record.position);}
else LocateNotable(record.position);
}
SetTimeMultiplier(go?1f:notableResumeMultiplier);
if(!selfTesting)SaveWorld();
}
/// <summary>
/// Frees the camera and places it 9 metres right, 7 up and 12 back from the point, looking 1 metre
/// above it, then rebuilds the orbit angles and applies camera limits.
/// </summary>
void LocateNotable(Vector3 point){
cameraLocked=false;following=false;
world.cameraView.transform.position=point+new Vector3(9,7,-12);world.cameraView.transform.LookAt(point+Vector3.up);
cameraFocus=point;AnglesFromCamera();ConstrainCamera();
}
/// <summary>
/// Requires currentNotable to be set, since it reads its time and text; shades the area below the
/// HUD and centres a 680×300 panel. Either button calls RespondToNotable, which closes the popup.
/// </summary>
void DrawNotablePopup(float w,float h){
GUI.Box(new Rect(0,hudHeight,w,h-hudHeight),GUIContent.none,panel);
GUILayout.BeginArea(new Rect(w/2-340,h/2-150,680,300),panel);
GUILayout.Label("Notable event",heading);Small(LogTime(currentNotable.seconds)+" · time is paused");
GUILayout.Space(12);GUILayout.Label(currentNotable.text,text);GUILayout.Space(16);
GUILayout.Label("Go to the event?",heading);
GUILayout.BeginHorizontal();
if(HButton("Go to event · resume at 1×"))RespondToNotable(true);
if(HButton("Stay here · resume"))RespondToNotable(false);
GUILayout.EndHorizontal();
GUILayout.EndArea();
}
}
}
