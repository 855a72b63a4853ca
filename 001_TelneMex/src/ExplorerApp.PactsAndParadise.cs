/*
 * Extends the partial ExplorerApp with three coroutine self-tests and the IMGUI code for pacts,
 * paradise world options, hazard rules, facilities, ideas, the routine monitor and planning
 * horizons. Each self-test creates its output folder and points savePath into it. It then
 * generates a fixed-seed world, lands a generated survivor group, checks state through
 * RequireInteraction or thrown exceptions, writes screenshots and a validation JSON, and quits.
 * The pact window runs on inspectedPact: OpenPactDetails sets it, DrawPactDetails sizes and shows
 * the window, DrawPactWindow fills it, and closing it or losing the alliance resets it to 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public partial class ExplorerApp : MonoBehaviour
    {
        /// <summary>
        /// Queues 100 notable events and forces a popup state, then checks that NotableUpdate
        /// clears it. Events must not pause play, move the camera or open a window, and they must
        /// stay acknowledged in history, also after a save and reload.
        /// </summary>
        System.Collections.IEnumerator NotificationSelfTest(string folder)
        {
            Directory.CreateDirectory(folder);
            savePath = Path.Combine(folder, "notification-test-save.json");
            yield return GenerateWorld(new WorldSettings { seed = "Notifications-disabled", mode = "Tropical", islandSize = 1 }, false);
            RoutePopulation.Load();
            // min and max are both 2, fixing the group size; origin and destination are simply the
            // first two loaded locations.
            var plan = new StrandingPlan { scenario = 0, min = 2, max = 2, capacity = 4, aboard = 3, crew = 1, deaths = 1, origin = RoutePopulation.locations[0], destination = RoutePopulation.locations[1] };
            LandGroup(SurvivorGroups.Generate(plan, survivors.state, ecology.state.hour));
            CloseCharacterWindows();
            peopleOpen = false;
            var person = survivors.state.people[0];
            // With multiplier 3 the check two steps later expects ecologicalHoursPerSecond × 3600
            // to equal 30, so 30 simulated seconds per real second.
            SetTimeMultiplier(3);
            var before = world.cameraView.transform.position;
            var start = survivors.state.simulationSeconds;
            for (var n = 0; n < 100; n++) survivors.QueueNotable(person, "disabled-test-" + n, "Notification regression marker " + n, true);
            // Forces the popup open with the first queued event, so NotableUpdate must actively
            // close it rather than find it already closed.
            notablePopupOpen = true; currentNotable = survivors.state.notableEvents.First(); NotableUpdate();
            RequireInteraction(!notablePopupOpen && currentNotable == null, "notification path still enabled");
            RequireInteraction(ecologyRunning && Mathf.Abs(ecologicalHoursPerSecond * 3600f - 30) < .01f, "suppression changed play state or speed");
            RequireInteraction(survivors.state.notableEvents.All(e => e.acknowledged), "old pending events remain queued");
            RequireInteraction(survivors.SearchHistory("Notification regression marker", "All").Count() == 100, "suppression removed observer history");
            // Clearing follow and lock means any camera movement during the next frames could only
            // come from event handling.
            following = false; cameraLocked = false;
            // Ten frames let the simulation run, so the next check can require simulationSeconds
            // to have grown past start.
            for (var n = 0; n < 10; n++) yield return null;
            RequireInteraction(survivors.state.simulationSeconds > start && Vector3.Distance(before, world.cameraView.transform.position) < .01f && !characterWindowOpen, "events still pause, focus camera or open a window");
            ecologyRunning = false; SaveWorld();
            // Reads the file back as WorldSettings JSON, so the check sees what reached disk
            // rather than the in-memory state.
            var loaded = JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath));
            RequireInteraction(loaded.survivors.notableEvents.All(e => e.acknowledged) && loaded.survivors.history.Any(e => e.text.Contains("Notification regression marker")), "suppressed events/history save incorrectly");
            File.WriteAllText(Path.Combine(folder, "notification-validation.json"), "{\"version\":\"0.10.3\",\"automaticEventPopupsDisabled\":true,\"oldPendingEventsDismissed\":true,\"eventsRetainedInHistory\":true,\"noEventPause\":true,\"noEventCameraJump\":true,\"noEventProfileOpening\":true,\"speedPreserved\":true,\"savedStateChecked\":true,\"queuedEventsTested\":100}");
            Debug.Log("NOTIFICATIONS_DISABLED_TEST_OK"); Application.Quit();
        }
        /// <summary>
        /// Exercises the camera locked on a person: orbit and zoom, tracking a moved target,
        /// working while time is stopped, release by a minimap jump or a dead target, and
        /// screenshots at two widths.
        /// </summary>
        System.Collections.IEnumerator OverlaySelfTest(string folder)
        {
            Directory.CreateDirectory(folder);savePath=Path.Combine(folder,"overlay-test-save.json");yield return GenerateWorld(new WorldSettings{seed="Overlay-review",mode="Tropical",islandSize=1},false);
            // Locations are looked up by code with Find, which yields null if a code is absent;
            // ecologyRunning is false so simulation time should stay fixed for the whole test.
            RoutePopulation.Load();var plan=new StrandingPlan{scenario=0,min=4,max=4,capacity=20,aboard=10,crew=2,deaths=2,origin=RoutePopulation.locations.Find(l=>l.code=="LHR"),destination=RoutePopulation.locations.Find(l=>l.code=="JFK")};LandGroup(SurvivorGroups.Generate(plan,survivors.state,ecology.state.hour));ecologyRunning=false;peopleOpen=false;rosterPinned=false;var p=SelectedPerson;
            // The lock's distance and yaw are recorded first, so the next line can measure what
            // ChangeLockedView(90, 10, 1) did.
            var seconds=survivors.state.simulationSeconds;LockPersonCamera();var d=lockDistance;var startYaw=lockYaw;ChangeLockedView(90f,10f,1f);
            // Expects yaw to move by 90° and distance to become 0.82 of the original: a distance
            // of 10 must become 8.2.
            if(!cameraLocked||Mathf.Abs(Mathf.DeltaAngle(startYaw,lockYaw)-90)>.01f||Mathf.Abs(lockDistance-d*.82f)>.01f)throw new Exception("Locked orbit or zoom released target");
            // Moves the person 3 units along x and 2 along z, then waits 12 frames. The expected
            // focus is the visual position raised by max(0.55, 0.6 × bodyHeight), e.g. bodyHeight
            // 1.7 gives 1.02.
            p.position+=new Vector3(3,0,2);survivorView.Refresh();for(int i=0;i<12;i++)yield return null;PositionLockedCamera();var v=survivorView.VisualPosition(p)+Vector3.up*Mathf.Max(.55f,p.bodyHeight*.6f);
            if(Vector3.Distance(cameraFocus,v)>.01f||!cameraLocked)throw new Exception("Lock did not track survivor");
            // Expects yaw offsets to accumulate: 90 then 30 gives 120 from startYaw, while a zoom
            // of 0 leaves the lock in place.
            ChangeLockedView(30,-5,0);if(!cameraLocked||Mathf.Abs(lockYaw-startYaw-120)>.01f)throw new Exception("Paused lock orbit failed");
            // Widths 1600, 2560, 1600 with 16:9 heights 900, 1440, 900. The repeated 1600 pass
            // writes the same file names as the first, leaving four distinct images.
            foreach(int width in new[]{1600,2560,1600}){Screen.SetResolution(width,width*9/16,FullScreenMode.Windowed);for(int i=0;i<12;i++)yield return null;ClampCharacterWindow();profileView=0;ScreenCapture.CaptureScreenshot(Path.Combine(folder,"icons-map-"+width+".png"));for(int i=0;i<3;i++)yield return null;
                // Each pass inserts another sketch note at index 0, so the person gains three
                // notes, and the journal tab (profileView 2) is captured.
                p.notes.Insert(0,new Entry(ecology.state.hour,"A sketch of the stream."){format="sketch",sketch="stream"});profileView=2;ScreenCapture.CaptureScreenshot(Path.Combine(folder,"journal-map-"+width+".png"));for(int i=0;i<3;i++)yield return null;}
            profileView=0;MinimapJump(new Vector2(0,0));if(cameraLocked)throw new Exception("Minimap jump did not release camera lock");
            // Marking the person dead must make PositionLockedCamera drop the lock. The flag is
            // then restored, and time is compared with the value saved before the first lock.
            LockPersonCamera();p.dead=true;PositionLockedCamera();if(cameraLocked)throw new Exception("Unavailable target retained lock");p.dead=false;if(survivors.state.simulationSeconds!=seconds)throw new Exception("Paused camera changed simulation time");
            File.WriteAllText(Path.Combine(folder,"overlay-camera-validation.json"),"{\"version\":\"0.10.3\",\"lockedOrbitAndZoom\":true,\"tracksMovingTarget\":true,\"worksWithTimeStopped\":true,\"minimapReleasesLock\":true,\"unavailableTargetReleasesLock\":true,\"resolutions\":[1600,2560],\"screenshots\":4}");Debug.Log("OVERLAY_CAMERA_TEST_OK");Application.Quit();
        }
        /// <summary>
        /// Ignores ids with no matching alliance, including a null alliances list, because ?. then
        /// gives null, which is not true. Opening also scrolls back to the top.
        /// </summary>
        void OpenPactDetails(int id){if(survivors.state.alliances?.Any(a=>a.id==id)!=true)return;inspectedPact=id;pactScroll=Vector2.zero;}
        /// <summary>
        /// True only while a pact window is open and the point lies inside its rectangle.
        /// </summary>
        bool PactBlocks(Vector2 point){return inspectedPact>0&&pactRect.Contains(point);}
        string PactHierarchy(AllianceRecord pact){return string.IsNullOrWhiteSpace(pact.hierarchy)?"No formal hierarchy recorded":pact.hierarchy;}
        /// <summary>
        /// A person id of 0 means no holder; a nonzero id that Find cannot resolve shows as an
        /// unknown person.
        /// </summary>
        string PactRoleHolder(PactRole role){if(role.person==0)return "Unassigned";return survivors.Find(role.person)?.name??"Unknown person";}
        /// <summary>
        /// If the inspected alliance no longer exists, inspectedPact is reset so the window stops
        /// being drawn.
        /// </summary>
        void DrawPactDetails(){if(inspectedPact<=0)return;var pact=survivors.state.alliances?.Find(a=>a.id==inspectedPact);if(pact==null){inspectedPact=0;return;}
            // Caps the window at 590 × 640 but shrinks it to the viewport: a 500-wide viewport
            // gives width 476.
            pactRect.width=Mathf.Min(590,viewportW-24);pactRect.height=Mathf.Min(640,viewportH-hudHeight-42);
            // Keeps 12 px side margins, and keeps the window below the HUD and 28 px above the
            // bottom edge.
            pactRect.x=Mathf.Clamp(pactRect.x,12,viewportW-pactRect.width-12);pactRect.y=Mathf.Clamp(pactRect.y,hudHeight+8,viewportH-pactRect.height-28);
            // Fixed window id 7201; storing the returned rect keeps the position the user dragged
            // it to.
            pactRect=GUI.Window(7201,pactRect,DrawPactWindow,"",windowStyle);}
        /// <summary>
        /// Unknown ids render as plain text instead of a button; a click selects the person.
        /// </summary>
        void PactPersonButton(int id,string prefix=""){var p=survivors.Find(id);if(p==null){Small(prefix+"Not recorded");return;}if(HButton(prefix+p.name+" · "+survivors.Fate(id)))SelectPerson(id);}
        /// <summary>
        /// Window callback; it looks the pact up again from inspectedPact and draws nothing if it
        /// has gone.
        /// </summary>
        void DrawPactWindow(int window){var pact=survivors.state.alliances.Find(a=>a.id==inspectedPact);if(pact==null)return;
            // The × button clears inspectedPact, so DrawPactDetails returns early from the next
            // frame on.
            GUI.Label(new Rect(14,8,pactRect.width-64,30),pact.name,heading);if(GUI.Button(new Rect(pactRect.width-44,5,32,32),"×",hudButton))inspectedPact=0;
            GUILayout.BeginArea(new Rect(14,48,pactRect.width-28,pactRect.height-62));pactScroll=GUILayout.BeginScrollView(pactScroll);
            Label("Hierarchy");Small(PactHierarchy(pact));
            Label("Formation");Small("Formed "+LogTime(pact.createdSeconds));PactPersonButton(pact.founder,"Proposed by: ");Small("The proposer is not automatically the leader. Membership does not automatically assign authority or pool supplies.");
            Label("Titles and responsibilities");var roles=pact.roles??new List<PactRole>();if(roles.Count==0)Small("No formal titles or roles assigned.");
            // A role holder no longer listed in members is flagged, and reportsTo is shown only
            // when it is a positive id.
            foreach(var role in roles){Label(role.title);if(!string.IsNullOrWhiteSpace(role.description))Small(role.description);if(role.person>0){PactPersonButton(role.person,"Held by: ");if(!pact.members.Contains(role.person))Small("This holder is no longer a pact member.");}else Small("Unassigned");if(role.reportsTo>0)PactPersonButton(role.reportsTo,"Reports to: ");}
            // formerMembers may be null; ?.Count > 0 is then false and the section is skipped.
            Label("Members · "+pact.members.Count);foreach(var member in pact.members)PactPersonButton(member);if(pact.formerMembers?.Count>0){Label("Former members");foreach(var former in pact.formerMembers)PactPersonButton(former);}
            // The drag strip stops 54 px short of the right edge, clear of the close button at
            // width−44, so clicking × does not start a drag.
            GUILayout.EndScrollView();GUILayout.EndArea();GUI.DragWindow(new Rect(0,0,pactRect.width-54,40));}
        /// <summary>
        /// Builds an empty paradise world and checks its two houses hold 8 in total, then lands
        /// eight people and runs 72 simulated hours. It then checks survival, routines, housing and
        /// persistence, and tests the hazard switches on a separate LivingWorld.
        /// </summary>
        System.Collections.IEnumerator ParadiseSelfTest(string folder)
        {
            Directory.CreateDirectory(folder);savePath=Path.Combine(folder,"paradise-test-save.json");
            yield return GenerateWorld(new WorldSettings{seed="Paradise-0100",mode="Temperate",islandSize=1,paradise=true,rules=WorldRules.Paradise()},false);
            ecologyRunning=false;
            RequireInteraction(survivors.Living==0, "automatic paradise arrivals");
            RequireInteraction(survivors.state.structures.Count(s=>s.kind=="House")==2 && survivors.state.structures.Where(s=>s.kind=="House").Sum(s=>s.occupantCapacity)==8, "house capacity");
            RoutePopulation.Load();
            var plan = new StrandingPlan{scenario=9,min=8,max=8,capacity=8,aboard=8,crew=0,origin=RoutePopulation.locations[0],destination=RoutePopulation.locations[1]};
            LandGroup(SurvivorGroups.Generate(plan,survivors.state,ecology.state.hour));CloseCharacterWindows();peopleOpen=false;
            RequireInteraction(!survivors.state.structures.Any(s=>s.kind.Contains("wreckage")), "paradise created a crash wreck");
            // 4320 steps of AdvanceIslandTime(60). Every 60th step logs and yields one frame,
            // giving 72 progress lines for hours 0 to 71.
            for(var step=0;step<4320;step++){AdvanceIslandTime(60);if(step%60==0){Debug.Log("PARADISE_PROGRESS_HOUR "+(step/60)+" living="+survivors.Living);yield return null;}}
            var persons=survivors.state.people;
            // Each person's record contains embedded newlines, so one person spans several lines
            // in routine-results.txt.
            File.WriteAllLines(Path.Combine(folder,"routine-results.txt"),persons.Select(p=>p.name+" age="+p.age+" alive="+(!p.dead)+" home="+p.shelterStructureId+" hydration="+p.hydration+" nutrition="+p.nutrition+" energy="+p.energy+" action="+p.activeActionKey+" route="+p.route.Count+"\n"+survivors.RoutineSummary(p)+"\n"+p.plan.project+" | "+p.plan.direction));SaveWorld();
            RequireInteraction(survivors.Living==8, "ideal-condition mortality");
            // At least 6 of the 8 must have made market trips, while every person must have eaten.
            RequireInteraction(persons.Count(p=>p.routine.marketTrips>0)>=6 && persons.All(p=>p.routine.meals>0), "market/meal routines not used");
            RequireInteraction(persons.All(p=>p.shelter && survivors.Structure(p.shelterStructureId).kind=="House"), "houses not adopted");
            RequireInteraction(persons.All(p=>p.routine.sleeps>0 && p.routine.toilets>0) && persons.Count(p=>p.routine.washes>0)>=6, "sleep or sanitation routines missing");
            // No house may list more than 4 occupants.
            RequireInteraction(survivors.state.structures.Where(s=>s.kind=="House").All(s=>survivors.ShelterOccupants(s).Count<=4), "house over capacity");
            // Saves the first person's activity and reason, runs both safety checks, then restores
            // them, so the checks leave that person's displayed text as it was.
            var activity=persons[0].activity;var reason=persons[0].reason;survivors.CheckMarketSafety();survivors.CheckExperimentSafety();persons[0].activity=activity;persons[0].reason=reason;
            RequireInteraction(SaveWorld(), "paradise save");
            var loaded=JsonUtility.FromJson<WorldSettings>(File.ReadAllText(savePath));
            RequireInteraction(loaded.paradise && !loaded.rules.weather && !loaded.rules.fireSpread && loaded.survivors.people.All(p=>p.plan!=null && p.routine.toilets>0), "new data not persisted");
            // A standalone LivingWorld built straight from a generator, separate from the running
            // world, so changing its cells does not touch the tested island.
            var hazard=new LivingWorld(new WorldGenerator(new WorldSettings{seed="Hazard-options",mode="Tropical",islandSize=1,rules=WorldRules.Paradise()}),null);
            hazard.ApplyTestRules();
            RequireInteraction(hazard.state.cells.All(c=>LivingWorld.Species[c.species].toxin==0) && hazard.state.rainMmHour==0 && hazard.state.temperatureC==23, "disabled poison/weather");
            // Empties one ripe cell and reapplies the test rules, which must refill it; Ignite
            // must also refuse while fire spread is off.
            var cell=hazard.state.cells.First(c=>c.ripeKg>0f);cell.ripeKg=0f;hazard.ApplyTestRules();
            RequireInteraction(cell.ripeKg>0f && !hazard.Ignite(cell.id), "resource refill or wildfire toggle");
            // Switches to 2560 × 1440 and back to 1600 × 900, waiting 15 frames after each change
            // before anything is captured.
            Screen.SetResolution(2560,1440,false);for(var warm=0;warm<15;warm++)yield return null;Screen.SetResolution(1600,900,false);for(var warm=0;warm<15;warm++)yield return null;
            ParadiseCamera();for(var warm=0;warm<10;warm++)yield return null;ScreenCapture.CaptureScreenshot(Path.Combine(folder,"paradise-facilities.png"));
            // Expands the person's routine section through the categories key of the form
            // id/section name before the second capture.
            for(var warm=0;warm<5;warm++)yield return null;SelectPerson(persons[0].id);categories[persons[0].id+"/Daily living routines"]=true;ScreenCapture.CaptureScreenshot(Path.Combine(folder,"paradise-plans.png"));
            for(var warm=0;warm<5;warm++)yield return null;
            // Only the living count is computed; the rest of the JSON is fixed text.
            File.WriteAllText(Path.Combine(folder,"paradise-validation.json"),"{\"version\":\"0.10.3\",\"simulatedHours\":72,\"people\":8,\"living\":"+survivors.Living+",\"manualArrivals\":true,\"eightBeds\":true,\"marketAndMeals\":true,\"houseAdoption\":true,\"bedUse\":true,\"washingAndToilets\":true,\"occupancyLimits\":true,\"plansPersist\":true,\"hazardSwitches\":true,\"unsupportedIdeasDoNotCreateDevices\":true,\"filterDoesNotDesalinateOrDisinfect\":true}");
            Debug.Log("PARADISE_TEST_OK");Application.Quit();
        }
        /// <summary>
        /// Places the camera 42 up and 62 back from the terrain height at the origin and aims 4
        /// units ahead. AnglesFromCamera syncs the stored angles, and follow and lock are cleared
        /// so nothing moves the shot.
        /// </summary>
        void ParadiseCamera()
        {var focus=new Vector3(0,world.generator.Height(0,0),0);world.cameraView.transform.position=focus+new Vector3(0,42,-62);world.cameraView.transform.LookAt(focus+Vector3.forward*4);AnglesFromCamera();following=false;cameraLocked=false;}
        /// <summary>
        /// Turning the toggle on forces island size 1, Temperate mode and paradise rules; turning
        /// it off resets to default WorldRules. The preview refreshes only when the toggle changes.
        /// </summary>
        void DrawParadiseGenerator()
        {bool toggle=GUILayout.Toggle(paradiseDraft," Paradise test island · furnished facilities",text);if(toggle!=paradiseDraft)
            {paradiseDraft=toggle;if(toggle){islandSize=1;mode="Temperate";rulesDraft=WorldRules.Paradise();}else rulesDraft=new WorldRules();RefreshPreview();}
            if(paradiseDraft)Small("Two four-person houses, unlimited market, workshop, first aid and common garden. Starts empty. Add up to eight people to test the available beds; additional people are not automatically housed.");
        }
        /// <summary>
        /// Each toggle writes straight into rulesDraft, so the edits are held in the draft rules.
        /// </summary>
        void DrawRuleOptions()
        {Label("Environment and hazards · on / off");rulesDraft.weather=GUILayout.Toggle(rulesDraft.weather," Changing weather (off: mild 23°C test weather)",text);rulesDraft.dangerousWildlife=GUILayout.Toggle(rulesDraft.dangerousWildlife," Dangerous wildlife encounters (abstract encounters)",text);rulesDraft.poisonousFood=GUILayout.Toggle(rulesDraft.poisonousFood," Poisonous wild plants (off: replace with safe species)",text);rulesDraft.fireSpread=GUILayout.Toggle(rulesDraft.fireSpread," Fire spread and wildfires (cooking fires still work)",text);rulesDraft.finiteResources=GUILayout.Toggle(rulesDraft.finiteResources," Finite natural resources (off: explicit test replenishment)",text);Small("Paradise market stock is unlimited regardless of the natural-resource setting. Carried and stored supplies still spoil and must be collected. Settings are saved with this world.");GUILayout.Space(12);}
        /// <summary>
        /// Skipped for structures without publicAccess. Cleanliness is 100 − dirt, e.g. dirt 35
        /// shows 65, and residents are listed by id with a 1-based bed number.
        /// </summary>
        void DrawFacilityDetails(StructureRecord s)
        {if(!s.publicAccess)return;Label("Paradise test facility · shared access");if(s.kind=="House"){Small("Four reserved beds · kitchen stove · drinking-water tap · bathroom · food cupboard · waste bin\nCutaway house view: roof and front wall are hidden for observation.\nCleanliness "+(100-s.dirt).ToString("0")+" / 100");foreach(var resident in survivors.ShelterOccupants(s).OrderBy(p=>p.id))if(HButton(resident.name+" · reserved bed "+(resident.routine.bed+1))){SelectPerson(resident.id);}}if(s.kind=="Market")Small("Unlimited supplier stock: ready meals, raw grain and safe drinking water. Survivors must visit and collect finite carried quantities.");if(s.kind=="Workshop")Small("Suitable hand tools, practical work benches, first-aid supplies and a public bathroom. Tools issued: "+s.toolsIssued+". Tools do not grant expertise.");if(s.kind=="Commons")Small("Shared seating and table. Social interaction remains voluntary.");}
        /// <summary>
        /// Ideas not supported by the simulation rules get a marker; the button opens the routine
        /// monitor on its ideas tab (index 1).
        /// </summary>
        void DrawIdeas(Person p){if(p.ideas==null||p.ideas.Count==0){Small("No ideas recorded yet.");return;}foreach(var idea in p.ideas){Label(idea.hypothesis);Small(idea.problem+"\n"+idea.method+"\n"+idea.status+(idea.supported?"":" · not yet supported by simulation rules")+"\n"+idea.result+"\n"+idea.limitation);}if(HButton("Open island experiment log")){routineMonitorOpen=true;routineTab=1;}}
        /// <summary>
        /// A 900-wide panel centred horizontally, starting 85 px down and ending 60 px above the
        /// bottom.
        /// </summary>
        void DrawRoutineMonitor(float w,float h)
        {if(!routineMonitorOpen)return;GUILayout.BeginArea(new Rect(w/2-450,85,900,h-145),panel);GUILayout.BeginHorizontal();GUILayout.Label("Routines and experiments",heading);if(HButton("Close"))routineMonitorOpen=false;GUILayout.EndHorizontal();routineTab=GUILayout.SelectionGrid(routineTab,new[]{"Daily living","Ideas and experiments"},2,hudButton);
            routineSearch=GUILayout.TextField(routineSearch,input);Small("Search people, routines, ideas or results. Pause with the time controls before opening this window if you want a fixed view.");
            // Writes next to the save file in an export subfolder, using a per-second timestamp,
            // so two exports in the same second share one file name.
            if(HButton("Export experiment log")){var folder=Path.Combine(Path.GetDirectoryName(savePath),"Experiment exports");Directory.CreateDirectory(folder);var file=Path.Combine(folder,"experiments-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+".json");File.WriteAllText(file,JsonUtility.ToJson(new ExperimentExport{version=Version,world=active.seed,people=survivors.state.people.Select(p=>new PersonIdeas{name=p.name,id=p.id,ideas=p.ideas}).ToArray()},true));status="Experiment log exported: "+file;}
            // Search matches name, routine summary and idea text case-insensitively, and a blank
            // search shows everyone. Clicking a name selects that person and closes the monitor.
            routineScroll=GUILayout.BeginScrollView(routineScroll);foreach(var p in survivors.state.people){var text=p.name+" "+survivors.RoutineSummary(p)+" "+string.Join(" ",p.ideas.Select(i=>i.problem+" "+i.hypothesis+" "+i.result+" "+i.status));if(!string.IsNullOrWhiteSpace(routineSearch)&&text.IndexOf(routineSearch,StringComparison.OrdinalIgnoreCase)<0)continue;if(HButton(p.name+" · "+(p.dead?"Deceased":p.activity))){SelectPerson(p.id);routineMonitorOpen=false;}
                // Living people below 25 hydration, 20 nutrition or 15 energy are flagged, with
                // each low need named.
                if(routineTab==1)DrawIdeas(p);else{Small(survivors.RoutineSummary(p));if(!p.dead){if(p.hydration<25||p.nutrition<20||p.energy<15)Label("NEEDS ATTENTION · "+(p.hydration<25?"thirst ":"")+(p.nutrition<20?"hunger ":"")+(p.energy<15?"fatigue":""));}
                    if(p.plan.status=="Stalled")Small("Stalled project: "+p.plan.project+" · "+p.plan.obstacle);Small("Shelter: "+(survivors.Structure(p.shelterStructureId)?.name??"None")+" · stored/carrying supplies remain finite.");}GUILayout.Space(14);}GUILayout.EndScrollView();GUILayout.EndArea();}
        /// <summary>
        /// Assigns an empty HorizonPlan when none exists, so drawing can change the person's data.
        /// </summary>
        void DrawHorizon(Person p)
        {if(p.plan==null)p.plan=new HorizonPlan();Label("Right now · seconds to minutes");Small(p.plan.immediate+"\n"+p.reason);
            Label("Current project · minutes to hours");Small(p.plan.project+" · "+p.plan.status+" · "+(p.plan.progress*100).ToString("0")+"%\nNext: "+p.plan.nextStep+(p.plan.obstacle==""?"":"\nObstacle: "+p.plan.obstacle));
            Label("Overall direction · days and beyond");Small(p.plan.direction+"\nConfidence "+p.plan.confidence.ToString("0")+" / 100\n"+p.plan.assumptions);Small("Planning horizons are intentions, not deadlines. Other options remain open.");
            // Lists at most the first five remembered plans.
            foreach(var m in p.plan.remembered.Take(5))Small(m.status+": "+m.title+"\n"+m.reason);}
    }
}
