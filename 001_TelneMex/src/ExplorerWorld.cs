/*
 * Builds a seeded island scene from a WorldGenerator. Initialize sets up the camera, sky, sun,
 * lighting and the ocean and road materials. Generate, stepped as an iterator, then replaces the
 * previous world under one contents root with a terrain mesh, water, trees, rocks, shrubs and, for
 * one setting, ruins. Placement draws from a single System.Random seeded from the generator's
 * hash, so one generator repeats its layout only while the order and number of draws stay fixed.
 * Asset loads, scales, grounds and tints each prop, while ApplyTime and ApplyWeather later drive
 * the sun and fog. StructureFireVisual mirrors one simulated structure on its GameObject each
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TelneMex {
public class ExplorerWorld : MonoBehaviour {
    /// <summary>
    /// Prefab lookups by key. A failed load is stored as null as well, so a missing asset is looked
    /// up only once and Asset then returns null.
    /// </summary>
    readonly Dictionary<string, GameObject> loaded = new();
    /// <summary>
    /// Tinted clones are keyed by the source material's instance id alone, so every tinted use of
    /// one material shares the first clone and the tint it was made with.
    /// </summary>
    readonly Dictionary<int, Material> snowMaterials = new();
    Material oceanMat, roadMat;
    Light sun;
    public Camera cameraView;
    public WorldGenerator generator;
    public Transform contents;
    /// <summary>
    /// Reset by each Generate. Each counter goes up once per Asset call, even when that call
    /// returns null; shrubs, rubble, bushes and cars are not counted.
    /// </summary>
    public int trees, rocks, ruins;
    /// <summary>
    /// Creates a Standard-shader material with a low gloss; callers such as the ocean override the
    /// gloss afterwards.
    /// </summary>
    public static Material ColorMaterial(string name, Color color) {
        var shader = Shader.Find("Standard");
        var material = new Material(shader);
        material.name = name;
        material.color = color;
        material.SetFloat("_Glossiness", 0.12f);
        return material;
    }
    /// <summary>
    /// Must run before Generate, since it creates the sun that ApplyTime and ApplyWeather need and
    /// the ocean and road materials that BuildWater and BuildRuins assign.
    /// </summary>
    public void Initialize() {
        var cameraObject = new GameObject("Explorer camera");
        cameraView = cameraObject.AddComponent<Camera>();
        cameraView.tag = "MainCamera";
        cameraView.nearClipPlane = .5f; cameraView.farClipPlane = 25000; cameraView.fieldOfView = 62;
        cameraView.backgroundColor = new Color(.42f,.66f,.76f); cameraView.clearFlags = CameraClearFlags.Skybox;
        var sky = new Material(Shader.Find("Skybox/Procedural"));
        sky.SetColor("_SkyTint", new Color(.50f,.61f,.70f)); sky.SetFloat("_AtmosphereThickness", .7f); sky.SetColor("_GroundColor", new Color(.12f,.29f,.36f));
        RenderSettings.skybox = sky;
        var sunObject = new GameObject("Sun"); sun = sunObject.AddComponent<Light>(); sun.type = LightType.Directional;
        sun.shadows = LightShadows.Soft; sun.shadowStrength = .65f; sun.transform.rotation = Quaternion.Euler(42,-35,0); sun.intensity = 1;
        RenderSettings.sun = sun; RenderSettings.ambientMode = AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color(.40f,.46f,.50f); RenderSettings.ambientEquatorColor=new Color(.24f,.29f,.27f);
        RenderSettings.ambientGroundColor=new Color(.13f,.15f,.11f); RenderSettings.fog=true; RenderSettings.fogMode=FogMode.ExponentialSquared;
        // ApplyWeather rebuilds the fog density from this same base of .000065.
        RenderSettings.fogColor=new Color(.55f,.71f,.75f); RenderSettings.fogDensity=0.000065f; QualitySettings.shadowDistance=450;
        oceanMat = ColorMaterial("Clear ocean", new Color(.10f,.43f,.57f)); oceanMat.SetFloat("_Glossiness", .25f);
        roadMat = ColorMaterial("Abandoned road", new Color(.23f,.24f,.23f));
    }
    // Builds and applies the world as an iterator so progress can be shown while it is built.
    public bool ready; public float progress;
    /// <summary>
    /// The generator is stored first because BuildLand, BuildWater, Asset and BuildRuins all read
    /// it.
    /// </summary>
    public IEnumerator Generate(WorldGenerator g) {
        ready = false; progress = .02f;
        generator = g;
        // Destroy only takes effect at the end of the frame, so the single yield lets the old
        // world go before the new root is made.
        if (contents != null) { Destroy(contents.gameObject); yield return null; }
        contents = new GameObject("Generated world " + g.settings.seed).transform;
        contents.SetParent(transform);
        trees = rocks = ruins = 0;
        BuildLand();
        progress = .16f; yield return null;
        BuildWater(); progress = .22f; yield return null;
        // Trees, rocks, shrubs and ruins use this one generator in that order, so adding, removing
        // or reordering any draw shifts every placement after it.
        var r = new System.Random(g.hash ^ 0xF29C);
        int attempts = 0;
        for (int i = 0; i < Mathf.RoundToInt(14000 * g.AreaFraction); i++) {
            float x = (float)(r.NextDouble()*4200 - 2100) * g.LinearScale, z = (float)(r.NextDouble()*4200 - 2100) * g.LinearScale;
            int biome = g.Biome(x, z);
            // Only biomes 3 and 4 get trees, and biome 3 keeps a spot only when its draw is at
            // most .15. Because of short-circuiting, that extra draw happens only for biome 3, so
            // it also shapes the later sequence.
            if (biome != 3 && biome != 4 || biome == 3 && r.NextDouble() > .15) continue;
            if (g.settings.paradise && new Vector2(x, z).magnitude < 95) continue;
            // CanonicalHeight takes unscaled coordinates, hence the division. Spots below height 7
            // or on a river are dropped.
            if (g.CanonicalHeight(x/g.LinearScale, z/g.LinearScale) < 7 || g.River(x, z)) continue;
            // The sample index picks the variant: i%2 chooses between the two pines and i%3 among
            // the three broadleaf trees.
            string kind = g.Climate == "Tropical" ? "Tropical/SM_Env_Tree_Palm_01" : g.Climate == "Cold" ? "Nature/SM_Tree_Pine_0" + (1+i%2) : "Nature/SM_Tree_0" + (1+i%3);
            var color = g.Climate == "Cold" ? new Color(.78f,.87f,.83f) : Color.white;
            Asset(kind, new Vector3(x,0,z), 12 + (float)r.NextDouble()*13, (float)r.NextDouble()*360, color);
            trees++;
            // Yields after every 65 placed trees. Progress moves through .22 to .64 by the sample
            // index.
            if (++attempts % 65 == 0) { progress = .22f + i / 14000f * .42f; yield return null; }
        }
        progress = .65f;
        for (int i = 0; i < Mathf.RoundToInt(210 * g.AreaFraction); i++) {
            float x = (float)(r.NextDouble()*3900 - 1950) * g.LinearScale, z = (float)(r.NextDouble()*3900 - 1950) * g.LinearScale;
            if (g.settings.paradise && new Vector2(x, z).magnitude < 95) continue;
            if (!g.Land(x, z) || g.Height(x, z) < 2) continue;
            // Rotation i*47 is derived from the index, not drawn, so each rock sample uses only
            // its two coordinate draws.
            Asset("Nature/SM_Rock_0" + (1 + i%2), new Vector3(x,0,z), 2 + (float)r.NextDouble()*7, i*47,
                  g.Climate == "Cold" ? new Color(.85f,.90f,.89f) : Color.white); rocks++;
            if (i % 60 == 0) yield return null;
        }
        // Only living climates grow shrubs; cold land is bare.
        for (int i = 0; i < Mathf.RoundToInt(1800 * g.AreaFraction); i++) {
            // Both coordinates are drawn before any check, so every shrub sample consumes exactly
            // two draws whether or not a bush is placed.
            float x = (float)(r.NextDouble()*3200 - 1600) * g.LinearScale, z = (float)(r.NextDouble()*3200 - 1600) * g.LinearScale;
            if (g.settings.paradise && new Vector2(x, z).magnitude < 95) continue;
            if (g.Biome(x, z) != 3 && g.Biome(x, z) != 4) continue;
            if (g.Climate == "Cold") continue;
            Asset("Nature/SM_Plant_Bush_01", new Vector3(x,0,z), 1 + (float)r.NextDouble()*1.3f, i*37, Color.white);
        }
        if (g.settings.resolved == "Ruined city") { BuildRuins(r); yield return null; }
        // Combine the generated world for speed.
        StaticBatchingUtility.Combine(contents.gameObject);
        progress = .95f;
        ApplyTime(g.settings.timeOfDay);
        ready = true; progress = 1f;
    }
    void BuildLand() {
        // The grid is 193 by 193 vertices (192 cells per side) starting at -MapExtent on both
        // axes. At LinearScale 1 the step is 4800/192 = 25 units, so the grid spans 4800 units.
        float step = 4800 * generator.LinearScale/192f;
        var vertices = new Vector3[193*193]; var colors=new Color[193*193]; var uvs=new Vector2[193*193]; var triangles=new List<int>();
        for (int z=0;z<193;z++) for(int x=0;x<193;x++) {
            float worldX = -generator.MapExtent + x*step, worldZ = -generator.MapExtent + z*step;
            int index = z*193+x; vertices[index] = new Vector3(worldX, generator.Height(worldX, worldZ), worldZ);
            // Vertex colours come from ColorAt, converted to linear space.
            colors[index] = generator.ColorAt(worldX, worldZ).linear; uvs[index] = new Vector2(x/193f,z/193f);
            // Every cell except those on the last row and column adds two triangles. The cell at
            // x=0, z=0 uses vertices 0,193,1 and 1,193,194.
            if (x<192 && z<192) { triangles.Add(index); triangles.Add(index+193); triangles.Add(index+1); triangles.Add(index+1); triangles.Add(index+193); triangles.Add(index+194); }
        }
        // The collider below shares this mesh, so physics follows the rendered surface.
        var mesh = new Mesh(); mesh.name="Seeded island terrain"; mesh.indexFormat=IndexFormat.UInt32; mesh.vertices=vertices; mesh.colors=colors; mesh.uv=uvs; mesh.SetTriangles(triangles,0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
        var terrain = new GameObject("Terrain — " + generator.Size + " square kilometres"); terrain.transform.SetParent(contents); terrain.AddComponent<MeshFilter>().sharedMesh=mesh;
        var renderer=terrain.AddComponent<MeshRenderer>(); renderer.sharedMaterial=Resources.Load<Material>("ExplorerTerrain"); terrain.AddComponent<MeshCollider>().sharedMesh=mesh;
    }
    void BuildWater() {
        // Unity's plane primitive is 10 units wide, so a scale of 20000 gives a 200000-unit ocean.
        // Its collider is removed.
        var ocean = GameObject.CreatePrimitive(PrimitiveType.Plane); ocean.name="Ocean"; ocean.transform.SetParent(contents); ocean.transform.localScale=Vector3.one*20000;
        ocean.GetComponent<Renderer>().sharedMaterial=oceanMat; Destroy(ocean.GetComponent<Collider>());
        var shallow = ColorMaterial("Shallows", new Color(.14f,.52f,.6f));
        var vertices=new List<Vector3>(); var triangles=new List<int>();
        // 257 samples run from angle 0 to 2π inclusive, and the last repeats the first to close
        // the ring. Each sample adds an inner vertex 0.6% and an outer vertex 4.3% beyond the
        // coast point, just above zero height.
        for(int e=0;e<=256;e++){var p=generator.Boundary(e*Mathf.PI*2/256f); vertices.Add(new Vector3(p.x*1.006f,.12f*generator.LinearScale,p.y*1.006f)); vertices.Add(new Vector3(p.x*1.043f,.10f*generator.LinearScale,p.y*1.043f));
          // For sample e, i=e*2 is its inner vertex; the two triangles join the previous pair
          // (i-2, i-1) to this pair (i, i+1).
          if(e>0){int i=e*2; triangles.AddRange(new[]{i-2,i,i-1,i-1,i,i+1});}}
        var ringMesh=new Mesh(); ringMesh.SetVertices(vertices); ringMesh.SetTriangles(triangles,0); ringMesh.RecalculateNormals(); var ring=new GameObject("Coastal shallows"); ring.transform.SetParent(contents); ring.AddComponent<MeshFilter>().sharedMesh=ringMesh; ring.AddComponent<MeshRenderer>().sharedMaterial=shallow;
        if (generator.layout != null) { BuildNewFreshwater(); return; }
        // TransformZ alignment with a 90° pitch lays the line flat, facing up.
        var stream=new GameObject("Freshwater stream"); stream.transform.SetParent(contents); var line=stream.AddComponent<LineRenderer>(); line.material=ColorMaterial("Stream water", new Color(.17f,.53f,.63f)); line.alignment=LineAlignment.TransformZ; line.transform.rotation=Quaternion.Euler(90,0,0); line.startWidth=line.endWidth=6;
        // Walks from z=360 down to RiverMouthZ in 16-unit steps, stopping at the first point off
        // land. Each point sits .3 above the terrain.
        var points = new List<Vector3>(); for (float z=360; z>=generator.RiverMouthZ; z-=16) { float x=generator.RiverX(z); if(!generator.Land(x,z)) break; points.Add(new Vector3(x, generator.Height(x,z)+.3f, z)); }
        line.useWorldSpace = true; line.positionCount=points.Count; line.SetPositions(points.ToArray());
    }
    // The canonical map's rivers and lakes as flat water surfaces.
    void BuildNewFreshwater() {
        foreach (var feature in generator.layout.water) {
            if (feature.Stream) {
                var go = new GameObject("Freshwater stream"); go.transform.SetParent(contents);
                var line = go.AddComponent<LineRenderer>();
                line.material = ColorMaterial("Stream water", new Color(.17f,.53f,.63f));
                line.alignment = LineAlignment.TransformZ; line.transform.rotation = Quaternion.Euler(90,0,0);
                // Widths and points are in layout units multiplied by LinearScale. The .08 lift is
                // added before scaling, so it scales too.
                line.startWidth = line.endWidth = 9 * generator.LinearScale;
                line.useWorldSpace = true; line.positionCount = feature.path.Count;
                for (int p = 0; p < feature.path.Count; p++) {
                    line.SetPosition(p, new Vector3(feature.path[p].x, feature.path[p].y + .08f, feature.path[p].z) * generator.LinearScale);
                }
            } else {
                var vertices = new List<Vector3> { new Vector3(feature.center.x, feature.level, feature.center.y) };
                var triangles = new List<int>();
                const int steps = 64;
                // The loop makes steps+1 rim vertices around centre vertex 0, with the one at 2π
                // repeating the first, giving 64 wedges whose radius comes from RadiusAt.
                for (int i = 0; i <= steps; i++) {
                    float angle = i * Mathf.PI * 2f / steps;
                    float radius = feature.RadiusAt(angle);
                    vertices.Add(new Vector3(feature.center.x + Mathf.Cos(angle)*radius, feature.level, feature.center.y + Mathf.Sin(angle)*radius));
                    // The order (0, i+1, i) runs clockwise when seen from above, so the faces
                    // point up.
                    if (i > 0) triangles.AddRange(new[] { 0, i + 1, i });
                }
                var mesh = new Mesh();
                // Scaling happens after the fan is built, so RadiusAt and level stay in layout
                // units.
                for (int v = 0; v < vertices.Count; v++) { vertices[v] *= generator.LinearScale; }
                mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals();
                var go = new GameObject("Freshwater " + feature.kind); go.transform.SetParent(contents);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterial = ColorMaterial(feature.kind + " water", new Color(.13f,.46f,.55f));
            }
        }
    }
    /// <summary>
    /// Instantiates the prefab at the origin with yaw angle and scales it so its combined renderer
    /// bounds are desiredHeight tall. It then sets its lowest point on the terrain under position.x
    /// and position.z, ignoring position.y.
    /// </summary>
    public GameObject Asset(string key, Vector3 position, float desiredHeight, float angle, Color tint) {
        if(!loaded.TryGetValue(key,out var prefab)){prefab=Resources.Load<GameObject>("Synty/"+key);loaded[key]=prefab;}
        if(prefab==null)return null;
        var go=Object.Instantiate(prefab,Vector3.zero,Quaternion.Euler(0,angle,0),contents);
        var renderers=go.GetComponentsInChildren<Renderer>();if(renderers.Length==0){Destroy(go);return null;}
        Bounds bounds=renderers[0].bounds;foreach(var r in renderers)bounds.Encapsulate(r.bounds);
        // Bounds 4 tall with desiredHeight 12 multiply the scale by 3. The .01 floor avoids
        // division by zero for flat models.
        go.transform.localScale*=desiredHeight/Mathf.Max(.01f,bounds.size.y);
        // Bounds are measured again after scaling. The object is still at the origin, so min.y is
        // the offset from its pivot down to its lowest point.
        bounds=renderers[0].bounds;foreach(var r in renderers)bounds.Encapsulate(r.bounds);
        // Terrain height 10 and min.y -0.5 put the pivot at 10.5, so the base touches the ground.
        position.y=generator.Height(position.x,position.z)-bounds.min.y;go.transform.position=position;
        if(tint!=Color.white){
          foreach(var r in renderers){var mats=r.sharedMaterials;for(int i=0;i<mats.Length;i++)if(mats[i]!=null){int id=mats[i].GetInstanceID();
          if(!snowMaterials.TryGetValue(id,out var mat)){mat=new Material(mats[i]);mat.color=tint;snowMaterials[id]=mat;}mats[i]=mat;}
          r.sharedMaterials=mats;}
        }
        return go;
    }
    public void ApplyTime(float hour) {
        if(sun==null)return;
        sun.transform.rotation=Quaternion.Euler((hour-6)/12*180,-35,0);
        float day=Mathf.Clamp01(Mathf.Sin((hour-6)/12*Mathf.PI));
        // Pitch is 0 at 6h, 90 at noon and 180 at 18h. At noon, intensity is 1.07 and ambient 1.0;
        // at night the clamped sine is 0, giving .12 and .30.
        sun.intensity=.12f+day*.95f;RenderSettings.ambientIntensity=.30f+day*.70f;
    }
    // Weather and the time of day drive one light: the sun arcs across the day's
    // daylight hours, brightness follows the solar altitude, and the fog carries
    // the clouds and the rain.
    public void ApplyWeather(EcologyState state){
        if(sun==null)return;
        // With 10 daylight hours the sun rises at 7 and phase runs 0 to 1 from 7 to 17.
        float sunrise=12f-state.daylightHours/2f;
        // Max(1, …) keeps zero or tiny daylight hours from dividing by zero.
        float phase=((state.hour%24)-sunrise)/Mathf.Max(1f,state.daylightHours);
        // Outside 0..1 the altitude is 0, though the rotation still follows phase.
        float altitude=phase>=0&&phase<=1?Mathf.Sin(phase*Mathf.PI):0;
        sun.transform.rotation=Quaternion.Euler(phase*180,-35,0);
        // Clouds cut direct light by up to 65%: at noon with cloud 1, intensity is .05+.95*.35 =
        // .3825.
        sun.intensity=.05f+altitude*.95f*(1-state.cloud*.65f);
        RenderSettings.ambientIntensity=.12f+altitude*.80f;
        // Cloud .5 with 4 mm/h of rain gives .000065+.00004+.00004 = .000145.
        RenderSettings.fogDensity=.000065f+state.cloud*.00008f+state.rainMmHour*.00001f;
        RenderSettings.fogColor=Color.Lerp(new Color(.12f,.18f,.25f),new Color(.55f,.68f,.72f),altitude);
    }
    void BuildRuins(System.Random r) {
        // Every street sits flat at the height of the town centre, not on the terrain.
        Vector2 heart = generator.TownPosition; float y=generator.Height(heart.x,heart.y);
        // At LinearScale 1, span is 2, giving 5 streets each way 100 units apart and a 5 by 5 grid
        // of blocks.
        int span=Mathf.FloorToInt(2*generator.LinearScale);
        for(int d = -span; d <= span; d++) {
              var road=GameObject.CreatePrimitive(PrimitiveType.Cube);road.name="Cracked street";road.transform.SetParent(contents);
              road.transform.position=new Vector3(heart.x+d*100,y+.15f,heart.y);road.transform.localScale=new Vector3(18,.15f,580*generator.LinearScale);road.GetComponent<Renderer>().sharedMaterial=roadMat;Destroy(road.GetComponent<Collider>());
              var cross=GameObject.CreatePrimitive(PrimitiveType.Cube);cross.name="Abandoned cross street";cross.transform.SetParent(contents);
              // Cross streets sit at .18 instead of .15, so the crossing cubes do not share a
              // surface.
              cross.transform.position=new Vector3(heart.x,y+.18f,heart.y+d*100);cross.transform.localScale=new Vector3(580*generator.LinearScale,.15f,18);cross.GetComponent<Renderer>().sharedMaterial=roadMat;Destroy(cross.GetComponent<Collider>());
        }
        for(int z = -span; z <= span; z++) for(int x = -span; x <= span; x++) {
            // About 14% of blocks stay empty.
            if (r.NextDouble() < .14) continue;
            var p=new Vector3(heart.x+x*100+40,0,heart.y+z*100+40);
            string building="Ruins/SA_Bld_Building_Damaged_0"+(1+r.Next(3));
            // A damaged building is picked first; with a 35% chance it is swapped for a ruin prop,
            // which costs one more draw.
            if (r.NextDouble() < .35) building="Ruins/SA_Prop_BuildingRuin_0"+(1+r.Next(3));
            Asset(building,p,13+(float)r.NextDouble()*12,r.Next(4)*90,Color.white); ruins++;
            // Three rubble pieces go at x offsets -10, 3 and 16, 25 units ahead in z, alternating
            // between two models.
            for(int debris=0;debris<3;debris++) Asset("Ruins/SA_Prop_Rubble_0"+(1+(debris%2)),p+new Vector3(debris*13-10,0,25),1+(float)r.NextDouble()*2,debris*77,Color.white);
            Asset("Nature/SM_Plant_Bush_01",p+new Vector3(12,0,-20),2,0,Color.white);
        }
        // Makes ceil(12*AreaFraction) cars, each 8 units beside a random street running along z
        // and within ±200*LinearScale of the centre.
        for(int i=0;i<Mathf.CeilToInt(12*generator.AreaFraction);i++)
          Asset("Ruins/SA_Prop_BurntBrown_Car_01",new Vector3(heart.x+(r.Next(span*2+1)-span)*100+8,0,heart.y+((float)r.NextDouble()*400-200)*generator.LinearScale),1.8f,i*85,Color.white);
    }
}

// Reads the simulated structure record every frame: a torch flame shows while it
// burns, and a destroyed structure is flattened and darkened into a ruin.
public class StructureFireVisual : MonoBehaviour {
    public ExplorerApp app;
    public int structure;
    GameObject flame;
    bool ruined;
    void Update() {
        // If the app, survivors or record is missing, the whole frame is skipped and the visual is
        // left as it is.
        var record = app?.survivors?.Structure(structure); if (record == null) return;
        // If the prefab fails to load, flame stays null and the load is tried again next frame.
        if (flame == null) {
            var prefab = Resources.Load<GameObject>("Torches/TorchFlame");
            if (prefab != null) {
                flame = Instantiate(prefab, transform);
                flame.transform.localPosition = Vector3.up * .6f; flame.transform.localScale = Vector3.one * 2;
            }
        }
        if (flame != null) flame.SetActive(record.burning);
        // The ruined flag makes the flattening run only once; it is never undone.
        if (record.destroyed && !ruined) {
            ruined = true;
            transform.localScale = Vector3.Scale(transform.localScale, new Vector3(1, .2f, 1));
            // renderer.material gives each renderer its own material instance, so the dark colour
            // does not reach other objects that share the material.
            foreach (var renderer in GetComponentsInChildren<Renderer>()) renderer.material.color = new Color(.12f, .13f, .12f);
        }
    }
}
}
