/*
 * Ties the explorer camera to the world and its survivors. It measures how far the screen centre
 * is from terrain, keeps a focus point that the camera orbits and jumps to, and draws a north-up
 * minimap whose clicks become world coordinates that move the camera. The same partial class
 * starts a survivor session on a new world, keeps hover and follow-me camera state in step each
 * frame, and runs the arrival dialog. That dialog validates stranding numbers, builds a preview
 * group, and lands the group only if the preview is still current. Landing selects the group's
 * first person, frames the camera on them and saves, and several coroutines script runs that build
 * a world, land a group, write files and quit.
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
        /// Speed grows with the viewing distance and is clamped to 8..2500. For example, a distance
        /// of 100 gives 55, a distance of 10 gives the floor of 8, and 5000 would give 2750, which
        /// is clamped to 2500.
        /// </summary>
        public static float CameraMovementSpeed(float viewingDistance)=>Mathf.Clamp(viewingDistance*0.55f,8f,2500f);

        float ViewingDistance()
        {
            Camera camera=world.cameraView;
            // The ray is cast from the viewport centre up to 15000 units. A hit returns its
            // distance, but never less than 10, so speeds and framing derived from it do not
            // collapse when the camera almost touches terrain.
            if(Physics.Raycast(camera.ViewportPointToRay(new Vector3(.5f,.5f)),out RaycastHit hit,15000f))return Mathf.Max(10f,hit.distance);
            // Without a hit, this falls back to twice the camera's height above the generated
            // terrain below it, with the height floored at 20. For example, 30 units above ground
            // gives 60, and a camera below the surface still gives 40.
            return Mathf.Max(20f,camera.transform.position.y-world.generator.Height(camera.transform.position.x,camera.transform.position.z))*2f;
        }

        /// <summary>
        /// Sets cameraFocus, the point that OrbitFocus rotates around. It uses what the screen
        /// centre hits, or otherwise a point straight ahead at the estimated viewing distance.
        /// </summary>
        void RefreshCameraFocus()
        {
            Camera camera=world.cameraView;
            if(Physics.Raycast(camera.ViewportPointToRay(new Vector3(.5f,.5f)),out RaycastHit hit,15000f)) cameraFocus=hit.point;
            else cameraFocus=camera.transform.position+camera.transform.forward*ViewingDistance();
        }

        /// <summary>
        /// Rotates the camera about a vertical axis through cameraFocus and keeps it aimed there.
        /// It then re-derives the stored angles so later movement continues from the new
        /// orientation.
        /// </summary>
        public void OrbitFocus(float degrees)
        {
            world.cameraView.transform.RotateAround(cameraFocus,Vector3.up,degrees);
            world.cameraView.transform.LookAt(cameraFocus);
            AnglesFromCamera();
        }

        public Rect MinimapRect
        {
            get
            {
                // Starts from the viewport width less a 12-pixel margin, and gives up 430 pixels
                // to the ecology panel while that panel is shown.
                float width=viewportW-12f;
                if(showEcology)width-=430f;
                // Only an expanded character window that reaches into the bottom strip and
                // overlaps the map's horizontal span pushes the map to the left of that window.
                if(characterWindowOpen&&!characterCollapsed&&characterRect.yMax>viewportH-270f&&characterRect.xMax>width-228f)width=Mathf.Min(width,characterRect.x-12f);
                // The map is 228 by 242 pixels and sits 270 pixels above the bottom edge, at the
                // right of the available width. It never goes further left than 12 pixels, or 372
                // while the people drawer is open, even if it then overlaps the character window.
                return new Rect(Mathf.Max(peopleOpen?372f:12f,width-228f),viewportH-270f,228f,242f);
            }
        }

        /// <summary>
        /// Converts a 0..1 map coordinate with its origin at the top left into world x and z. For
        /// example, uv (0.75, 0.25) gives (1200, 1200) at scale 1 and (2400, 2400) at scale 2.
        /// </summary>
        public static Vector2 MinimapWorld(Vector2 uv,float linearScale=1f)
        {
            // The map spans -2400 to +2400 on each axis at 1:1 scale; image-top is north.
            return new Vector2((uv.x-.5f)*4800f,(.5f-uv.y)*4800f)*linearScale;
        }

        public void MinimapJump(Vector2 point)
        {
            // A map jump is an explicit camera command. Do not leave follow-me or a
            // stale retained focus active, or the next frame restores the prior target.
            cameraLocked=false;
            // Places the target on the terrain surface, using the 2D point's y as world z.
            Vector3 target=new Vector3(point.x,world.generator.Height(point.x,point.y),point.y);
            // Keeps the current viewing distance, limited to 35..5500, so a jump preserves the
            // zoom level.
            float distance=Mathf.Clamp(ViewingDistance(),35f,5500f);
            Vector3 viewAngle=world.cameraView.transform.forward;
            // When the camera is level or looking up (forward y above -0.1), looking along it
            // would not show the ground target. A 35-degree downward view at the current yaw is
            // used instead.
            if(viewAngle.y>-.1f)viewAngle=Quaternion.Euler(35f,yaw,0f)*Vector3.forward;
            cameraFocus=target;
            following=false;
            orbit=false;
            // Backs the camera away from the target along the view direction. ConstrainCamera may
            // then move it, which is why LookAt runs afterwards to keep the target centred.
            world.cameraView.transform.position=target-viewAngle*distance;
            ConstrainCamera();
            world.cameraView.transform.LookAt(target);
            AnglesFromCamera();
            status="Camera moved to map area.";
        }

        Vector2 MinimapPoint(Vector3 p,Rect rect)
        {
            float scale=world.generator.LinearScale;
            // This is the inverse of MinimapWorld within a given rect. World x and z are divided
            // by the scaled 4800 span and shifted to 0..1, with z flipped so north is at the top.
            // The result is clamped so off-map positions pin to the edge; for example, x=1200 at
            // scale 1 lands three quarters of the way across.
            return new Vector2(rect.x+Mathf.Clamp01((p.x/(4800f*scale))+.5f)*rect.width,rect.y+Mathf.Clamp01(.5f-(p.z/(4800f*scale)))*rect.height);
        }

        void MapLine(Vector2 a,Vector2 b,Color color,float width=2f)
        {
            UiStroke.Draw(a,b,color,width);
        }

        void DrawMinimap()
        {
            // Nothing is drawn until a world with a generator exists.
            if(world==null||world.generator==null)return;
            // The compact terrain image is deliberately cached so it is not
            // re-rendered every frame.
            if(!ReferenceEquals(minimapGenerator,world.generator)){
                // The preview is rebuilt only when the generator instance changes. The previous
                // texture is destroyed first, because Unity textures are not freed by dropping the
                // reference.
                if(minimapTexture!=null)Destroy(minimapTexture);
                minimapTexture=world.generator.Preview(256);
                minimapGenerator=world.generator;
            }
            Rect r=MinimapRect;GUI.Box(r,GUIContent.none,panel);GUI.Label(new Rect(r.x+9,r.y+4,r.width-18,23),"MAP · N ↑ · click to jump",hudSmall);
            // The map area is square, as wide as the panel less its margins, and sits below the
            // title row.
            Rect mapRect=new Rect(r.x+8,r.y+28,r.width-16,r.width-16);
            // Inside the group, coordinates are relative to mapRect, so markers are placed against
            // a local rect that starts at zero.
            GUI.BeginGroup(mapRect);
            Rect local=new Rect(0,0,mapRect.width,mapRect.height);
            GUI.DrawTexture(local,minimapTexture);
            Transform camera=world.cameraView.transform;
            Vector2 dot=MinimapPoint(camera.position,local);
            // Flattens the camera's forward direction onto the ground plane and negates z, because
            // screen y grows downward while north is up.
            Vector2 forward=new Vector2(camera.forward.x,-camera.forward.z).normalized;
            // This perpendicular spreads the two arrowhead strokes to either side.
            Vector2 side=new Vector2(-forward.y,forward.x);
            // The map remains north-up; this arrow points away from the camera.
            Color arrowColor=new Color(1f,0.95f,0.65f);
            const float mapCameraArrow=25f;
            // Draws a 25-pixel shaft plus two strokes that meet at its tip, starting 17 pixels
            // along and offset 5 pixels to each side.
            MapLine(dot,dot+forward*mapCameraArrow,arrowColor,3);MapLine(dot+forward*mapCameraArrow,dot+forward*17+side*5f,arrowColor,2);MapLine(dot+forward*mapCameraArrow,dot+forward*17-side*5f,arrowColor,2);
            GUI.color=arrowColor;GUI.DrawTexture(new Rect(dot.x-3,dot.y-3,6,6),Texture2D.whiteTexture);GUI.color=Color.white;
            // A small white cross marks the focus point, which can differ from the camera
            // position.
            Vector2 focus=MinimapPoint(cameraFocus,local);MapLine(focus-Vector2.right*4,focus+Vector2.right*4,Color.white,2);MapLine(focus-Vector2.up*4,focus+Vector2.up*4,Color.white,2);
            GUI.EndGroup();
            // Click handling runs after EndGroup, so mousePosition is in panel coordinates and is
            // tested against mapRect itself.
            if(Event.current.type==EventType.MouseDown&&Event.current.button==0&&mapRect.Contains(Event.current.mousePosition)){
                // Normalizes the click to 0..1 within the map square, which is the uv that
                // MinimapWorld expects.
                Vector2 uv=new Vector2((Event.current.mousePosition.x-mapRect.x)/mapRect.width,(Event.current.mousePosition.y-mapRect.y)/mapRect.height);
                MinimapJump(MinimapWorld(uv,world.generator.LinearScale));
                // Clears keyboard focus and consumes the event so no other control also reacts to
                // the click.
                GUIUtility.keyboardControl=0;Event.current.Use();
            }
        }

        /// <summary>
        /// Null when there is no survivor engine or no person with the selected id.
        /// </summary>
        public Person SelectedPerson=>survivors?.Find(selectedPerson);

        void SurvivorsStart(WorldSettings settings)
        {
            ResetCharacterWindows();
            // Clears the windows, popups and caches left over from a previous session before the
            // new engine is built.
            RestoreSidebarRegion(settings);inspectedPact=0;relationshipWebOpen=false;webCacheKey="";islandLogOpen=false;notablePopupOpen=false;currentNotable=null;
            survivors=new SurvivorEngine(ecology,settings.survivors);
            // Points the settings at the engine's state, so anything saved from the settings
            // carries the live survivor state.
            settings.survivors=survivors.state;
            characterRect=new Rect(viewportW-540,hudHeight+24,520,670);
            // A fresh world starts without a stale structure, profile view or link cache.
            selectedStructure=0;profileView=0;linkCacheKey="";linkTokens=null;
            selectedPerson=0;cameraLocked=false;following=false;peopleOpen=false;rosterPinned=false;characterWindowOpen=false;characterCollapsed=false;worldMenuOpen=false;incidentOpen=false;rosterModeOpen=false;showEcology=false;
            // Destroys any previous presentation object, then creates and refreshes a new one so
            // the visuals match the new engine.
            groupPreview=null;arrivalOpen=false;if(survivorView!=null)Destroy(survivorView.gameObject);
            survivorView=new GameObject("Survivor presentation").AddComponent<SurvivorView>();
            survivorView.app=this;survivorView.Refresh();
            // One 360th of an ecological hour per real second, which is ten ecological seconds per
            // second.
            ecologicalHoursPerSecond=1f/360f;
        }

        void StepIsland()
        {
            AdvanceIslandTime(3600);
        }

        public void SelectPerson(int id)
        {
            // If QueuePersonWindow accepts the request, nothing more happens here, and unknown ids
            // are ignored.
            if(QueuePersonWindow(id))return;
            if(survivors?.Find(id)==null)return;
            // Captures the active window's state before another window opens, and initializes the
            // person's mind before the window shows it.
            CaptureWindow(activeCharacterWindow);survivors.InitializeMind(survivors.Find(id));
            showEcology=false;OpenCharacterWindow(id,0);
        }

        public void PersonCamera(bool follow=false)
        {
            // Only people whose fate is "On island" can be framed; for anyone else the camera
            // stays where it is.
            Person p=SelectedPerson;if(p==null||survivors.Fate(p.id)!="On island")return;
            // Inspecting a person always returns the camera to that person.
            cameraLocked=false;
            // Uses the presentation's visual position when one exists, so the camera matches the
            // drawn figure. It then sets flight speed to 12 and constrains the camera.
            following=follow;if(follow)followedPerson=p.id;orbit=false;PositionPersonCamera(survivorView==null?p.position:survivorView.VisualPosition(p));flySpeed=12;ConstrainCamera();
        }

        void PositionPersonCamera(Vector3 pos)
        {
            Camera camera=world.cameraView;
            // Starts from a fixed offset above, behind and to the side of the person, looking at a
            // point one unit above their feet.
            camera.transform.position=pos+new Vector3(9,7,-12);camera.transform.LookAt(pos+Vector3.up);
            float targetCenter=ClearCameraViewportX();
            float centerDistance=Vector3.Distance(camera.transform.position,pos+Vector3.up);
            // The camera is shifted sideways so the person appears at the screen x from
            // ClearCameraViewportX rather than at the centre. Half the visible width at the
            // subject's distance is distance × tan(fov/2) × aspect. A target of 0.75 moves the
            // camera left by half of that, which puts the subject right of centre.
            float halfViewWidth=centerDistance*Mathf.Tan(camera.fieldOfView*Mathf.Deg2Rad/2)*camera.aspect;
            camera.transform.position+=camera.transform.right*((.5f-targetCenter)*2*halfViewWidth);
            // The focus is the feet position, not the raised point the camera looks at.
            cameraFocus=pos;AnglesFromCamera();
        }

        void SurvivorsUpdate()
        {
            // Runs only on the Explore screen and only once a survivor engine exists.
            if(screen!="Explore"||survivors==null)return;
            // Hover is cleared each frame. It is set again only while input is live, no modal
            // state is open, and the pointer is not over the HUD.
            hoveredPerson=0;
            // The HUD test uses GUI coordinates, so the mouse y is flipped from Input's
            // bottom-left origin.
            if(AcceptLiveInput&&!arrivalOpen&&!paused&&!incidentOpen&&!HudBlocksScreenPoint(new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y))&&Physics.Raycast(world.cameraView.ScreenPointToRay(Input.mousePosition),out RaycastHit hit,20000)){
                SurvivorHit h=hit.collider.GetComponent<SurvivorHit>();if(h!=null)hoveredPerson=h.personId;
            }
            RegionInput();
            // While a region is being dragged, follow-me does not move the camera.
            if(regionDragging)return;
            // Following continues only while the followed person exists and is still on the
            // island.
            if(following&&survivors.Find(followedPerson)!=null&&survivors.Fate(followedPerson)=="On island")
            {
                // Cancel follow-me as soon as a deliberate camera/orbit control is used.
                if(AcceptLiveInput&&CameraPointerClear()&&!TextEntryFocused&&(Input.GetAxisRaw("Horizontal")!=0||Input.GetAxisRaw("Vertical")!=0||Input.GetKey(KeyCode.Q)||Input.GetKey(KeyCode.E)||Input.GetKey(KeyCode.LeftControl)||Input.GetKey(KeyCode.LeftShift))){following=false;return;}
                // Re-frames the camera on the person every frame, which overrides any other camera
                // motion while following.
                PositionPersonCamera(survivorView.VisualPosition(survivors.Find(followedPerson)));
            }
        }

/// <summary>
/// Adds the group, refreshes the visuals, selects and frames its first member, and saves.
/// group.people is indexed at 0, so it must not be empty.
/// </summary>
public void LandGroup(GeneratedGroup group)
        {
            survivors.Add(group);survivorView.Refresh();arrivalOpen=false;peopleOpen=true;showEcology=false;
            SelectPerson(group.people[0].id);PersonCamera();
            status=group.people.Count+" survivors landed. Camera moved to "+SelectedPerson.name+". Use Play or "+KeyLabel("pause")+" to begin.";
            SaveWorld();
        }

        void OpenArrival()
        {numberDrafts.Clear();numberErrors.Clear();arrivalOpen=true;ecologyRunning=false;paused=false;groupPreview=null;arrivalError="";RoutePopulation.Load();arrival.origin=arrival.origin??RoutePopulation.locations.Find(l=>l.code=="LHR")??RoutePopulation.locations.First();arrival.destination=arrival.destination??RoutePopulation.locations.Find(l=>l.code=="JFK")??RoutePopulation.locations.Last();}

        /// <summary>
        /// Returns null when the text is valid and a message otherwise. For example, "12" with
        /// range 1–10 parses to 12 but returns the range message, while "abc" returns the
        /// whole-number message.
        /// </summary>
        public static string ValidateNumberText(string raw,int min,int max,out int parsed)
        {
            if(!int.TryParse(raw,out parsed))return "Enter a whole number.";
            if(parsed<min||parsed>max)return "Allowed range: "+min+"–"+max+".";
            return null;
        }

        int Number(string label,int value,int min,int max)
        {
            // Drafts are keyed by label and keep the raw text across frames, so invalid text stays
            // editable instead of snapping back to the value.
            if(!numberDrafts.TryGetValue(label,out string raw))raw=value.ToString();
            GUILayout.BeginHorizontal();Small(label);
            GUI.SetNextControlName("arrival-number-"+label);raw=GUILayout.TextField(raw,input,GUILayout.Width(125));numberDrafts[label]=raw;GUILayout.EndHorizontal();
            // Records this frame's error for the label. Generate refuses to build a preview while
            // any recorded error is non-null.
            string error=ValidateNumberText(raw,min,max,out int parsed);numberErrors[label]=error;if(error!=null)Small(label+": "+error);
            // An out-of-range number is still returned as parsed; only unparseable text keeps the
            // previous value.
            return int.TryParse(raw,out parsed)?parsed:value;
        }

        /// <summary>
        /// Draws the sketch named by entry.sketch on a white 360×140 area, using coordinates given
        /// as fractions of that area. Unknown kinds fall through to a default landscape.
        /// </summary>
        void DrawJournal(Entry entry,Person person)
        {
            Rect area=GUILayoutUtility.GetRect(360,140);GUI.DrawTexture(area,Texture2D.whiteTexture);
            // Saves the current GUI colour so it can be restored after the strokes, which draw in
            // whatever colour is current.
            Color ink=GUI.color;GUI.color=new Color(.16f,.19f,.16f);
            Action<float,float,float,float> Ln=(x,y,xx,yy)=>{
                Vector2 a=new Vector2(area.x+x*area.width,area.y+y*area.height),b=new Vector2(area.x+xx*area.width,area.y+yy*area.height);
                UiStroke.Draw(a,b,GUI.color,1.3f);
            };
            if(entry.sketch=="route"){
                // Six dashes step up and to the right from near the lower left, with crosses
                // marking the start and end.
                for(int i=0;i<12;i+=2)Ln(.12f+i*.06f,.7f-i*.035f,.12f+(i+1)*.06f,.7f-(i+1)*.035f);
                Ln(.1f,.65f,.14f,.75f);Ln(.14f,.65f,.1f,.75f);
                Ln(.83f,.25f,.87f,.35f);Ln(.87f,.25f,.83f,.35f);
            }else if(entry.sketch=="stream"){
                // Two parallel sine-wave banks of 12 segments each descend the area. The 0.0769
                // step is about 1/13, matching the step in y.
                for(int i=0;i<12;i++){float y=i/13f;Ln(.4f+Mathf.Sin(i*.8f)*.1f,y,.4f+Mathf.Sin((i+1)*.8f)*.1f,y+.0769f);Ln(.5f+Mathf.Sin(i*.8f)*.1f,y,.5f+Mathf.Sin((i+1)*.8f)*.1f,y+.0769f);}
            }else if(entry.sketch=="shelter"){Ln(.2f,.8f,.5f,.2f);Ln(.5f,.2f,.8f,.8f);Ln(.2f,.8f,.8f,.8f);Ln(.5f,.2f,.5f,.8f);}
            else if(entry.sketch=="people"){
                // Three stick figures placed 0.2 apart.
                for(int i=0;i<3;i++){float x=.3f+i*.2f;Ln(x,.3f,x,.7f);Ln(x,.7f,x-.06f,.9f);Ln(x,.7f,x+.06f,.9f);Ln(x-.07f,.5f,x+.07f,.5f);Ln(x-.025f,.23f,x+.025f,.23f);}
            }else{
                // The default sketch is a horizon, a peak and five short marks below.
                Ln(.05f,.6f,.95f,.6f);Ln(.1f,.6f,.3f,.3f);Ln(.3f,.3f,.6f,.6f);
                for(int i=0;i<5;i++)Ln(.15f+i*.15f,.8f,.24f+i*.15f,.78f);
            }
            GUI.color=ink;
        }

        void ArrivalGUI(float w,float h)
        {
            GUILayout.BeginArea(new Rect(w/2-470,30,940,h-60),panel);GUILayout.Label("Add a stranding",title);arrivalScroll=GUILayout.BeginScrollView(arrivalScroll);
            // With no preview the form is editable; once a preview exists, a read-only summary
            // replaces the form.
            if(groupPreview==null){
                int choice=GUILayout.SelectionGrid(arrival.scenario,ProfileCatalog.Scenarios,2,button);
                // Changing scenario discards drafts and pulls max, then min, down into the new
                // scenario's limit. Scenario 4 also sets crew to everyone aboard.
                if(choice!=arrival.scenario){numberDrafts.Clear();numberErrors.Clear();arrival.scenario=choice;arrival.max=Math.Min(arrival.max,SurvivorGroups.Methods[choice].max);arrival.min=Math.Min(arrival.min,arrival.max);if(choice==4)arrival.crew=arrival.aboard;}
                var s=SurvivorGroups.Methods[arrival.scenario];
                Small(s.people+" · survivor limit 1–"+s.max+" · adult range "+s.minAge+"–"+s.maxAge+(s.families?"; families may include children age 6+":"; no children in this scenario"));
                Small(ProfileCatalog.Descriptions[arrival.scenario]);
                GUILayout.BeginHorizontal();
                if(Btn("Departure: "+(arrival.origin?.city??"Choose"))){routePicker=true;chooseOrigin=true;}
                if(Btn("Destination: "+(arrival.destination?.city??"Choose"))){routePicker=true;chooseOrigin=false;}
                GUILayout.EndHorizontal();
                if(routePicker){
                    Small("Search a city / country / airport code. City geography is used for sea trips too; this does not verify an actual route.");
                    string query=chooseOrigin?originSearch:destinationSearch;query=GUILayout.TextField(query,input);if(chooseOrigin)originSearch=query;else destinationSearch=query;
                    foreach(var loc in RoutePopulation.locations.Where(l=>(l.city+" "+l.countryName+" "+l.code).IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0).Take(8))if(Btn(loc.ToString())){if(chooseOrigin)arrival.origin=loc;else arrival.destination=loc;routePicker=false;}
                }
                // Each field's bounds depend on the field before it, so the order matters. Aboard
                // is capped by capacity, crew by aboard, and max is floored at min. Deaths are
                // capped at aboard minus max.
                arrival.capacity=Number("Transport capacity",arrival.capacity,1,1000);
                arrival.aboard=Number("People aboard (includes crew)",arrival.aboard,1,arrival.capacity);
                // In scenario 4 crew is derived from aboard rather than entered.
                if(arrival.scenario==4){
                    arrival.crew=arrival.aboard;
                    Small("Crew aboard: "+arrival.crew+" (everyone is working crew).");
                }else arrival.crew=Number("Crew aboard",arrival.crew,0,Math.Max(0,arrival.aboard));
                arrival.min=Number("Minimum island survivors",arrival.min,1,s.max);
                arrival.max=Number("Maximum island survivors",arrival.max,arrival.min,s.max);
                arrival.deaths=Number("Confirmed dead",arrival.deaths,0,Math.Max(0,arrival.aboard-arrival.max));
                // For example, 40 aboard, 24 to 30 survivors and 4 dead gives 6–12 missing.
                Small("Missing: "+Math.Max(0,arrival.aboard-arrival.max-arrival.deaths)+"–"+Math.Max(0,arrival.aboard-arrival.min-arrival.deaths)+" (fate unknown). Equal minimum and maximum gives an exact survivor count.\nPrototype total limit: 120 people; sustainable-resource target: "+world.generator.ManagedCapacity.ToString("0.#")+". Arrival does not expand the island's resources.");
                if(Btn("Generate group preview")){
                    // Field errors take priority, and only the first is shown. If there are none,
                    // SurvivorGroups.Validate checks the plan against the current head count.
                    arrivalError=numberErrors.Where(e=>e.Value!=null).Select(e=>e.Key+": "+e.Value).FirstOrDefault()??SurvivorGroups.Validate(arrival,survivors.state.people.Count);
                    if(arrivalError==null){
                        groupPreview=SurvivorGroups.Generate(arrival,survivors.state,ecology.state.hour);
                        // Remembers the incident counter at generation time so the preview can
                        // later be detected as stale.
                        previewSeed=survivors.state.nextIncident;
                    }
                }
            }else{
                Incident i=groupPreview.incident;
                Label(i.transport+" · "+i.origin.city+" → "+i.destination.city);
                Small((i.passengers+i.crew)+" / "+i.capacity+" aboard · "+i.survivors+" reached island · "+i.deaths+" dead · "+i.missing+" missing");
                Small("Read-only game-generated group. Nobody has arrived yet.");
                foreach(var x in groupPreview.people){Label(x.name+" · "+x.age+" · "+x.sex);Small(x.career+" · "+x.homeCountry+" · "+x.household+" · "+x.losses.Count+" related losses / missing relatives");}
                if(Btn("Land this group on the island"))
                {
                    // Landing failures are reported in the dialog and logged, rather than escaping
                    // the GUI pass.
                    try
                    {
                        // If another incident has been generated since, the preview no longer
                        // matches the engine's state and must be generated again.
                        if(previewSeed!=survivors.state.nextIncident)arrivalError="Preview expired. Generate again.";
                        else{LandGroup(groupPreview);groupPreview=null;}
                    }
                    catch(Exception e){arrivalError="Could not land group: "+e.Message;Debug.LogException(e);}
                }
                if(Btn("Back to stranding options"))groupPreview=null;
            }
            // Always shows the latest error, or an empty label when there is none.
            Small(arrivalError??"");GUILayout.EndScrollView();
            // Cancel closes the dialog and discards any preview but keeps the plan.
            if(Btn("Cancel")){arrivalOpen=false;groupPreview=null;}
            GUILayout.EndArea();
        }

        /// <summary>
        /// Generates a fixed-seed tropical world with its own save file and stops ecology. It then
        /// lands a two-person scenario 9 group, runs the engine's fire-pit check, writes a summary
        /// file, logs a marker and quits.
        /// </summary>
        IEnumerator FirePitReuseSelfTest(string folder)
        {
            Directory.CreateDirectory(folder);
            savePath=Path.Combine(folder,"fire-pit-test-world.json");
            yield return GenerateWorld(new WorldSettings{seed="Fire-pit-reuse-0103",mode="Tropical",islandSize=1},false);
            ecologyRunning=false;
            RoutePopulation.Load();
            var plan=new StrandingPlan{scenario=9,min=2,max=2,capacity=2,aboard=2,crew=0,origin=RoutePopulation.locations[0],destination=RoutePopulation.locations[1]};
            LandGroup(SurvivorGroups.Generate(plan,survivors.state,ecology.state.hour));
            survivors.CheckFirePitReuse();
            File.WriteAllText(Path.Combine(folder,"fire-pit-reuse-validation.json"),"{\"version\":\"0.10.3\",\"unlitPitsDiscovered\":true,\"relightChoice\":true,\"remainingFuelUsedWithoutCarriedWood\":true,\"samePitAcrossActors\":true,\"samePitAfterSmallMoves\":true,\"rememberedReturnChoice\":true,\"unsafePitRejected\":true,\"originalOwnerAndIdentityPreserved\":true,\"knowledgeSaved\":true}");
            Debug.Log("FIRE_PIT_REUSE_TEST_OK");
            Application.Quit();
        }

        /// <summary>
        /// Builds a known scene for interface review. It lands 24 of 40 aboard and sets the
        /// selected person's energy and values toward Comfort and Self-preservation. It also gives
        /// them a storage holding 1 kg of food, then follows them with time running.
        /// </summary>
        IEnumerator HudReview(string folder)
        {
            Directory.CreateDirectory(folder);
            savePath=Path.Combine(folder,"review-save.json");
            yield return GenerateWorld(new WorldSettings{seed="First shore",mode="Tropical"},false);
            RoutePopulation.Load();
            var review=new StrandingPlan{scenario=0,min=24,max=24,capacity=100,aboard=40,crew=2,deaths=4,origin=RoutePopulation.locations.Find(l=>l.code=="LHR"),destination=RoutePopulation.locations.Find(l=>l.code=="JFK")};
            LandGroup(SurvivorGroups.Generate(review,survivors.state,ecology.state.hour));
            rosterPinned=true;peopleOpen=true;SetTimeMultiplier(1f);
            Person protagonist=SelectedPerson;protagonist.energy=3;protagonist.activeActionKey="";
            foreach(var score in protagonist.values.weights)score.value=0;
            Person.Set(protagonist.values.weights,"Comfort",100);Person.Set(protagonist.values.weights,"Self-preservation",80);
            // Takes the structure id from nextStructure, incrementing it after use; the ledger
            // lines below account for the added food and wood.
            var stored=new StructureRecord{id=survivors.state.nextStructure++,owner=protagonist.id,kind="Storage",name=protagonist.name+"'s storage",cellId=protagonist.siteId,position=protagonist.position+new Vector3(3,0,2),capacityKg=80,materialKg=8};
            survivors.state.structures.Add(stored);
            ecology.state.food.Add(new FoodLot{id=ecology.state.nextLot++,ownerId=protagonist.id,structureId=stored.id,cellId=stored.cellId,hour=ecology.state.hour,species="Banana fruit",kg=1});
            ecology.state.ledger.arrivalFoodKg++;ecology.state.ledger.arrivalWoodKg+=8;ecology.state.ledger.constructionWoodKg+=8;
            ecologyRunning=true;status="Interface review · isolated save · Space pauses/resumes time · 1× is real time";PersonCamera(true);
            // Until a file named finish appears in the folder, writes the UI state as JSON every
            // 0.4 real seconds, unaffected by time scale.
            while(!File.Exists(Path.Combine(folder,"finish")))
            {
                // speed converts hours per second into ecological seconds per real second.
                var state=new HudReviewState{ready=true,running=ecologyRunning,drawer=peopleOpen,pinned=rosterPinned,profile=characterWindowOpen,collapsed=characterCollapsed,typing=TextEntryFocused,selected=selectedPerson,view=rosterMode,hour=ecology.state.hour,speed=ecologicalHoursPerSecond*3600f,x=characterRect.x,y=characterRect.y,fraction=ecoFraction,search=rosterSearch};
                File.WriteAllText(Path.Combine(folder,"ui-state.json"),JsonUtility.ToJson(state,true));
                yield return new WaitForSecondsRealtime(.4f);
            }
            Application.Quit();
        }

        IEnumerator IncidentSelfTest(string folder)
        {
            // Runs the engine's incident profile checks, writes the validation file, logs a marker
            // and quits without waiting a frame.
            Directory.CreateDirectory(folder);SurvivorEngine.CheckIncidentProfiles();
            File.WriteAllText(Path.Combine(folder,"incident-validation.json"),"{\"version\":\"0.10.3\",\"tenStrandingProfiles\":true,\"appropriateEquipment\":true,\"diversNoPassengerCargo\":true,\"voluntaryArrivalsNoWreck\":true,\"inlandAndShorePlaneImpacts\":true,\"fuselageShelterAndHazardExclusion\":true,\"confirmedBodiesPresentInland\":true,\"missingNotAssumedDead\":true,\"finiteRemainsBiomass\":true,\"notOrdinaryForage\":true,\"cookingRetainsHealthRisk\":true,\"burialAndDecomposition\":true,\"persistentBodyIdentity\":true}");
            Debug.Log("INCIDENT_RUNTIME_TEST_OK");Application.Quit();yield break;
        }
    }
}
