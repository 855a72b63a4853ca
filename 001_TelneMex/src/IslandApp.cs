/*
 * Runs the island survival game's main screen: it loads or starts a run, advances the simulation
 * in whole-hour ticks while playing, and draws every panel with Unity's immediate-mode GUI. Frame
 * time builds up in a fraction, and each whole unit becomes one IslandSimulation.Tick, with
 * periodic saves to a JSON file in persistent data. An IslandWorld component created here mirrors
 * the state in 3D and reads back through its app reference. New survivors arrive only through the
 * arrival panel: the player builds a draft Incident, generates a preview, and then commits it. The
 * editor works on a JSON copy of resident 1 until the player applies it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public class IslandApp : MonoBehaviour
    {
        public IslandSimulation sim = new IslandSimulation();
        public IslandWorld world;
        public int selectedId = 1;
        public bool playing;
        public float speed = 1;
        public bool editing;
        public float fraction;
        private int tab;
        private int scenario;
        private int editTab;
        private int manifestIndex;
        private bool arrivalOpen;
        private bool confirmReset;
        private Vector2 scroll;
        private Vector2 editScroll;
        private Vector2 arrivalScroll;
        private LocationData origin;
        private LocationData destination;
        private string message = "";
        private string searchFrom = "London";
        private string searchTo = "New York";
        private Incident draft;
        private List<Person> prepared;
        private string profileError = "";
        private Person editCopy;
        private string preparedSignature = "";
        private GUIStyle panel, title, heading, label, small, button, selectedButton, field;
        private bool styled;
        private Texture2D panelTexture;
        private Texture2D buttonTexture, selectTexture;
        private float guiScale = 1;
        private string savePath;
        /// <summary>
        /// Falls back to the first resident when no one has selectedId, and gives null only when
        /// the people list is empty.
        /// </summary>
        public Person Selected => sim.state.people.Find(p => p.id == selectedId) ?? sim.state.people.FirstOrDefault();

        /// <summary>
        /// Runs once after the first scene loads, so the game starts without a component placed in
        /// the scene.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            // Does nothing while an ExplorerApp exists, and creates at most one IslandApp.
            if(FindFirstObjectByType<ExplorerApp>() != null) return;
            if(FindFirstObjectByType<IslandApp>() == null) new GameObject("TelneMex").AddComponent<IslandApp>();
        }

        private void Awake()
        {
            Application.targetFrameRate = 60;
            savePath = Path.Combine(Application.persistentDataPath, "telnemex-island.json");
            // Location data must be loaded before the LHR and JFK lookups below and before any
            // draft is built.
            RoutePopulation.Load();
            try
            {
                if(File.Exists(savePath))
                {
                    var loaded = JsonUtility.FromJson<IslandSave>(File.ReadAllText(savePath));
                    // A save is used only when it has version 1 and at least one resident; any
                    // other parsed result starts a fresh run.
                    if(loaded != null && loaded.version == 1 && loaded.people.Count > 0) sim.state = loaded;
                    else sim.Reset();
                }
                else sim.Reset();
            }
            catch(Exception e)
            {
                sim.Reset();
                // Only memory is reset here. The next Save copies the unreadable file to .bak
                // before it writes over it.
                message = "Could not read saved run; existing save was left on disk. " + e.Message;
            }
            var go = new GameObject("Island environment");
            world = go.AddComponent<IslandWorld>();
            world.app = this;
            world.Create();
            // Find gives null when a code is missing, and the pickers then show "No location
            // selected".
            origin = RoutePopulation.locations.Find(x => x.code == "LHR");
            destination = RoutePopulation.locations.Find(x => x.code == "JFK");
            NewDraft();
        }

        /// <summary>
        /// Builds the default 100-seat incident for the current scenario and drops any preview, so
        /// that a preview can never be committed against another draft.
        /// </summary>
        private void NewDraft()
        {
            draft = new Incident
            {
                capacity=100, passengers=94, crew=6, survivors=3, deaths=97, missing=0,
                origin=origin, destination=destination, transport=ProfileCatalog.Scenarios[scenario]
            };
            prepared=null;
        }

        private void Update()
        {
            if(playing && !editing)
            {
                // The frame time is capped at 0.2 s before speed is applied, so one frame adds at
                // most 0.2 × 30 = 6 hours. For example, a 0.1 s frame at 12× adds 1.2, which runs
                // one tick and leaves 0.2.
                fraction += Mathf.Min(Time.unscaledDeltaTime, .2f) * speed;
                int guard = 0;
                // The guard stops one frame after 100 ticks, and any excess stays in fraction for
                // later frames.
                while(fraction >= 1 && guard++ < 100)
                {
                    fraction -= 1;
                    sim.Tick();
                    // Saves when the hour counter after a tick is a multiple of 6, rather than on
                    // every tick.
                    if(sim.state.hour % 6 == 0) Save();
                }
                // Auto-pauses once no one is alive, so time does not keep running on an empty
                // island.
                if(sim.Living == 0) playing = false;
            }
            // Syncs every frame even while paused, so camera and actors still update during
            // editing.
            world.Sync();
            // Space is ignored while an overlay is open, which keeps typing in its text fields
            // from toggling play.
            if(Input.GetKeyDown(KeyCode.Space) && !editing && !arrivalOpen)
            {
                playing = !playing;
                if(!playing) Save();
            }
            if(Input.GetKeyDown(KeyCode.Escape)) editing = arrivalOpen = false;
        }

        /// <summary>
        /// Writes to a temporary file first, then copies any current save to .bak, and only then
        /// replaces the save. An interrupted write therefore leaves the previous file or its backup
        /// intact.
        /// </summary>
        public void Save()
        {
            try
            {
                var temp = savePath + ".tmp";
                File.WriteAllText(temp, JsonUtility.ToJson(sim.state, true));
                if(File.Exists(savePath)) File.Copy(savePath, savePath + ".bak", true);
                File.Copy(temp, savePath, true);
                File.Delete(temp);
            }
            catch(Exception e) { message = "Save failed: " + e.Message; }
        }

        private void OnApplicationQuit() { Save(); }

        /// <summary>
        /// Makes a 1×1 solid-colour texture that GUI styles use as a background. Apply uploads the
        /// pixel so that it actually draws.
        /// </summary>
        private Texture2D Texture(Color color)
        {
            var texture = new Texture2D(1,1);
            texture.SetPixel(0,0,color);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// GUI.skin can only be read inside OnGUI, so the styles are built on the first OnGUI call,
        /// and the styled flag keeps them from being rebuilt.
        /// </summary>
        private void Style()
        {
            if(styled) return;
            styled = true;
            panelTexture = Texture(new Color(.055f,.14f,.18f,.97f));
            buttonTexture = Texture(new Color(.14f,.27f,.30f));
            selectTexture = Texture(new Color(.70f,.79f,.62f));
            panel = new GUIStyle(GUI.skin.box){padding=new RectOffset(18,18,15,15)};
            panel.normal.background = panelTexture;
            label = new GUIStyle(GUI.skin.label){fontSize=15, wordWrap=true};
            label.normal.textColor = new Color(.90f,.94f,.90f);
            small = new GUIStyle(label){fontSize=13};
            small.normal.textColor = new Color(.65f,.77f,.77f);
            title = new GUIStyle(label){fontSize=28, fontStyle=FontStyle.Bold};
            heading = new GUIStyle(label){fontSize=18, fontStyle=FontStyle.Bold};
            button = new GUIStyle(GUI.skin.button){fontSize=14, padding=new RectOffset(10,10,8,8), wordWrap=true};
            button.normal.background = buttonTexture;
            button.normal.textColor = Color.white;
            selectedButton = new GUIStyle(button);
            selectedButton.normal.background = selectTexture;
            selectedButton.normal.textColor = new Color(.08f,.18f,.15f);
            field = new GUIStyle(GUI.skin.textField){fontSize=15, padding=new RectOffset(7,7,6,6)};
        }
        private bool Btn(string t,params GUILayoutOption[] o){ return GUILayout.Button(t,button,o); }
        private void Text(string t){ GUILayout.Label(t,label); }
        private void Tiny(string t){ GUILayout.Label(t,small); }
        private void Head(string t){ GUILayout.Label(t,heading); }

        private void OnGUI()
        {
            Style();
            // Scales a virtual 1600×900 layout by the smaller ratio so that it fits both
            // dimensions. At 1920×1080 the scale is 1.2 and W×H is 1600×900. At 1280×1024 the
            // scale is 0.8 and W×H is 1600×1280, so the extra height goes to the panels.
            guiScale = Mathf.Min(Screen.width/1600f, Screen.height/900f);
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one*guiScale);
            float W=Screen.width/guiScale,H=Screen.height/guiScale;
            GUILayout.BeginArea(new Rect(24,20,Mathf.Min(1000,W-490),90),panel);
            GUILayout.Label("TELNEMEX",title);
            Tiny("10 km² island · "+IslandSimulation.Time(sim.state.hour)+" · "+sim.Living+" living residents · "+(sim.Rain?"Rain":"Fair weather"));
            GUILayout.EndArea();

            GUILayout.BeginArea(new Rect(W-450,20,430,H-40),panel);
            GUILayout.BeginHorizontal();
            // Switching tabs resets the shared scroll position, because all three tab panels share
            // one scroll view.
            if(Btn("Person")){tab=0;scroll=Vector2.zero;} if(Btn("People")){tab=1;scroll=Vector2.zero;} if(Btn("Incidents")){tab=2;scroll=Vector2.zero;}
            GUILayout.EndHorizontal();
            scroll=GUILayout.BeginScrollView(scroll);
            if(tab==0) PersonPanel(); else if(tab==1) PeoplePanel(); else IncidentsPanel();
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            GUILayout.BeginArea(new Rect(24,H-150,Mathf.Min(1050,W-500),126),panel);
            GUILayout.BeginHorizontal();
            // Toggling play through the button always saves, unlike the Space key, which saves
            // only when pausing.
            if(Btn(playing?"Pause":"Play")){playing=!playing;Save();}
            // The active speed is drawn with the highlighted style. The comparison is exact, which
            // works because speed is only ever set from these same literals.
            foreach(float sp in new[]{1f,4f,12f,30f}) if(GUILayout.Button(sp+"×",speed==sp?selectedButton:button,GUILayout.Width(55))) speed=sp;
            // Pauses and clears the partial hour, so the manual step is not followed by an extra
            // tick from leftover fraction.
            if(Btn("+1 hour")){playing=false;fraction=0;sim.Tick();Save();}
            if(Btn("Overview")) world.Overview();
            if(Btn("Follow")) world.Follow();
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if(Btn("Introduce survivors")){playing=false;arrivalOpen=!arrivalOpen;editing=false;}
            if(Btn("Save")) Save();
            // A reset takes two clicks: the first only arms confirmReset, and the second resets
            // the run, clears actors, re-selects resident 1, and saves.
            if(Btn(confirmReset?"Confirm new run":"New run"))
            {
                if(confirmReset){sim.Reset();world.ClearActors();selectedId=1;playing=false;fraction=0;Save();confirmReset=false;}
                else confirmReset=true;
            }
            GUILayout.EndHorizontal();
            Tiny(string.IsNullOrEmpty(message)? "WASD: pan · Wheel: zoom · Right-drag: orbit · Space: play/pause · No automatic arrivals" : message);
            GUILayout.EndArea();
            // The overlays are drawn last so that they paint over the side and bottom panels.
            if(arrivalOpen) ArrivalPanel(W,H);
            if(editing) EditorPanel(W,H);
        }

        /// <summary>
        /// Shows a 0–100 value as rounded text plus a bar. For 73.6 the label reads "74%" and the
        /// fill covers 73.6% of the width, and values outside the range clamp the bar.
        /// </summary>
        private void Meter(string text,float value)
        {
            GUILayout.BeginHorizontal(); Tiny(text); GUILayout.FlexibleSpace(); Tiny(Mathf.RoundToInt(value)+"%"); GUILayout.EndHorizontal();
            var r=GUILayoutUtility.GetRect(1,5,GUILayout.ExpandWidth(true));
            GUI.DrawTexture(r,buttonTexture);
            GUI.DrawTexture(new Rect(r.x,r.y,r.width*Mathf.Clamp01(value/100),r.height),selectTexture);
            GUILayout.Space(6);
        }

        private void PersonPanel()
        {
            var p=Selected; if(p==null) return;
            Head(p.name);
            Tiny("Age "+p.age+" · "+p.career+" · "+p.education+" · "+p.experienceYears+" career years");
            Tiny(p.sex+" · "+p.gender+" · "+p.orientation);
            Tiny("Home: "+p.homeCountry+" · "+p.language);
            Tiny(p.household+" · "+p.familyStatus+" · "+p.children+" children / "+p.dependents+" dependents supported");
            // Only resident 1 gets an edit button; every other resident is shown as read-only.
            if(p.id==1 && Btn("Edit original survivor")) OpenEditor(p);
            else if(p.id!=1) Tiny("Game-generated person · profile is read-only");
            GUILayout.Space(8);
            Head(p.dead?"Deceased":(p.task?.title??"Taking stock"));
            Tiny(p.task?.reason??"");
            Meter("Condition",p.health);
            Meter("Hydration",p.hydration);
            Meter("Nutrition",p.nutrition);
            Meter("Energy",p.energy);
            Tiny(p.water.ToString("0.0")+" L water · "+p.food.ToString("0.0")+" meals · "+p.wood.ToString("0.0")+" wood");
            Tiny((p.shelter?"Lean-to":"No shelter")+" · "+(p.signal?"SOS visible":"No signal")+" · "+(p.fire?"Fire":"No fire"));
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            if(Btn("Journal")) editTab=0;
            if(Btn("Thoughts")) editTab=3;
            if(Btn("Attributes")) editTab=1;
            if(Btn("Bonds")) editTab=2;
            GUILayout.EndHorizontal();
            // editTab values: 0 is Journal, 3 is Thoughts, 1 is Attributes, and any other value
            // (2) falls to Bonds.
            if(editTab==0)
            {
                Tiny("Personal record · entries are chosen by this person, not a complete event log.");
                // Shows at most the first 40 journal entries in list order. Arrival loss notes are
                // inserted at index 0, so they appear at the top.
                foreach(var e in p.notes.Take(40))
                {
                    Tiny(IslandSimulation.Time(e.hour)+" · "+e.format);
                    if(!string.IsNullOrEmpty(e.text)) Text(e.text);
                    if(!string.IsNullOrEmpty(e.sketch)) Sketch(e.sketch);
                    GUILayout.Space(9);
                }
            }
            else if(editTab==3)
            {
                Head("What is on their mind"); Tiny("Simulated inner monologue · distinct from what they choose to record.");
                foreach(var e in p.thoughts.Take(20)){Tiny(IslandSimulation.Time(e.hour));Text(e.text);GUILayout.Space(8);}            
            }
            else if(editTab==1)
            {
                foreach(var group in ProfileCatalog.TraitGroups)
                {
                    // Each trait group starts with its heading, and the remaining entries are
                    // trait keys.
                    Head(group[0]);
                    foreach(var k in group.Skip(1)) Tiny(k+": "+Mathf.RoundToInt(p.Trait(k)));
                }
                Head("Skills");
                foreach(var k in p.skills) Tiny(k.key+": "+Mathf.RoundToInt(k.value));
                Head("Changing conditions");
                foreach(var k in p.conditions) Tiny(k.key+": "+Mathf.RoundToInt(k.value));
                Tiny("Scores are game scales, not psychological test results. Identity does not determine temperament.");
            }
            else
            {
                Head("People met / family links");
                foreach(var b in p.relationships)
                {
                    // A relationship whose other resident is no longer in the list is shown as
                    // "Unknown".
                    var other=sim.state.people.Find(x=>x.id==b.other);
                    Text((other?.name??"Unknown")+(string.IsNullOrEmpty(b.family)?"":" · "+b.family));
                    Tiny("Friendship "+(int)b.friendship+" · Trust "+(int)b.trust+" · Resentment "+(int)b.resentment+" · Gratitude "+(int)b.gratitude+" · Rivalry "+(int)b.rivalry);
                }
                Head("Loss and uncertainty");
                foreach(var l in p.losses){Text(l.name+" · age "+l.age);Tiny(l.relationship+" · "+l.fate);}
                Tiny("Family mentioned in a background is off-island unless another resident or manifest record is explicitly linked.");
            }
        }

        /// <summary>
        /// Draws a small line sketch for a journal entry inside a 300×130 box, with a 15-pixel
        /// inset.
        /// </summary>
        private void Sketch(string kind)
        {
            var r=GUILayoutUtility.GetRect(300,130);
            GUI.DrawTexture(r,buttonTexture);
            var p=new Vector2(r.x+15,r.y+15);
            Action<Vector2,Vector2> L=(a,b)=>{
                // Draws each segment by rotating the GUI matrix around its start point and
                // stretching a 1.5-pixel strip to the segment's length. The matrix is restored
                // afterward so later controls are not rotated.
                a+=p;b+=p;var m=GUI.matrix;GUIUtility.RotateAroundPivot(Mathf.Atan2(b.y-a.y,b.x-a.x)*Mathf.Rad2Deg,a);GUI.DrawTexture(new Rect(a.x,a.y,Vector2.Distance(a,b),1.5f),selectTexture);GUI.matrix=m;
            };
            // Three rows of sine-offset segments form the stream. Any kind other than stream,
            // shelter or people falls through to the last sketch.
            if(kind=="stream") for(int row=0;row<3;row++) for(int i=0;i<6;i++) L(new Vector2(i*42,35+row*12+Mathf.Sin(i)*8),new Vector2((i+1)*42,35+row*12+Mathf.Sin(i+1)*8));
            else if(kind=="shelter"){L(new Vector2(30,95),new Vector2(110,15));L(new Vector2(110,15),new Vector2(210,95));L(new Vector2(30,95),new Vector2(210,95));L(new Vector2(100,30),new Vector2(100,95));}
            else if(kind=="people") for(int n=0;n<3;n++){int x=55+n*70;L(new Vector2(x,20),new Vector2(x,75));L(new Vector2(x-17,43),new Vector2(x+17,43));L(new Vector2(x,75),new Vector2(x-17,100));L(new Vector2(x,75),new Vector2(x+17,100));}
            else {L(new Vector2(5,65),new Vector2(270,65));L(new Vector2(20,65),new Vector2(80,20));L(new Vector2(80,20),new Vector2(140,65));for(int i=0;i<3;i++)L(new Vector2(i*65,85+i*5),new Vector2(i*65+45,85+i*5));}
        }

        private void PeoplePanel()
        {
            Head("Island residents");
            foreach(var p in sim.state.people)
            {
                // Selecting a resident also jumps to the Person tab.
                if(Btn(p.name+" · "+p.age+" · "+p.career+(p.dead?" · deceased":""))){selectedId=p.id;tab=0;}
                Tiny(p.homeCountry+" · "+p.task?.title);
            }
            Tiny("Only the original survivor can be edited. New people enter only through Start event.");
        }

        private void IncidentsPanel()
        {
            Head("Transport incidents");
            if(sim.state.incidents.Count==0) Tiny("Initial crash: transport totals and route unknown. New incidents will have full manifests.");
            foreach(var inc in sim.state.incidents)
            {
                // Clicking an incident expands its manifest; manifestIndex holds the incident id,
                // not a list position.
                if(Btn("#"+inc.id+" "+inc.transport+" · "+inc.origin.city+" → "+inc.destination.city)) manifestIndex=inc.id;
                Tiny("Aboard "+(inc.passengers+inc.crew)+" / "+inc.capacity+" · "+(inc.Full?"Full":"Not full")+" · "+inc.survivors+" island survivors · "+inc.deaths+" dead · "+inc.missing+" missing");
                if(inc.id==manifestIndex) foreach(var m in inc.manifest) Tiny(m.name+" · "+m.age+" · "+m.role+" · "+m.fate);
            }
            Head("Island events");
            // Shows the last 20 events in the list, in reverse order.
            foreach(var e in sim.state.events.AsEnumerable().Reverse().Take(20)){Tiny(IslandSimulation.Time(e.hour));Text(e.text);}
        }

        /// <summary>
        /// Cycles a string through a fixed option list on each click. A value not in the list
        /// counts as index 0 and is returned as the first option. For example, with three options,
        /// index 2 wraps to 0.
        /// </summary>
        private string Cycle(string value,string[] options)
        {
            int i=Math.Max(0,Array.IndexOf(options,value));
            if(Btn(value+"  ›")) i=(i+1)%options.Length;
            return options[i];
        }

        /// <summary>
        /// The field is rebuilt from value every frame, so text that does not parse as an integer,
        /// including an empty field, snaps back to the previous number.
        /// </summary>
        private int IntField(string text,int value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(text,label,GUILayout.Width(230));
            string raw=GUILayout.TextField(value.ToString(),field,GUILayout.Width(110));
            GUILayout.EndHorizontal();
            return int.TryParse(raw,out var n)?n:value;
        }

        private void ArrivalPanel(float width,float height)
        {
            GUILayout.BeginArea(new Rect(34,125,Mathf.Min(1080,width-510),height-295),panel);
            arrivalScroll=GUILayout.BeginScrollView(arrivalScroll);
            Head("Introduce a transport event");
            int old=scenario;
            GUILayout.BeginHorizontal();
            // Adding 9 modulo 10 steps back one scenario in a ring of ten, so 0 goes to 9.
            if(Btn("‹"))scenario=(scenario+9)%10;
            Text(ProfileCatalog.Scenarios[scenario]);
            if(Btn("›"))scenario=(scenario+1)%10;
            GUILayout.EndHorizontal();
            // A scenario change rebuilds the draft. Every scenario other than 0 then gets 12-seat
            // numbers, and scenario 4 is crew-only with 12 crew.
            if(old!=scenario)
            {
                NewDraft();
                if(scenario!=0){draft.capacity=12;draft.passengers=scenario==4?0:10;draft.crew=scenario==4?12:2;draft.survivors=3;draft.deaths=9;}
            }
            Tiny(ProfileCatalog.Descriptions[scenario]);
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUILayout.Width(450));
            Head("Departure");
            searchFrom=GUILayout.TextField(searchFrom,field);
            origin=LocationPicker(searchFrom,origin);
            GUILayout.EndVertical();
            GUILayout.BeginVertical();
            Head("Intended destination");
            searchTo=GUILayout.TextField(searchTo,field);
            destination=LocationPicker(searchTo,destination);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            // The picked locations and transport are copied into the draft on every frame, so the
            // draft always matches what the panel shows.
            draft.origin=origin;draft.destination=destination;draft.transport=ProfileCatalog.Scenarios[scenario];
            draft.capacity=IntField("Capacity (everyone)",draft.capacity);
            draft.passengers=IntField("Passengers aboard",draft.passengers);
            draft.crew=IntField("Crew aboard",draft.crew);
            draft.survivors=IntField("Survivors reaching island",draft.survivors);
            draft.deaths=IntField("Confirmed deaths",draft.deaths);
            draft.missing=IntField("Missing / unknown fate",draft.missing);
            // The island holds 40 residents, so the remaining room is 40 minus the number living.
            // For example, 31 living leaves 9.
            Tiny("Aboard "+(draft.passengers+draft.crew)+" / "+draft.capacity+" · "+(draft.Full?"FULL":"Not full")+" · Island capacity remaining: "+(40-sim.Living));
            Tiny("Route sampling: synthetic international mix, not real passenger records. Flight: 45% departure-region residents, 35% destination, 20% other; fishing crew: 80% / 15% / 5%. Names and languages are illustrative. Airport data provides city geography for all transport modes; sea routes are not validated.");
            string signature = JsonUtility.ToJson(draft);
            // The draft is serialised to detect edits: any field change since the preview was made
            // discards it.
            if(prepared!=null && signature!=preparedSignature) prepared = null;
            if(Btn("Generate group preview"))
            {
                message=RoutePopulation.Validate(draft,40-sim.Living);
                if(message==null){prepared=RoutePopulation.Generate(sim,draft,scenario);preparedSignature=JsonUtility.ToJson(draft);message="Preview ready. Nobody has arrived yet.";}
            }
            if(prepared!=null)
            {
                Head("Game-generated survivors (read-only)");
                foreach(var p in prepared)Tiny(p.name+" · "+p.age+" · "+p.career+" · "+p.homeCountry+" · "+p.travelRole+" · "+p.losses.Count+" lost/missing relatives");
                if(Btn("Start event — add these survivors"))
                {
                    // The null-coalescing chain runs sim.Add only when validation passes, and
                    // keeps whichever error comes first.
                    var err=RoutePopulation.Validate(draft,40-sim.Living)??sim.Add(prepared);
                    // Incident ids count from 1 in the order incidents were added, and each
                    // incident is stamped with the current hour.
                    if(err==null){draft.id=sim.state.incidents.Count+1;draft.hour=sim.state.hour;sim.state.incidents.Add(draft);
                        // Each generated loss becomes a first-person journal entry at the top of
                        // the survivor's notes. Only the exact fate "Confirmed dead" reads as a
                        // death, and any other fate reads as missing.
                        foreach(var p in prepared)foreach(var l in p.losses)p.notes.Insert(0,new Entry(sim.state.hour,"My "+l.relationship.ToLower()+", "+l.name+", is "+(l.fate=="Confirmed dead"?"confirmed dead.":"missing. I do not know their fate.")));
                        // After committing, the draft is replaced so the same preview cannot be
                        // added twice.
                        Save();message="Event started. "+prepared.Count+" survivors added. No further arrivals scheduled.";arrivalOpen=false;NewDraft();}
                    else message=err;
                }
            }
            if(!string.IsNullOrEmpty(message))Text(message);
            GUILayout.EndScrollView();GUILayout.EndArea();
        }

        /// <summary>
        /// Needs at least two typed characters, then matches the text case-insensitively against
        /// city, name, country and code. An exact code match is listed first, and at most four
        /// buttons are shown. Typing "jfk" puts the location with code JFK at the top.
        /// </summary>
        private LocationData LocationPicker(string search,LocationData current)
        {
            Tiny(current==null?"No location selected":current.city+", "+current.countryName+" · "+current.code);
            if(search.Length>=2)
                foreach(var x in RoutePopulation.locations.Where(x=>(x.city+" "+x.name+" "+x.countryName+" "+x.code).IndexOf(search,StringComparison.OrdinalIgnoreCase)>=0).OrderBy(x=>x.code==search.ToUpperInvariant()?0:1).Take(4))
                    if(Btn(x.ToString()))current=x;
            return current;
        }

        private void OpenEditor(Person p)
        {
            if(p.id!=1)return;
            // A JSON round-trip makes a separate copy, so slider and field edits leave the live
            // resident untouched until Apply, and Cancel just drops the copy.
            editCopy=JsonUtility.FromJson<Person>(JsonUtility.ToJson(p));
            playing=false;editing=true;arrivalOpen=false;profileError="";
        }

        private void EditorPanel(float width,float height)
        {
            GUILayout.BeginArea(new Rect(40,120,Mathf.Min(1050,width-510),height-290),panel);
            Head("Edit original survivor only");
            editScroll=GUILayout.BeginScrollView(editScroll);
            var p=editCopy;
            Text("Name");p.name=GUILayout.TextField(p.name,field);
            p.age=IntField("Age",p.age);
            Text("Career");p.career=Cycle(p.career,ProfileCatalog.Careers);
            Text("Education");p.education=Cycle(p.education,ProfileCatalog.Educations);
            p.experienceYears=IntField("Career experience years",p.experienceYears);
            Text("Sex");p.sex=Cycle(p.sex,ProfileCatalog.Sexes);
            Text("Gender");p.gender=Cycle(p.gender,ProfileCatalog.Genders);
            Text("Sexual orientation");p.orientation=Cycle(p.orientation,ProfileCatalog.Orientations);
            Text("Family structure");p.household=Cycle(p.household,ProfileCatalog.Households);p.familyStatus=Cycle(p.familyStatus,ProfileCatalog.Statuses);
            p.children=IntField("Children (off-island)",p.children);p.dependents=IntField("Dependents supported",p.dependents);
            foreach(var group in ProfileCatalog.TraitGroups)
            {
                Head(group[0]);
                foreach(var k in group.Skip(1))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(k,label,GUILayout.Width(230));
                    float value=GUILayout.HorizontalSlider(p.Trait(k),0,100,GUILayout.Width(350));
                    // Slider values are rounded to whole numbers before they are stored in the
                    // copy's traits.
                    Person.Set(p.traits,k,Mathf.Round(value));Tiny(Mathf.RoundToInt(value).ToString());
                    GUILayout.EndHorizontal();
                }
            }
            Head("Practical skills");
            foreach(var k in ProfileCatalog.SkillNames)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(k,label,GUILayout.Width(230));
                Person.Set(p.skills,k,Mathf.Round(GUILayout.HorizontalSlider(p.Skill(k),0,100,GUILayout.Width(350))));
                Tiny(Mathf.RoundToInt(p.Skill(k)).ToString());
                GUILayout.EndHorizontal();
            }
            Text(profileError);
            GUILayout.EndScrollView();
            GUILayout.BeginHorizontal();
            // Apply validates the copy, then swaps it into the slot held by resident 1, closes the
            // editor and saves. If validation fails, the error shows above the buttons and the
            // editor stays open.
            if(Btn("Apply profile")){profileError=ProfileCatalog.Validate(p);if(profileError==null){int idx=sim.state.people.FindIndex(x=>x.id==1);sim.state.people[idx]=p;editing=false;Save();}}
            if(Btn("Cancel"))editing=false;
            GUILayout.EndHorizontal();GUILayout.EndArea();
        }
    }
}
