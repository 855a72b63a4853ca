/*
 * Builds and runs the 3D view of the island simulation. Create sizes the shoreline to ten square
 * kilometres, then lays terrain, scenery, a sea plane, sun and camera, and ends with Sync, which
 * adds an actor and lean-to for each person. Height gives the ground level under any point, and
 * every placed object is seated with it. Each frame, Update moves actors along their current tasks
 * and handles camera input, and OnGUI draws clickable name labels that set the selected person.
 * Actors, animators and shelters are kept in dictionaries keyed by person id, so Sync can be
 * called again and only adds people it has not seen.
 */
using System.Collections.Generic; using UnityEngine; using System; using System.Linq;
namespace TelneMex {
public class IslandWorld:MonoBehaviour {
    /// <summary>
    /// shoreScale stays zero until Create sets it, so Shore and Height give island-sized results
    /// only after Create has run.
    /// </summary>
    public IslandApp app; public Camera view; public bool follow=true; public float distance=120;public Vector3 focus; float yaw=20,pitch=48; float shoreScale;
    Transform sun; Material ground,water; Transform actorRoot; Dictionary<int,GameObject> actors=new Dictionary<int,GameObject>();
    /// <summary>
    /// Each call makes a new Standard-shader material instance with low gloss, which the caller
    /// owns.
    /// </summary>
    Material Mat(string name,Color color){var m=new Material(Shader.Find("Standard"));m.name=name;m.color=color;m.SetFloat("_Glossiness",.1f);return m;}
    public void Create(){
        // shoreScale is set to 1 first so Shore returns the unscaled outline. The shoelace sum
        // over 128 points gives twice the polygon area, and area grows with the square of scale,
        // so the square root of ten million over that area scales the outline to 10 km².
        shoreScale=1; float area2=0; Vector2 pprev=Shore(0); for(int s=1;s<=128;s++){Vector2 n=Shore(s*Mathf.PI*2/128f); area2+=pprev.x*n.y-n.x*pprev.y; pprev=n;} shoreScale=Mathf.Sqrt(10000000f/(Mathf.Abs(area2)*.5f)); // Both coordinates and the enclosed coastal profile scale together, so the model remains a uniform island shape.
        var sunO=new GameObject("Island sun"); sun=sunO.transform; sun.rotation=Quaternion.Euler(43,-35,0); var light=sunO.AddComponent<Light>(); light.type=LightType.Directional;light.intensity=1.2f; light.shadows=LightShadows.Soft;
        RenderSettings.ambientLight=new Color(.54f,.65f,.66f);RenderSettings.fog=true;RenderSettings.fogColor=new Color(.38f,.64f,.72f);RenderSettings.fogMode=FogMode.ExponentialSquared;RenderSettings.fogDensity=.00008f;
        ground=Mat("Island sand",new Color(.72f,.74f,.47f)); water=Mat("Ocean",new Color(.08f,.37f,.48f));water.SetFloat("_Glossiness",.7f);
        // A default plane is 10 m wide, so a scale of 1100 gives an 11 km square sea. Its collider
        // is removed.
        var sea=GameObject.CreatePrimitive(PrimitiveType.Plane);sea.name="Ocean";sea.transform.localScale=Vector3.one*1100;sea.GetComponent<Renderer>().material=water;Destroy(sea.GetComponent<Collider>());
        MeshLand();TreesAndRocks();River();CampProps();
        actorRoot=new GameObject("Survivors").transform; var camO=new GameObject("Observer camera"); view=camO.AddComponent<Camera>();view.nearClipPlane=.2f;view.farClipPlane=16000;view.backgroundColor=new Color(.38f,.64f,.72f);view.clearFlags=CameraClearFlags.SolidColor;focus=IslandSimulation.Places["Beach"];focus.y=Height(focus.x,focus.z);camO.tag="MainCamera";Sync();
    }
    /// <summary>
    /// The radius varies between 0.84 and 1.16 times an ellipse with 1800 and 1700 half-axes,
    /// giving three and five lobes around the coast.
    /// </summary>
    Vector2 Shore(float angle){float r=1+0.10f*Mathf.Sin(3*angle)+0.06f*Mathf.Cos(5*angle);return new Vector2(Mathf.Cos(angle)*r*1800,Mathf.Sin(angle)*r*1700)*shoreScale;}
    /// <summary>
    /// r is 1 on the coastline. The base slope falls to 25 m at the centre and never goes below
    /// 0.35 m. A Gaussian hill at (-450, 450) adds up to 90 m, for example about 33 m at 412 m from
    /// its centre. Perlin noise adds up to 12 m, fading to zero at the shore and at full strength
    /// when r is 5/6 or less.
    /// </summary>
    public float Height(float x,float z){float rr=Mathf.Sqrt(x*x/(1800*1800*shoreScale*shoreScale)+z*z/(1700*1700*shoreScale*shoreScale));float angle=Mathf.Atan2(z/(1700*shoreScale),x/(1800*shoreScale));float boundary=1+0.10f*Mathf.Sin(3*angle)+0.06f*Mathf.Cos(5*angle);float r=rr/boundary;return Mathf.Max(0.35f,(1-r)*25f)+Mathf.Exp(-(((x+450)*(x+450)+(z-450)*(z-450)))/170000)*90+Mathf.PerlinNoise(x*.003f+12,z*.003f+20)*Mathf.Clamp01((1-r)*6)*12;}
    void MeshLand(){
        // Ring 0 is the centre and ring 16 the coastline, with each ring a shrunken copy of the
        // shore.
        var verts=new List<Vector3>();var cols=new List<Color>();var tris=new List<int>(); int segments=128,rings=16; Func<int,int,Vector3> P=(ring,s)=>{Vector2 q=Shore(s*Mathf.PI*2/segments)*(ring/(float)rings);return new Vector3(q.x,Height(q.x,q.y),q.y);};
        // Every triangle gets three new vertices of its own. Points past 0.87 of the plain ellipse
        // radius are coloured sand, and inner points are coloured grass with slight noise.
        Action<Vector3,Vector3,Vector3> T=(a,b,c)=>{foreach(var p in new []{a,b,c}){tris.Add(verts.Count);verts.Add(p); float r=Mathf.Sqrt(p.x*p.x/(1800*1800*shoreScale*shoreScale)+p.z*p.z/(1700*1700*shoreScale*shoreScale)); if(r>.87f)cols.Add(new Color(.85f,.79f,.55f));else cols.Add(new Color(.38f+.06f*Mathf.PerlinNoise(p.x*.01f,p.z*.01f),.55f,.32f));}};
        // All ring-0 points sit at the centre, so ring 1 needs one triangle per segment. That
        // gives 3,968 triangles and 11,904 vertices, within Unity's default 16-bit index limit.
        // Without the custom shader the sand material is used.
        for(int ring=1;ring<=rings;ring++)for(int s=0;s<segments;s++){var a=P(ring-1,s);var b=P(ring,s);var c=P(ring,s+1);var d=P(ring-1,s+1);T(a,c,b);if(ring>1)T(a,d,c);}var mesh=new Mesh();mesh.name="Ten square kilometre island";mesh.SetVertices(verts);mesh.SetTriangles(tris,0);mesh.SetColors(cols);mesh.RecalculateNormals();mesh.RecalculateBounds();var o=new GameObject("10 km² island surface");o.AddComponent<MeshFilter>().sharedMesh=mesh;var shader=Shader.Find("TelneMex/VertexTerrain");o.AddComponent<MeshRenderer>().sharedMaterial=shader!=null?new Material(shader):ground;o.AddComponent<MeshCollider>().sharedMesh=mesh;
    }
    // All runtime decoration uses Synty source prefabs.  FBX authoring scale differs between packs; measure the geometry, fit the required human reference, then seat the lowest visible point on the terrain.
    public GameObject PlaceAsset(string path,Vector3 at,float desiredHeight,float angle=0){var prefab=Resources.Load<GameObject>(path);if(prefab==null)return null;var o=Instantiate(prefab,at,Quaternion.Euler(0,angle,0),transform);o.name=prefab.name;var ren=o.GetComponentsInChildren<Renderer>();if(ren.Length==0)return o;var bounds=ren[0].bounds;foreach(var r in ren)bounds.Encapsulate(r.bounds);float scale=desiredHeight/Mathf.Max(.01f,bounds.size.y);o.transform.localScale*=scale;bounds=ren[0].bounds;foreach(var r in ren)bounds.Encapsulate(r.bounds);o.transform.position+=Vector3.up*(Height(at.x,at.z)-bounds.min.y);return o;}
    /// <summary>
    /// The fixed seed gives the same layout on every run. Trees are skipped within 160 m of (1180,
    /// -900) or outside the elliptical limit, are 10–24 m tall, and cycle through three variants.
    /// </summary>
    void TreesAndRocks(){var rng=new System.Random(4102);for(int i=0;i<580;i++){float x=(float)(rng.NextDouble()*2400-1200),z=(float)(rng.NextDouble()*2200-900); if(Vector2.Distance(new Vector2(x,z),new Vector2(1180,-900))<160||(x*x)/2600000+(z*z)/2100000>.78)continue;PlaceAsset("Synty/Nature/SM_Tree_0"+((i%3)+1),new Vector3(x,0,z),(10+(float)rng.NextDouble()*14),(float)rng.NextDouble()*360);}
        // Up to 100 rocks of 2–8 m are placed inside a wider ellipse, rotated by 37° steps.
        for(int i=0;i<100;i++){float x=(float)(rng.NextDouble()*2800-1400),z=(float)(rng.NextDouble()*2600-1300); if((x*x)/2800000+(z*z)/2300000>.83)continue;PlaceAsset("Synty/Nature/SM_Rock_0"+((i%2)+1),new Vector3(x,0,z),2+(float)rng.NextDouble()*6,i*37);}
        // Bushes form an 8-by-5 grid, 45 m apart in x and 55 m apart in z, starting at (850,
        // -1000).
        for(int i=0;i<40;i++){float x=850+(i%8)*45,z=-1000+(i/8)*55;PlaceAsset("Synty/Nature/SM_Plant_Bush_01",new Vector3(x,0,z),1.4f,i*70);}
    }
    /// <summary>
    /// The line is raised 0.6 m above the terrain at its seven points only, with straight spans
    /// between them.
    /// </summary>
    void River(){var points=new []{new Vector3(-180,0,300),new Vector3(-60,0,100),new Vector3(220,0,-130),new Vector3(450,0,-420),new Vector3(760,0,-800),new Vector3(920,0,-1180),new Vector3(1050,0,-1370)};var line=new GameObject("Spring-fed stream").AddComponent<LineRenderer>();line.material=Mat("Fresh water",new Color(.23f,.65f,.72f));line.startWidth=line.endWidth=18;line.positionCount=points.Length;line.useWorldSpace=true;for(int i=0;i<points.Length;i++)line.SetPosition(i,new Vector3(points[i].x,Height(points[i].x,points[i].z)+.6f,points[i].z));}
    /// <summary>
    /// Three thin cubes shrink by 2 m in length each, rotate by 55° steps, tilt 12°, share one
    /// material and lose their colliders.
    /// </summary>
    void CampProps(){PlaceAsset("Synty/Nature/SM_Tree_Log_01",IslandSimulation.Places["Beach"]+new Vector3(15,0,12),.8f,60);var metal=Mat("Wreck metal",new Color(.65f,.68f,.62f));for(int i=0;i<3;i++){var b=GameObject.CreatePrimitive(PrimitiveType.Cube);b.name="Crash wreckage";b.transform.position=IslandSimulation.Places["Beach"]+new Vector3(32+i*6,0,-12);b.transform.position+=Vector3.up*Height(b.transform.position.x,b.transform.position.z);b.transform.localScale=new Vector3(11-i*2,1,3);b.transform.rotation=Quaternion.Euler(0,i*55,12);b.GetComponent<Renderer>().sharedMaterial=metal;Destroy(b.GetComponent<Collider>());}}
    public void Sync(){foreach(var p in app.sim.state.people){
        // Over 62, the model is chosen by gender; otherwise by gender and the parity of the id.
        // Under 16 uses 1.35 m, otherwise 1.8 m. The capsule fallback is not scaled. An animator
        // is recorded only when the model has one and the controller loads.
        if(!actors.ContainsKey(p.id)){string actor=p.age>62?(p.gender=="Woman"?"Grandma":"Grandpa"):(p.gender=="Woman"?(p.id%2==0?"HipsterGirl":"SummerGirl"):(p.id%2==0?"HipsterGuy":"Tourist"));var go=PlaceAsset("Synty/Characters/SK_Character_"+actor,p.position,p.age<16?1.35f:1.8f,0);if(go==null)go=GameObject.CreatePrimitive(PrimitiveType.Capsule);go.transform.SetParent(actorRoot);go.name=p.name;actors[p.id]=go;var animator=go.GetComponent<Animator>();if(animator!=null){var controller=Resources.Load<RuntimeAnimatorController>("SurvivorLocomotion");if(controller!=null){animator.runtimeAnimatorController=controller;animator.applyRootMotion=false;animators[p.id]=animator;}}}
        // Lean-tos are laid out in rows of eight at 6 m spacing, so id 10 sits 12 m across and 6 m
        // back from Camp. Each lean-to gets its own material.
        if(p.shelter && !shelters.ContainsKey(p.id)){var lean=GameObject.CreatePrimitive(PrimitiveType.Cube);shelters[p.id]=lean;lean.name=p.name+" lean-to";var positionOnCamp=IslandSimulation.Places["Camp"]+new Vector3(p.id%8*6,0,p.id/8*6);positionOnCamp.y=Height(positionOnCamp.x,positionOnCamp.z)+1;lean.transform.position=positionOnCamp;lean.transform.localScale=new Vector3(3,1.8f,3);lean.transform.rotation=Quaternion.Euler(0,0,18);lean.GetComponent<Renderer>().material=Mat("Salvaged cloth",new Color(.57f,.54f,.35f));}
    }}
    /// <summary>
    /// Lean-tos are not children of actorRoot, so they and their materials are destroyed here with
    /// their ids.
    /// </summary>
    public void ClearActors(){foreach(var a in actors.Values)if(a!=null)Destroy(a);foreach(var lean in shelters.Values){Destroy(lean.GetComponent<Renderer>().sharedMaterial);Destroy(lean);}actors.Clear();animators.Clear();shelters.Clear();}
    /// <summary>
    /// animators holds only actors whose model has an Animator and a loaded controller.
    /// </summary>
    Dictionary<int,GameObject> shelters=new Dictionary<int,GameObject>(); Dictionary<int,Animator> animators=new Dictionary<int,Animator>();
    /// <summary>
    /// When playing, the position is interpolated between updates. For example, elapsed 2, fraction
    /// 0.5 and duration 5 give 0.5, the midpoint. Turning eases 25% per frame toward the flat
    /// travel direction when the move exceeds 0.1 m. Dead people are hidden, not removed.
    /// </summary>
    void Update(){if(app==null||view==null)return;float alpha=app.playing?app.fraction:0;foreach(var p in app.sim.state.people)if(actors.ContainsKey(p.id)){var actor=actors[p.id];Vector3 displayed=p.position;if(p.task!=null&&app.playing)displayed=Vector3.Lerp(p.task.from,p.task.to,Mathf.Clamp01((p.task.elapsed+alpha)/p.task.duration));displayed.y=Height(displayed.x,displayed.z);Vector3 travel=displayed-actor.transform.position;if(travel.sqrMagnitude>.01f){Vector3 flat=travel;flat.y=0;if(flat.sqrMagnitude>.01f)actor.transform.rotation=Quaternion.Slerp(actor.transform.rotation,Quaternion.LookRotation(flat),.25f);}actor.transform.position=displayed;actor.SetActive(!p.dead);Animator animator;if(animators.TryGetValue(p.id,out animator))animator.SetFloat("Speed",app.playing&&p.task!=null&&p.task.to!=p.task.from?1:0);}
        // Unscaled time keeps following working while simulation time is paused or scaled.
        if(follow&&app.Selected!=null)focus=Vector3.Lerp(focus,app.Selected.position,Time.unscaledDeltaTime*3);
        // Input is ignored over the right-hand panel, 440 of 1600 reference pixels, and while
        // editing. One scroll notch moves the camera 13% closer, clamped to 12–4500 m. Panning is
        // relative to yaw, speeds up with distance and turns off following.
        if(Input.mousePosition.x<Screen.width-440*Screen.width/1600f && !app.editing){distance=Mathf.Clamp(distance*(1-Input.mouseScrollDelta.y*.13f),12,4500);if(Input.GetMouseButton(1)){yaw+=Input.GetAxis("Mouse X")*3;pitch=Mathf.Clamp(pitch-Input.GetAxis("Mouse Y")*2,20,85);}Vector3 move=new Vector3(Input.GetAxisRaw("Horizontal"),0,Input.GetAxisRaw("Vertical"));if(move.sqrMagnitude>0){follow=false;focus+=Quaternion.Euler(0,yaw,0)*move*distance*Time.unscaledDeltaTime*.5f;}}
        // Sun intensity peaks at 1.2 at hour 12, is 0.7 at hours 6 and 18, and is floored at 0.25
        // overnight. The sun's angle is never changed.
        float terrain=Height(focus.x,focus.z);Vector3 frame=new Vector3(focus.x,terrain+2,focus.z);view.transform.position=frame+Quaternion.Euler(pitch,yaw,0)*new Vector3(0,0,-distance);view.transform.LookAt(frame);if(sun!=null)sun.GetComponent<Light>().intensity=Mathf.Max(.25f,.7f+0.5f*Mathf.Sin((app.sim.state.hour%24-6)/24f*Mathf.PI*2));}
    /// <summary>
    /// A distance of 4300 is within the zoom clamp, so Overview survives the next Update.
    /// </summary>
    public void Overview(){follow=false;focus=Vector3.zero;distance=4300;pitch=65;}public void Follow(){follow=true;distance=75;}
    /// <summary>
    /// Labels sit 3 m above each actor and are skipped behind the camera or over the panel. GUI y
    /// runs downward, hence the flip. A click on a label selects that person and consumes the
    /// event.
    /// </summary>
    void OnGUI(){if(view==null||app==null)return;var style=new GUIStyle(GUI.skin.label){fontSize=13,alignment=TextAnchor.MiddleCenter};style.normal.textColor=new Color(.98f,.92f,.70f);foreach(var p in app.sim.state.people){if(p.dead||!actors.ContainsKey(p.id))continue;Vector3 screen=view.WorldToScreenPoint(actors[p.id].transform.position+Vector3.up*3);if(screen.z<=0||screen.x>=Screen.width-440*Screen.width/1600f)continue;Rect r=new Rect(screen.x-70,Screen.height-screen.y-16,140,26);GUI.Label(r,(p.id==app.selectedId?"● ":"")+p.name,style);if(Event.current.type==EventType.MouseDown&&r.Contains(Event.current.mousePosition)){app.selectedId=p.id;Event.current.Use();}}}
}
}
