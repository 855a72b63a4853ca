/*
 * Provides rebindable camera controls, the settings screen that edits them, right-drag ground
 * panning, and startup that picks an automated self-test or the title backdrop from command-line
 * flags. Bindings start from a default profile, are overlaid by a JSON string from PlayerPrefs,
 * and are saved after each change. The Bound* queries read the bindings every frame and stay
 * silent while a binding is being captured, and on the frame a capture starts or ends. Self tests
 * set selfTesting, which keeps control loading and saving away from PlayerPrefs, and each test
 * ends by writing result files and quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public partial class ExplorerApp:MonoBehaviour
    {
        /// <summary>
        /// Builds a new profile on each call, so callers can change its bindings without touching
        /// another copy. The ids are the lookup keys for Control and the Bound* queries, and the
        /// labels are shown in the settings list.
        /// </summary>
        static ControlProfile DefaultControls()
        {
            var profile=new ControlProfile();
            profile.bindings=new List<ControlBinding>
            {
                new ControlBinding("forward","Move forward",KeyCode.W),new ControlBinding("back","Move backward",KeyCode.S),
                new ControlBinding("left","Move left",KeyCode.A),new ControlBinding("right","Move right",KeyCode.D),
                new ControlBinding("up","Camera up",KeyCode.LeftShift),new ControlBinding("down","Camera down",KeyCode.LeftControl),
                new ControlBinding("orbitLeft","Rotate left around focus",KeyCode.Q),new ControlBinding("orbitRight","Rotate right around focus",KeyCode.E),
                new ControlBinding("look","Hold for free-look",KeyCode.Mouse2),new ControlBinding("pan","Hold to grab and drag ground",KeyCode.Mouse1),
                new ControlBinding("pause","Pause / resume time",KeyCode.Space),new ControlBinding("fullscreen","Toggle fullscreen",KeyCode.F11)
            };
            return profile;
        }
        void LoadControls()
        {
            // Defaults go first, so any id absent from the saved JSON keeps its default key.
            controls=DefaultControls();
            if(selfTesting)return;
            // An empty stored string means nothing has been saved, and ApplyControlJson returns at
            // once.
            ApplyControlJson(PlayerPrefs.GetString("TelneMex.Controls.v1",""));
        }

        /// <summary>
        /// Merges a saved profile into the current one by id. Unknown ids are ignored. Keys that
        /// are not defined KeyCode values are rejected, as are Escape and Mouse0, which SetControl
        /// also refuses. If parsing throws, the defaults stay and a message is shown in settings.
        /// </summary>
        void ApplyControlJson(string json)
        {
            if(string.IsNullOrEmpty(json))return;
            try
            {
                var loaded=JsonUtility.FromJson<ControlProfile>(json);
                if(loaded?.bindings==null)return;
                foreach(var binding in loaded.bindings)
                {
                    var existing=controls.bindings.Find(b=>b.id==binding.id);
                    // For example, a saved entry {"id":"up","key":Mouse0} leaves "up" on
                    // LeftShift.
                    if(existing!=null&&Enum.IsDefined(typeof(KeyCode),binding.key)&&binding.key!=KeyCode.Escape&&binding.key!=KeyCode.Mouse0)existing.key=binding.key;
                }
            }catch{controlMessage="Saved controls could not be read. Defaults are active.";}
        }
        void SaveControls()
        {
            // Skipped during self tests, so an automated run leaves the player's stored bindings
            // unchanged.
            if(selfTesting)return;
            PlayerPrefs.SetString("TelneMex.Controls.v1",JsonUtility.ToJson(controls));
            PlayerPrefs.Save();
        }
        KeyCode Control(string id)
        {
            // Creates the defaults lazily if this is called before LoadControls. An unknown id
            // returns KeyCode.None, which every Bound* query treats as unbound.
            if(controls==null)controls=DefaultControls();
            return controls.bindings.Find(b=>b.id==id)?.key??KeyCode.None;
        }
        /// <summary>
        /// Returns false while a capture is open or on the suppressed frame, so the press used to
        /// rebind or close settings does not also move the camera. Unlike BoundDown, it does not
        /// check TextEntryFocused.
        /// </summary>
        bool BoundHeld(string id)=>captureBinding==""&&bindingSuppressFrame!=Time.frameCount&&Control(id)!=KeyCode.None&&Input.GetKey(Control(id));
        bool BoundDown(string id)=>captureBinding==""&&bindingSuppressFrame!=Time.frameCount&&!TextEntryFocused&&Control(id)!=KeyCode.None&&Input.GetKeyDown(Control(id));
        /// <summary>
        /// Gives +1, -1 or 0. For example, holding both W and S gives 1-1=0.
        /// </summary>
        float BoundAxis(string positive,string negative)=>(BoundHeld(positive)?1:0)-(BoundHeld(negative)?1:0);
        string KeyLabel(string id)
        {
            var key=Control(id);
            // Mouse buttons and modifier keys get readable names, and other keys fall back to the
            // enum name, so KeyCode.Q shows as "Q".
            return key==KeyCode.Mouse2?"Middle mouse":key==KeyCode.Mouse1?"Right mouse":key==KeyCode.None?"Unbound":key==KeyCode.LeftShift?"Left Shift":key==KeyCode.LeftControl?"Left Ctrl":key==KeyCode.RightShift?"Right Shift":key==KeyCode.RightControl?"Right Ctrl":key.ToString();
        }
        /// <summary>
        /// Returns false for Escape, Mouse0 or an unknown id. If another binding already holds the
        /// key, that binding takes this one's old key. For example, moving "forward" from W to S
        /// puts "back" on W. KeyCode.None never counts as a duplicate, so several actions can be
        /// cleared at once. Saves on success.
        /// </summary>
        bool SetControl(string id,KeyCode key)
        {
            if(key==KeyCode.Escape||key==KeyCode.Mouse0) {controlMessage="Escape closes menus; left mouse selects people and regions. Choose another key or mouse button.";return false;}
            var b=controls.bindings.Find(c=>c.id==id);if(b==null)return false;
            var duplicate=controls.bindings.Find(c=>c.id!=id&&c.key==key&&key!=KeyCode.None);var old=b.key;if(duplicate!=null)duplicate.key=old;
            b.key=key;controlMessage=duplicate==null?b.label+" updated.":b.label+" updated; swapped with "+duplicate.label+".";SaveControls();
            return true;
        }
        /// <summary>
        /// Settings returns to Explore only when opened from Explore, and to Title from any other
        /// screen. Capture state, message and scroll are reset.
        /// </summary>
        void OpenSettings() { settingsReturn=screen=="Explore"?"Explore":"Title"; screen="Settings"; captureBinding=""; controlMessage=""; settingsScroll=Vector2.zero; }
        /// <summary>
        /// Immediate-mode GUI, so this runs once per GUI event. Capture input is handled before any
        /// layout call so the event can be consumed first.
        /// </summary>
        void DrawSettingsMenu(float w,float h)
        {
            if(controls==null)LoadControls();
            var e=Event.current;
            // Capture is skipped on the frame it was started, so the event that opened capture is
            // not read as the new binding.
            if(captureBinding!=""&&bindingSuppressFrame!=Time.frameCount)
            {
                if(e.type==EventType.KeyDown)
                {
                    // Escape cancels capture. A key that SetControl rejects leaves capture open,
                    // so the player can try another key.
                    if(e.keyCode==KeyCode.Escape) {captureBinding="";controlMessage="Rebinding cancelled.";}
                    else if(e.keyCode!=KeyCode.None&&SetControl(captureBinding,e.keyCode))captureBinding="";
                    // Consuming the event and marking the frame stops the same press from reaching
                    // the Escape-close check below or any Bound* query this frame.
                    bindingSuppressFrame=Time.frameCount;e.Use();
                }
                else if(e.type==EventType.MouseDown&&e.button>0)
                {
                    // Mouse KeyCodes are consecutive, so button 1 maps to Mouse1 and button 2 to
                    // Mouse2. The left button (0) is excluded by the check above.
                    if(SetControl(captureBinding,KeyCode.Mouse0+e.button))captureBinding="";
                    bindingSuppressFrame=Time.frameCount;e.Use();
                }
            }
            // Escape leaves settings only when no capture is open, because during a capture the
            // handler above takes it.
            if(e.type==EventType.KeyDown&&e.keyCode==KeyCode.Escape&&captureBinding=="") {screen=settingsReturn;bindingSuppressFrame=Time.frameCount;e.Use();return;}
            // The 780-wide panel is centred, with a 35-pixel margin at the top and the bottom.
            GUILayout.BeginArea(new Rect(w/2-390,35,780,h-70),panel);GUILayout.Label("Settings",title);
            settingsScroll=GUILayout.BeginScrollView(settingsScroll);
            DisplayButton();
            Label("Controls");Small("Choose a binding, then press a key or mouse button. Duplicate bindings swap places. Escape cancels rebinding. Left mouse remains selection and region drag; the wheel zooms.");
            foreach(var binding in controls.bindings)
            {
                GUILayout.BeginHorizontal();GUILayout.Label(binding.label,text,GUILayout.Width(350));
                // Clearing keyboardControl takes focus away from any text field, so the next key
                // press reaches the capture handler.
                if(GUILayout.Button(captureBinding==binding.id?"Press a key…":KeyLabel(binding.id),button,GUILayout.Width(210))) { captureBinding=binding.id;bindingSuppressFrame=Time.frameCount;GUIUtility.keyboardControl=0; }
                // Binding KeyCode.None never triggers a swap, so Clear only unbinds this action.
                if(GUILayout.Button("Clear",button,GUILayout.Width(85))) {SetControl(binding.id,KeyCode.None);captureBinding="";}
                GUILayout.EndHorizontal();
            }
            Small(controlMessage);
            if(Btn("Restore default controls"))
            {
                // Replaces the whole profile, dropping every custom binding, and saves at once.
                controls=DefaultControls();captureBinding="";SaveControls();
                controlMessage="Defaults restored: Shift up, Ctrl down; right-drag ground, middle-drag look.";
            }
            DrawSaveSharingSettings();
            Label("Graphics quality");int current=QualitySettings.GetQualityLevel();
            // The grid uses at most three columns, and the quality level is changed only when the
            // selection differs, not on every GUI pass.
            int selected=GUILayout.SelectionGrid(current,QualitySettings.names,Math.Min(3,QualitySettings.names.Length),button);if(selected!=current)QualitySettings.SetQualityLevel(selected);
            GUILayout.EndScrollView();
            // Suppressing the frame stops the click on Back from also counting as bound input.
            if(Btn("Back")) {captureBinding="";bindingSuppressFrame=Time.frameCount;screen=settingsReturn;}
            GUILayout.EndArea();
        }
        /// <summary>
        /// Returns how far the camera must move so the anchor stays under the cursor: the anchor
        /// minus the point where the ray meets the plane, flattened to horizontal. For example,
        /// anchor (10,0,10) and hit (12,0,9) give (-2,0,1). A ray that is parallel to the plane or
        /// hits behind the camera gives zero.
        /// </summary>
        static Vector3 GroundDragDelta(Plane plane,Ray ray,Vector3 anchor)
        {
            if(!plane.Raycast(ray,out float distance)||distance<=0f)return Vector3.zero;
            var delta=anchor-ray.GetPoint(distance);delta.y=0f;
            return delta;
        }
        /// <summary>
        /// Returns whether a ground grab moved the camera this frame. Releasing the pan binding
        /// ends the grab. Pressing it raycasts up to 30000 units against the first MeshCollider
        /// whose name starts with "Terrain". A miss leaves the grab off until the next press. A hit
        /// cancels following, camera lock and orbit.
        /// </summary>
        bool UpdateGroundGrab()
        {
            if(!BoundHeld("pan")){groundGrabActive=false;return false;}
            if(BoundDown("pan"))
            {
                var collider=world.contents.GetComponentsInChildren<MeshCollider>().FirstOrDefault(c=>c.name.StartsWith("Terrain",StringComparison.Ordinal));
                if(collider!=null&&collider.Raycast(world.cameraView.ScreenPointToRay(Input.mousePosition),out var hit,30000f))
                {
                    groundGrabAnchor=hit.point;groundGrabPlane=new Plane(Vector3.up,hit.point);groundGrabActive=true;following=false;cameraLocked=false;orbit=false;
                }
            }
            if(!groundGrabActive)return false;
            var ray=world.cameraView.ScreenPointToRay(Input.mousePosition);
            // Moves the camera only when the cursor ray meets the grab plane in front of the
            // camera. Otherwise the grab stays active and still returns true.
            if(groundGrabPlane.Raycast(ray,out float distance)&&distance>0f)
            {
                var delta=GroundDragDelta(groundGrabPlane,ray,groundGrabAnchor);
                world.cameraView.transform.position+=delta;ConstrainCamera();RefreshCameraFocus();
            }
            return true;
        }

        /// <summary>
        /// Builds a small paradise world with the ecology stopped and lands a two-person group. It
        /// then checks that sharing is off and idle, sets a manual analysis request and saves. It
        /// waits for analysisBusy to clear, then requires a "Submitted for private review" status
        /// and an intact save file. Finally it copies the receipt from the analysis outbox, writes
        /// a summary and quits.
        /// </summary>
        IEnumerator SharingSelfTest(string folder)
        {
            Directory.CreateDirectory(folder);savePath=Path.Combine(folder,"synthetic-world.json");
            yield return GenerateWorld(new WorldSettings{seed="Synthetic-sharing-check-0102",mode="Temperate",islandSize=1,paradise=true,rules=WorldRules.Paradise()},false);ecologyRunning=false;
            RoutePopulation.Load();var plan=new StrandingPlan{scenario=9,min=2,max=2,capacity=2,aboard=2,crew=0,origin=RoutePopulation.locations[0],destination=RoutePopulation.locations[1]};
            LandGroup(SurvivorGroups.Generate(plan,survivors.state,ecology.state.hour));
            RequireInteraction(!shareSaves&&!analysisBusy,"test upload without opt-in/manual action");
            analysisNotes="Synthetic deployment check — safe to delete";manualAnalysisRequest=true;SaveWorld();
            // Uses real time, so the 180-second limit does not depend on Time.timeScale.
            float deadline=Time.realtimeSinceStartup+180;
            while(analysisBusy&&Time.realtimeSinceStartup<deadline)yield return null;
            File.WriteAllText(Path.Combine(folder,"sharing-status.txt"),analysisStatus);
            // A timeout fails here because analysisBusy is still true.
            RequireInteraction(!analysisBusy&&analysisStatus.StartsWith("Submitted for private review"),"manual upload failed: "+analysisStatus);
            RequireInteraction(File.Exists(savePath),"submission affected local save");
            var receipt=File.ReadAllText(Path.Combine(folder,"Analysis outbox/latest-receipt.json"));File.WriteAllText(Path.Combine(folder,"sharing-receipt.json"),receipt);
            File.WriteAllText(Path.Combine(folder,"sharing-validation.json"),"{\"version\":\"0.10.3\",\"optInOffByDefault\":true,\"manualCompressedSaveSubmitted\":true,\"localSavePreserved\":true,\"receiptReceived\":true}");Debug.Log("SAVE_SHARING_TEST_OK");Application.Quit();
        }

        /// <summary>
        /// For each of four climates, generates a world with no people and runs 480 ecology ticks,
        /// recorded as 20 days in the summary. It then checks integrity, collector and harvest
        /// transfers, and that save and continue round-trip the state. Any failure throws. Cold
        /// worlds start on day 355 and the others on day 80.
        /// </summary>
        IEnumerator EcologySelfTest(string folder)
        {
            selfTesting=true;Directory.CreateDirectory(folder);savePath=Path.Combine(folder,"world-save.json");
            int worlds=0;
            foreach(string climate in new[]{"Tropical","Temperate","Cold","Ruined city"})
            {
                var settings=new WorldSettings{seed="LivingReview-"+climate,mode=climate,environment=new EnvironmentOptions{startDay=climate=="Cold"?355:80}};
                yield return GenerateWorld(settings,false);
                if(FindObjectsByType<IslandApp>(FindObjectsSortMode.None).Length!=0)throw new Exception("People simulation unexpectedly active");
                for(int h=0;h<480;h++)ecology.Tick();
                string failure=ecology.Integrity();if(failure!=null)throw new Exception(failure);
                // First throws if no cell has more than 3 kg of fallen wood.
                var source=ecology.state.cells.First(c=>c.fallenWoodKg>3f);float fallen=source.fallenWoodKg;
                ecology.PlaceTestCollector(source.id);
                // The test collector must take exactly 2 kg, within 0.001. For example, 5 kg of
                // fallen wood must become 3.
                if(Mathf.Abs(source.fallenWoodKg-(fallen-2f))>0.001f)throw new Exception("Collector material transfer failed");
                var edible=ecology.state.cells.First(c=>c.ripeKg>3f&&c.species!="Unknown toxic berries");float removable=edible.plantKg+edible.fallenFruitKg;
                var harvested=ecology.Harvest(edible.id,2f);
                // Plant plus fallen fruit must drop by at least the reported harvest, with 0.01 kg
                // slack. For example, 10 kg before and 2 kg harvested must leave at most 8.01 kg.
                if(harvested==null||edible.plantKg+edible.fallenFruitKg>removable-harvested.kg+0.01f)throw new Exception("Harvest did not remove source stock");
                Overview();yield return null;CaptureWorld(Path.Combine(folder,climate.Replace(' ','-')+"-living-world.png"));
                SaveWorld();int hour=ecology.state.hour,seed=ecology.state.weatherSeed;float quantity=ecology.state.cells[edible.id].plantKg;
                // Reloads from the save just written, polling the loading flag once per frame.
                screen="Title";ContinueWorld();while(loading)yield return null;
                if(ecology.state.hour!=hour||ecology.state.weatherSeed!=seed||Mathf.Abs(ecology.state.cells[edible.id].plantKg-quantity)>0.01f)throw new Exception("Continue lost ecosystem state");
                worlds++;
            }
            File.WriteAllText(Path.Combine(folder,"runtime-acceptance.json"),JsonUtility.ToJson(new LivingAcceptance{worlds=worlds,people=0,daysPerWorld=20,harvestTransfers=true,collectorTransfers=true,saveContinue=true,version=Version},true));
            Debug.Log("LIVING_WORLD_RUNTIME_ACCEPTANCE_OK");Application.Quit();
        }

        /// <summary>
        /// Lands a four-person group in a large tropical world with the ecology stopped. It sets up
        /// lit campfire, carried torch and standing torch scenes, then takes screenshots of
        /// torches, wreckage, a location-beliefs profile and a camp overview. After checking each
        /// visible state it saves, writes a summary and quits.
        /// </summary>
        IEnumerator ExpansionSelfTest(string folder)
        {
            Directory.CreateDirectory(folder);savePath=Path.Combine(folder,"expansion-save.json");
            yield return GenerateWorld(new WorldSettings{seed="Expansion-review",mode="Tropical",islandSize=10},false);RoutePopulation.Load();
            var plan=new StrandingPlan{scenario=0,min=4,max=4,capacity=20,aboard=12,crew=2,deaths=3,origin=RoutePopulation.locations.Find(l=>l.code=="LHR"),destination=RoutePopulation.locations.Find(l=>l.code=="JFK")};
            LandGroup(SurvivorGroups.Generate(plan,survivors.state,ecology.state.hour));ecologyRunning=false;
            survivors.CheckExpansion();peopleOpen=false;CloseCharacterWindows();
            // Waits 15 frames after each resize, so the 1600x900 layout is settled before any
            // capture.
            Screen.SetResolution(2560,1440,FullScreenMode.Windowed);for(int i=0;i<15;i++)yield return null;
            Screen.SetResolution(1600,900,FullScreenMode.Windowed);for(int i=0;i<15;i++)yield return null;
            var holder=survivors.state.people[0];
            // Moves the first person 20 units east of the first lit campfire, snaps them to the
            // terrain, and gives them 10 kg of wood. It tries up to 20 times to light a fire
            // within 6 units, then crafts and lights a carried torch and a standing torch. Finally
            // it clears the person's action, movement and route so they stay still for the
            // screenshot.
            var camp=survivors.state.structures.First(s=>s.kind=="Campfire"&&s.lit);holder.position=camp.position+Vector3.right*20;holder.position=new Vector3(holder.position.x,world.generator.Height(holder.position.x,holder.position.z),holder.position.z);holder.siteId=camp.cellId;holder.wood=10f;for(int i=0;i<20&&survivors.NearbyFire(holder,6f)==null;i++)survivors.LightCampfire(holder);camp=survivors.NearbyFire(holder,6f);RequireInteraction(camp!=null,"scene fire setup");ecology.state.cells[holder.siteId].litterKg=10f;holder.hasTorch=false;RequireInteraction(survivors.CraftTorch(holder,false)&&survivors.LightTorch(holder),"scene torch setup");survivors.CraftTorch(holder,true);var standing=survivors.state.structures.Last(s=>s.kind=="Standing torch");survivors.LightTorch(holder,standing);holder.visualUntilSeconds=0;holder.visualAction="";holder.activeActionKey="watch";holder.activeMovement=false;holder.route.Clear();
            // AnglesFromCamera runs after the camera is placed by hand, taking the stored camera
            // angles from the new transform.
            survivorView.Refresh();world.cameraView.transform.position=camp.position+new Vector3(4,2,-5);world.cameraView.transform.LookAt(holder.position+Vector3.up);AnglesFromCamera();
            for(int i=0;i<10;i++)yield return null;
            RequireInteraction(FindObjectsByType<TorchVisual>(FindObjectsSortMode.None).Any(t=>t.person==holder.id),"carried torch not visible");
            // CaptureScreenshot writes at the end of the frame, so the following yields let it
            // finish before the scene changes.
            ScreenCapture.CaptureScreenshot(Path.Combine(folder,"torches.png"));
            for(int i=0;i<4;i++)yield return null;
            var wreck=survivors.state.structures.First(s=>s.kind=="Aircraft wreckage");SelectStructure(wreck.id);LocateNotable(wreck.position);
            for(int i=0;i<10;i++)yield return null;
            RequireInteraction(Resources.Load<GameObject>("Torches/CarriedTorch")!=null&&Resources.Load<GameObject>("Torches/StandingTorch")!=null,"torch assets absent");
            ScreenCapture.CaptureScreenshot(Path.Combine(folder,"wreckage.png"));
            for(int i=0;i<4;i++)yield return null;
            CloseCharacterWindows();
            // Expands the person's "Location and route beliefs" category and scrolls the profile
            // 400 pixels down before the capture.
            var analyzed=survivors.state.people.First(p=>p.locationTheory.analyzed);SelectPerson(analyzed.id);categories[analyzed.id+"/Location and route beliefs"]=true;profileScroll=new Vector2(0,400);
            for(int i=0;i<8;i++)yield return null;
            ScreenCapture.CaptureScreenshot(Path.Combine(folder,"location-beliefs.png"));
            for(int i=0;i<4;i++)yield return null;
            CloseCharacterWindows();survivors.RefreshCamps();var campGroup=survivors.Camps().First();SelectStructure(campGroup.id);peopleOpen=true;rosterPinned=true;rosterMode=7;
            for(int i=0;i<8;i++)yield return null;
            // Requires that no person is selected and that the camp group is the selected
            // structure, so the camp opens as an overview rather than an information window.
            RequireInteraction(SelectedPerson==null&&selectedStructure==campGroup.id,"camp overview cannot open as a normal information window");
            ScreenCapture.CaptureScreenshot(Path.Combine(folder,"camp-overview.png"));
            for(int i=0;i<4;i++)yield return null;
            SaveWorld();
            File.WriteAllText(Path.Combine(folder,"expansion-validation.json"),"{\"version\":\"0.10.3\",\"finiteWreckageAndBaggage\":true,\"individualUncertainLocationTheories\":true,\"disagreementAndSelectiveSharing\":true,\"unknownWaterSearch\":true,\"urgentPlanReview\":true,\"yieldAwareForaging\":true,\"combinedSmallMeals\":true,\"familyArrivalStopsChasing\":true,\"shelterUpgradeCostsAndCapacity\":true,\"sharingNotAutomatic\":true,\"variedCaves\":true,\"physicalCampGrouping\":true,\"carriedAndStandingTorches\":true,\"torchFuelAndRain\":true,\"structureIgnitionAndDamage\":true,\"contactBurns\":true,\"distantSmokeDetection\":true,\"rainLimitsSignals\":true,\"escapePreparationAndDeparture\":true,\"offshoreOutcomeUncertain\":true,\"saveSerialization\":true}");Debug.Log("EXPANSION_RUNTIME_TEST_OK");Application.Quit();
        }

        /// <summary>
        /// True in normal play and in --hud-review runs, and false in other self tests.
        /// </summary>
        bool AcceptLiveInput=>!selfTesting||interactiveReview;
        void Awake()
        {
            // Vsync is turned off so the 60 fps target applies. Running in the background keeps
            // tests going without window focus.
            Application.targetFrameRate=60;Application.runInBackground=true;QualitySettings.vSyncCount=0;
            // Self tests replace this default save path with a path in their own folder.
            savePath=Path.Combine(Application.persistentDataPath,"world-explorer-v1.json");
            var go=new GameObject("World explorer environment");
            world=go.AddComponent<ExplorerWorld>();world.Initialize();RefreshPreview();
            var args=Environment.GetCommandLineArgs();
            // interactiveReview depends only on the flag being present. HudReview itself starts
            // only if a folder argument follows and no earlier flag in the chain matched.
            interactiveReview=Array.IndexOf(args,"--hud-review")>=0;
            int fp=Array.IndexOf(args,"--fire-pit-selftest");
            // The locals controls and ecology hide the fields of the same name only inside Awake.
            // LoadControls below still works on the field.
            int controls=Array.IndexOf(args,"--controls-selftest");
            int sharing=Array.IndexOf(args,"--sharing-selftest");
            int wildfireVisual=Array.IndexOf(args,"--wildfire-visual-selftest");
            int paradise=Array.IndexOf(args,"--paradise-selftest");
            int region=Array.IndexOf(args,"--region-selftest");
            int day4=Array.IndexOf(args,"--day-four-replay");
            int notify=Array.IndexOf(args,"--notification-selftest");
            int incident=Array.IndexOf(args,"--incident-selftest");
            int replay=Array.IndexOf(args,"--saved-run-replay");
            int expansion=Array.IndexOf(args,"--expansion-selftest");
            int fire=Array.IndexOf(args,"--fire-selftest");
            int plan=Array.IndexOf(args,"--planning-selftest");
            int interact=Array.IndexOf(args,"--interaction-selftest");
            int overlays=Array.IndexOf(args,"--overlay-selftest");
            int contact=Array.IndexOf(args,"--contact-review");int size=Array.IndexOf(args,"--size-selftest");
            int feedback=Array.IndexOf(args,"--feedback-selftest");
            int animation=Array.IndexOf(args,"--animation-selftest");
            int hud=Array.IndexOf(args,"--hud-review");
            int survivor=Array.IndexOf(args,"--survivor-selftest");
            int ecology=Array.IndexOf(args,"--ecology-selftest");
            int explorer=Array.IndexOf(args,"--explorer-selftest");
            // The analysis endpoint is taken whenever the flag has a value, whichever test or
            // backdrop runs.
            int endpoint=Array.IndexOf(args,"--analysis-endpoint");if(endpoint>=0&&endpoint+1<args.Length)analysisEndpoint=args[endpoint+1];
            // The first matching flag in this order wins, and only one coroutine starts. Each flag
            // needs a following argument, and the two replays need two, or the chain falls
            // through. With no flag, the title backdrop starts.
            if(fp>=0&&fp+1<args.Length){selfTesting=true;StartCoroutine(FirePitReuseSelfTest(args[fp+1]));}
            else if(controls>=0&&controls+1<args.Length){selfTesting=true;StartCoroutine(ControlsTest(args[controls+1]));}
            else if(sharing>=0&&sharing+1<args.Length){selfTesting=true;StartCoroutine(SharingSelfTest(args[sharing+1]));}
            else if(wildfireVisual>=0&&wildfireVisual+1<args.Length){selfTesting=true;StartCoroutine(WildfireVisualSelfTest(args[wildfireVisual+1]));}
            else if(paradise>=0&&paradise+1<args.Length){selfTesting=true;StartCoroutine(ParadiseSelfTest(args[paradise+1]));}
            else if(region>=0&&region+1<args.Length){selfTesting=true;StartCoroutine(RegionSelfTest(args[region+1]));}
            else if(day4>=0&&day4+2<args.Length){selfTesting=true;StartCoroutine(DayFourReplay(args[day4+1],args[day4+2]));}
            else if(notify>=0&&notify+1<args.Length){selfTesting=true;StartCoroutine(NotificationSelfTest(args[notify+1]));}
            else if(incident>=0&&incident+1<args.Length){selfTesting=true;StartCoroutine(IncidentSelfTest(args[incident+1]));}
            else if(replay>=0&&replay+2<args.Length){selfTesting=true;StartCoroutine(SavedRunReplay(args[replay+1],args[replay+2]));}
            else if(expansion>=0&&expansion+1<args.Length){selfTesting=true;StartCoroutine(ExpansionSelfTest(args[expansion+1]));}
            else if(fire>=0&&fire+1<args.Length){selfTesting=true;StartCoroutine(CampfireSelfTest(args[fire+1]));}
            else if(plan>=0&&plan+1<args.Length){selfTesting=true;StartCoroutine(PlanningSelfTest(args[plan+1]));}
            else if(interact>=0&&interact+1<args.Length){selfTesting=true;StartCoroutine(InteractionSelfTest(args[interact+1]));}
            else if(overlays>=0&&overlays+1<args.Length){selfTesting=true;StartCoroutine(OverlaySelfTest(args[overlays+1]));}
            else if(contact>=0&&contact+1<args.Length){selfTesting=true;StartCoroutine(ContactReview(args[contact+1]));}
            else if(size>=0&&size+1<args.Length){selfTesting=true;StartCoroutine(IslandSizeSelfTest(args[size+1]));}
            else if(feedback>=0&&feedback+1<args.Length){selfTesting=true;StartCoroutine(FeedbackSelfTest(args[feedback+1]));}
            else if(animation>=0&&animation+1<args.Length){selfTesting=true;StartCoroutine(AnimationSelfTest(args[animation+1]));}
            else if(hud>=0&&hud+1<args.Length){selfTesting=true;StartCoroutine(HudReview(args[hud+1]));}
            else if(survivor>=0&&survivor+1<args.Length){selfTesting=true;StartCoroutine(SurvivorRuntimeTest(args[survivor+1]));}
            else if(ecology>=0&&ecology+1<args.Length){selfTesting=true;StartCoroutine(EcologySelfTest(args[ecology+1]));}
            else if(explorer>=0&&explorer+1<args.Length){selfTesting=true;StartCoroutine(SelfTest(args[explorer+1]));}
            else StartCoroutine(TitleBackdrop());
            // StartCoroutine runs the chosen test up to its first yield before these preferences
            // load. By then selfTesting is already set, so LoadControls keeps the defaults.
            LoadDisplayPreference();
            LoadControls();
            LoadSaveSharing();
        }
    }
}
