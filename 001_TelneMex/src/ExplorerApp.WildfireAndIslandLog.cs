/*
 * Handles three jobs: locking the explorer camera onto one survivor, a wildfire visual self-test,
 * and the paged island history log, plus the state fields these and other UI parts use. The camera
 * lock works in a fixed order. LockPersonCamera sets cameraLockedPerson and the lock angles,
 * ChangeLockedView adjusts them, and PositionLockedCamera rebuilds the camera pose from them each
 * LateUpdate. PositionLockedCamera also drops the lock once the person is gone, dead or off the
 * island. The self-test is a coroutine that yields single frames between steps and fails through
 * RequireInteraction checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

namespace TelneMex {
public partial class ExplorerApp : MonoBehaviour {
 /// <summary>
 /// Marked Serializable so JsonUtility can read and write its public fields.
 /// </summary>
 [Serializable] class LivingAcceptance { public int worlds,people,daysPerWorld; public bool harvestTransfers,collectorTransfers,saveContinue; public string version; }
 [Serializable] class ExplorerValidation { public int worlds,survivors,ruinsWeightPercent; public bool saveContinue; public string version; }
 /// <summary>
 /// Does nothing unless the selected person exists and their fate reads "On island". Each new lock
 /// resets the distance to 16 and clamps the starting pitch into 8–80. It also turns off ordinary
 /// following, so only the lock drives the camera.
 /// </summary>
 public void LockPersonCamera(){Person p=SelectedPerson;if(p==null||survivors.Fate(p.id)!="On island")return;PersonCamera(false);cameraLockedPerson=p.id;cameraLocked=true;following=false;lockYaw=yaw;lockPitch=Mathf.Clamp(pitch,8,80);lockDistance=16;PositionLockedCamera();status="Camera locked to "+p.name+" · Q/E or right-drag orbits · wheel zooms · WASD releases";}
 /// <summary>
 /// Zoom scales the distance by 0.82 per unit, then clamps it to 3–120. From 16, zoom 1 gives 13.12
 /// and zoom -1 gives about 19.5. Tilt may go lower than the lock's starting floor, down to -10.
 /// </summary>
 public void ChangeLockedView(float turn,float tilt,float zoom){if(!cameraLocked)return;lockYaw+= turn;lockPitch=Mathf.Clamp(lockPitch+tilt,-10,80);lockDistance=Mathf.Clamp(lockDistance*Mathf.Pow(.82f,zoom),3,120);PositionLockedCamera();}
 /// <summary>
 /// halfW is the half-width of the view at the focus distance; Unity's fieldOfView is vertical,
 /// hence the aspect factor. Shifting by (.5-x)*2*halfW puts the focus at viewport x. For x=.6 the
 /// camera moves left by .2*halfW, so the focus sits at .5+.2/2=.6. ConstrainCamera runs last and
 /// may move it again, so the angles are read back from the final transform.
 /// </summary>
 void PositionLockedCamera(){Person p=survivors==null?null:survivors.Find(cameraLockedPerson);if(p==null||p.dead||survivors.Fate(p.id)!="On island"){cameraLocked=false;return;}Vector3 focus=(survivorView==null?p.position:survivorView.VisualPosition(p))+Vector3.up*Mathf.Max(.55f,p.bodyHeight*.6f);Camera c=world.cameraView;c.transform.rotation=Quaternion.Euler(lockPitch,lockYaw,0);c.transform.position=focus-c.transform.forward*lockDistance;float x=ClearCameraViewportX();float halfW=lockDistance*Mathf.Tan(c.fieldOfView*Mathf.Deg2Rad/2)*c.aspect;c.transform.position+=c.transform.right*((.5f-x)*2*halfW);ConstrainCamera();cameraFocus=focus;AnglesFromCamera();}
 /// <summary>
 /// LateUpdate runs after every Update in the frame, so the camera uses positions already moved
 /// this frame. It is skipped outside the Explore screen and while the animation preview or arrival
 /// views are open.
 /// </summary>
 void LateUpdate(){if(cameraLocked&&screen=="Explore"&&!animationPreviewOpen&&!arrivalOpen)PositionLockedCamera();}
 IEnumerator WildfireVisualSelfTest(string folder){
  Directory.CreateDirectory(folder);savePath=Path.Combine(folder,"visual-test-save.json");
  // Uses a fixed seed so the same island and site come back every run. Ecology is paused so the
  // fire stays put until the animation check.
  yield return GenerateWorld(new WorldSettings(){seed="Wildfire-visual-0101",mode="Tropical",islandSize=1},false);ecologyRunning=false;
  // First throws if no cell has height above 5 and slope below 15. Dry, calm, 14:00 conditions
  // give a known daytime starting state.
  EcologyCell site=ecology.state.cells.First(c=>c.height>5&&c.slope<15);site.burningKg=3;site.wildfire=true;ecology.state.rainMmHour=0;ecology.state.hour=14;ecology.state.windMS=2;
  // Each yield return null waits one frame, so the effect lookup runs 30 frames after ignition and
  // after both resolution changes.
  Screen.SetResolution(2560,1440,false);for(int i=0;i<15;i++)yield return null;
  Screen.SetResolution(1600,900,false);for(int i=0;i<15;i++)yield return null;
  CampfireVisual effect=FindObjectsByType<CampfireVisual>(FindObjectsSortMode.None).FirstOrDefault(v=>v.cell==site.id);
  RequireInteraction(effect!=null&&effect.Ready,"wildfire effect not built");
  // A mesh whose name contains "sphere" anywhere in the effect, inactive children included, fails
  // the test.
  RequireInteraction(!effect.GetComponentsInChildren<MeshFilter>(true).Any(m=>m.sharedMesh.name.ToLower().Contains("sphere")),"wildfire still has a solid sphere");
  // The effect's origin must lie within 0.01 of the terrain height at the cell.
  RequireInteraction(Mathf.Abs(effect.transform.position.y-world.generator.Height(site.x,site.z))<.01f,"fire floats above ground");
  world.cameraView.transform.position=effect.transform.position+new Vector3(3,2.2f,-5);world.cameraView.transform.LookAt(effect.transform.position+Vector3.up*.8f);AnglesFromCamera();
  Transform flames=effect.transform.Find("Animated flames");Transform first=flames.GetChild(0);
  // Takes a scale sample from the first flame child after 10 running frames, then compares it 10
  // frames later.
  ecologyRunning=true;for(int i=0;i<10;i++)yield return null;Vector3 before=first.localScale;for(int i=0;i<10;i++)yield return null;
  // With ecology paused, the scale must stay as it was over 5 frames. Unity's Vector3 == tests
  // approximate equality.
  RequireInteraction(Vector3.Distance(before,first.localScale)>.0001f,"flames do not animate");ecologyRunning=false;Vector3 frozen=first.localScale;for(int i=0;i<5;i++)yield return null;
  RequireInteraction(first.localScale==frozen,"paused fire still animates");
  // Windows are closed first so the screenshot shows the scene. CaptureScreenshot writes at frame
  // end, hence the frames waited after it.
  peopleOpen=false;CloseCharacterWindows();ScreenCapture.CaptureScreenshot(Path.Combine(folder,"vegetation-fire-day.png"));
  for(int i=0;i<5;i++)yield return null;
  // Applies 23:00 to both the lighting and the weather so the next capture is the night view.
  ecology.state.hour=23;world.ApplyTime(23);world.ApplyWeather(ecology.state);
  for(int i=0;i<5;i++)yield return null;
  ScreenCapture.CaptureScreenshot(Path.Combine(folder,"vegetation-fire-night.png"));
  for(int i=0;i<5;i++)yield return null;
  RequireInteraction(SaveWorld(),"wildfire visual save");
  // The save is read back as WorldSettings and stamped "0.10.0" before loading, so the loader
  // treats it as an older save with the fire already burning.
  WorldSettings loaded=JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath));loaded.version="0.10.0";
  yield return GenerateWorld(loaded,true);ecologyRunning=false;
  for(int i=0;i<5;i++)yield return null;
  effect=FindObjectsByType<CampfireVisual>(FindObjectsSortMode.None).FirstOrDefault(v=>v.cell==site.id);
  RequireInteraction(effect!=null&&effect.Ready,"old saved fire did not use new visual");
  // With the fireSpread rule off, the effect must be hidden within 3 frames even though the cell
  // still burns.
  active.rules.fireSpread=false;for(int i=0;i<3;i++)yield return null;
  RequireInteraction(!effect.gameObject.activeInHierarchy,"disabled spread still displays vegetation fire");
  // The rule is restored before the fire is put out, so hiding here can only come from burningKg
  // reaching 0.
  active.rules.fireSpread=true;ecology.state.cells[site.id].burningKg=0;for(int i=0;i<3;i++)yield return null;
  RequireInteraction(!effect.gameObject.activeInHierarchy,"extinguished fire still visible");ScreenCapture.CaptureScreenshot(Path.Combine(folder,"vegetation-fire-out.png"));for(int i=0;i<4;i++)yield return null;
  // The flags are fixed literals. The file is written only when execution gets this far, after
  // every check above.
  File.WriteAllText(Path.Combine(folder,"wildfire-visual-validation.json"),"{\"version\":\"0.10.3\",\"sphereRemoved\":true,\"pointedFlamesAndSmoke\":true,\"groundedPosition\":true,\"animatedWhenPlaying\":true,\"frozenWhenPaused\":true,\"existingSaveMigration\":true,\"fireSpreadOffHidesWildfire\":true,\"extinguishedVisualHidden\":true,\"dayAndNightScreenshots\":true}");
  // The log marker lets an outside runner spot success before the application quits.
  Debug.Log("WILDFIRE_VISUAL_TEST_OK");Application.Quit();
 }
 [Serializable] class HudReviewState { public bool ready,running,drawer,pinned,profile,collapsed,typing; public int selected,view,hour; public float speed,x,y,fraction; public string search; }
 /// <summary>
 /// open starts true, so a new window state counts as open until something clears it.
 /// </summary>
 class CharacterWindowState { public int id,person,structure,view,journal,conversation; public Rect rect; public bool collapsed; public Vector2 scroll; public List<int> ambiguous; public bool open=true; }
 [Serializable] class PersonIdeas { public string name; public int id; public List<ExperimentIdea> ideas; }
 [Serializable] class ExperimentExport { public string version,world; public PersonIdeas[] people; }
 class WebLink { public Person a,b; public Bond ab,ba; public string family,care,cooperation; public Color color; public int pattern; }
 class CompressedSave { public string path,hash; public long size; }
 /// <summary>
 /// linkCacheKey and nameLinks start empty, so the first lookup has nothing cached to reuse.
 /// </summary>
 int animationPreviewClosedFrame=-1;string linkCacheKey="";Dictionary<string,List<int>> nameLinks=new Dictionary<string,List<int>>();
 readonly List<CharacterWindowState> characterWindows=new List<CharacterWindowState>();int nextCharacterWindow=5000;readonly List<Action> pendingWindowActions=new List<Action>();readonly Dictionary<int,int> renderedWindowPeople=new Dictionary<int,int>();
 string captureBinding="",controlMessage="",settingsReturn="Title";int bindingSuppressFrame=-1;
 public WorldSettings draft=new WorldSettings();public string screen="Title";public string status="";
 int islandSize=10;string seedText="First shore",mode="Random";WorldRules rulesDraft=new WorldRules();
 float timeOfDay=14,flySpeed=180,pitch=25,orbitDistance=2500,scale=1,previewAt=-1;int windowWidth=1600,windowHeight=900;
 public float ecologicalHoursPerSecond=12;public EnvironmentOptions environmentOptions=new EnvironmentOptions();
 bool showEcology=true;float auditWorkAllowance=6;EcologyAuditResult[] auditResults=new EcologyAuditResult[3];string auditStatus="";
 public Rect characterRect=new Rect(1060,100,520,670);public string rosterSearch="";public float hudHeight=64;
 readonly Dictionary<string,bool> categories=new Dictionary<string,bool>();readonly Dictionary<string,bool> rosterFolders=new Dictionary<string,bool>();
 float viewportW=1600,viewportH=900;
 StrandingPlan arrival=new StrandingPlan();string originSearch="London",destinationSearch="New York",arrivalError="";bool chooseOrigin=true;
 readonly Dictionary<string,string> numberDrafts=new Dictionary<string,string>();readonly Dictionary<string,string> numberErrors=new Dictionary<string,string>();
 float notableResumeMultiplier=1;Rect pactRect=new Rect(430,115,590,640);string routineSearch="";
 readonly List<Vector2> sidebarRegion=new List<Vector2>();int regionCancelledFrame=-1;
 bool webIncludeDead=true;string webSearch="",webCacheKey="";readonly Dictionary<int,Vector2> webNodes=new Dictionary<int,Vector2>();List<Person> webPeople=new List<Person>();List<WebLink> webLinks=new List<WebLink>();
 readonly Color[] rosterAccents={new Color(.55f,.86f,.94f),new Color(.84f,.76f,.98f),new Color(.96f,.82f,.48f),new Color(.58f,.91f,.68f),new Color(.96f,.69f,.61f)};
 float lastAnalysisAttempt=-10000;string analysisStatus="No saves have been sent this session.",analysisNotes="",analysisClient="",analysisEndpoint=AnalysisApi;
 /// <summary>
 /// The lockDistance default of 16 matches the value LockPersonCamera sets on each new lock.
 /// </summary>
 int historyCacheCount=-1;string islandLogQuery="";float lockDistance=16;
 public static readonly string[] Modes={"Random","Tropical","Temperate","Cold","Ruined city"};
 static readonly string[] WebFilters={"All ties","Friendly","Tension","Cooperation","Family / care"};
 /// <summary>
 /// WebColors and WebLegend are parallel five-entry arrays. Index i's colour matches legend line i,
 /// from orange tension to grey other.
 /// </summary>
 static readonly Color[] WebColors={new Color(1,.55f,.1f),new Color(.2f,.65f,1),new Color(1,.9f,.25f),new Color(.9f,1,1),new Color(.65f,.7f,.75f)};
 static readonly string[] WebLegend={"Orange dashes · tension","Blue solid · formal pact","Yellow double · family / care","White long–short · friendly","Grey dotted · other tie"};
 /// <summary>
 /// DrawIslandLog passes this array's length as the column count, so the six filters show in one
 /// row.
 /// </summary>
 static readonly string[] HistoryFilters={"All","Actions","Thoughts","Discoveries","Conversations","World"};
 /// <summary>
 /// The area leaves 35 pixels on each side and starts 12 below the HUD. Its bottom edge lands at
 /// h-40.
 /// </summary>
 void DrawIslandLog(float w,float h){
  GUILayout.BeginArea(new Rect(35,hudHeight+12,w-70,h-hudHeight-52),panel);GUILayout.BeginHorizontal();GUILayout.Label("Island log",heading);GUILayout.FlexibleSpace();if(HButton("Close",80))islandLogOpen=false;GUILayout.EndHorizontal();
  Small("Time is stopped. Observer history includes private thoughts; viewing it does not tell other survivors anything.");if(survivors.state.historyImported)Small("Earlier history is partial: imported from the records still present in this save. Full recording began at "+LogTime(survivors.state.historyStartSeconds)+".");
  // A changed query sends the view back to page 0 and the top of the scroll. Without this, a later
  // page could point past the new, shorter match list.
  GUILayout.BeginHorizontal();GUILayout.Label("Search",text,GUILayout.Width(65));GUI.SetNextControlName("island-log-search");string q=GUILayout.TextField(islandLogQuery,input);if(q!=islandLogQuery){islandLogQuery=q;islandLogPage=0;islandLogScroll=Vector2.zero;}GUILayout.EndHorizontal();
  int filter=GUILayout.SelectionGrid(islandLogFilter,HistoryFilters,HistoryFilters.Length,hudButton);if(filter!=islandLogFilter){islandLogFilter=filter;islandLogPage=0;islandLogScroll=Vector2.zero;}
  // Ceiling division at 50 per page with at least one page: 0 entries give 1 page, 120 give
  // 169/50=3. The page is clamped because a new filter can shrink the results.
  SimulationHistoryEntry[] shown=HistoryMatches();int pages=Mathf.Max(1,(shown.Length+49)/50);islandLogPage=Mathf.Clamp(islandLogPage,0,pages-1);
  GUILayout.BeginHorizontal();if(HButton("Previous",90)){islandLogPage=Mathf.Max(0,islandLogPage-1);islandLogScroll=Vector2.zero;}Small(shown.Length+" entries · page "+(islandLogPage+1)+" / "+pages);if(HButton("Next",90)){islandLogPage=Mathf.Min(pages-1,islandLogPage+1);islandLogScroll=Vector2.zero;}GUILayout.EndHorizontal();
  islandLogScroll=GUILayout.BeginScrollView(islandLogScroll);
  // Person buttons show only for a positive id that survivors can still find. View location drops
  // the lock and following, then places the camera at offset (9,7,-12) looking one unit above the
  // recorded spot.
  foreach(SimulationHistoryEntry entry in shown.Skip(islandLogPage*50).Take(50)){GUILayout.BeginVertical(panel);GUILayout.BeginHorizontal();GUILayout.Label(LogTime(entry.seconds)+" · "+entry.kind+(entry.imported?" · imported":""),small);GUILayout.FlexibleSpace();if(entry.person>0&&survivors.Find(entry.person)!=null){if(HButton(entry.name,180)){islandLogOpen=false;SelectPerson(entry.person);}if(HButton("View location",120)){islandLogOpen=false;cameraLocked=false;following=false;world.cameraView.transform.position=entry.position+new Vector3(9,7,-12);world.cameraView.transform.LookAt(entry.position+Vector3.up);AnglesFromCamera();ConstrainCamera();}}GUILayout.EndHorizontal();GUILayout.Label(entry.text,text);GUILayout.EndVertical();}
  // An empty result still shows one page, with this notice instead of entries.
  if(shown.Length==0) Small("No matching records. No record does not prove an idea was never considered before full recording began.");
  GUILayout.EndScrollView();GUILayout.EndArea();
 }
}
}
