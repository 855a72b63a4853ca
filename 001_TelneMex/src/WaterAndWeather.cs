/*
 * Models drinking water as lots that carry salt, pathogen and chemical levels. Lots are created by
 * collecting from the sea, a rain collector or local fresh water, and boiling or distilling them
 * burns a cell's fallen wood and records fuel and losses in the world ledger. WorldRules holds the
 * hazard toggles, and its Paradise preset turns all of them off. WorldWeatherView applies weather
 * and tide once per hour, shows a fire for each burning cell, tints the terrain by total soil
 * water and snow from time to time, and rebuilds a camera-centred mesh of rain or snow streaks
 * every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelneMex
{
    [Serializable] public class WorldRules
    {
        public bool weather = true, dangerousWildlife = true, poisonousFood = true, fireSpread = true, finiteResources = true;
        public static WorldRules Paradise() => new WorldRules { weather = false, dangerousWildlife = false, poisonousFood = false, fireSpread = false, finiteResources = false };
    }
    [Serializable] public class WaterLot
    {
        public int id, cellId, ownerId, structureId; public string source, process = "Untreated"; public float litres, saltGPerL, pathogens, chemicals;
        /// <summary>
        /// A lot is eligible only when all three levels are under their limits; boiled sea water at
        /// 35 / 0.9 ≈ 38.9 g/L salt stays ineligible.
        /// </summary>
        public bool Eligible => saltGPerL < .5f && pathogens < .05f && chemicals < .05f;
    }
    public static class WaterOperations
    {
        /// <summary>
        /// Returns a new one-litre lot, or null when the cell is unknown, a sea draw is not
        /// coastal, or the chosen supply holds less than a litre. Any source other than the two
        /// named ones is treated as fresh water at the cell.
        /// </summary>
        public static WaterLot Collect(LivingWorld world, int cellId, string source)
        {
            var s = world.state; var cell = s.cells.Find(q => q.id == cellId); if (cell == null) return null;
            var lot = new WaterLot { id = s.nextLot++, cellId = cellId, source = source, litres = 1, pathogens = .3f };
            if (source == "Sea")
            {
                if (!cell.coastal) return null;
                // Sea draws take nothing from a store here; only the ledger's sea intake grows.
                lot.saltGPerL = 35; lot.pathogens = .3f; s.ledger.seaInL += 1;
            }
            else if (source == "Rain collector")
            {
                var c = s.collectors.Find(q => q.cellId == cellId);
                if (c == null || c.storedL < 1) return null;
                c.storedL -= 1; lot.pathogens = .15f;
            }
            else
            {
                if (s.springL < 1 || !world.map.FreshwaterAt(cell.x, cell.z)) return null;
                // The lot is renamed after the local water body, and that name then sets its
                // pathogen level below.
                s.springL -= 1; lot.source = world.map.FreshwaterName(cell.x, cell.z);
                // Standing water carries more pathogens; rain washes the site's sampled contamination in.
                lot.pathogens = lot.source == "Pond" || lot.source == "Lake" ? .45f : .25f; lot.chemicals = s.rainMmHour > 0 ? cell.contamination * .15f : 0;
            }
            s.water.Add(lot); return lot;
        }
        /// <summary>
        /// Boils or distils a lot in place, paying fuel from its cell's fallen wood. It returns
        /// false with nothing changed when the lot is null or empty, the process is unknown, the
        /// cell is missing or there is too little wood.
        /// </summary>
        public static bool Treat(LivingWorld world, WaterLot lot, string process)
        {
            if (lot == null || lot.litres <= 0 || process != "Boil" && process != "Distill") return false;
            var cell = world.state.cells.Find(q => q.id == lot.cellId); if (cell == null) return false;
            // Fuel scales with volume and wood moisture: distilling 1 L at fuel moisture 0.25
            // needs 1 × 0.8 × 1.25 = 1 kg, and boiling it needs 0.1875 kg.
            float fuel = lot.litres * (process == "Distill" ? .8f : .15f) * (1 + cell.fuelMoisture);
            if (cell.fallenWoodKg < fuel) return false;
            cell.fallenWoodKg -= fuel; world.state.ledger.burnedKg += fuel;
            if (process == "Boil")
            {
                // Boiling loses a tenth to evaporation, so salt is divided by 0.9 to keep its mass
                // constant; pathogens are cleared but chemicals stay.
                float before = lot.litres; lot.litres *= .9f; lot.saltGPerL /= .9f; lot.pathogens = 0;
                world.state.ledger.evaporationOutL += before - lot.litres;
                lot.process = "Boiled (salt and chemicals remain)";
            }
            else
            {
                // The steam volume is taken before the lot shrinks. Seventy percent leaves as a
                // salt-free new lot with half the chemicals, and the original keeps 30% as brine,
                // so 35 g/L becomes about 116.7 g/L.
                float steam = lot.litres * .7f;
                lot.saltGPerL /= .3f; lot.litres *= .3f;
                var fresh = new WaterLot { id = world.state.nextLot++, cellId = lot.cellId, ownerId = lot.ownerId, structureId = lot.structureId, source = "Condensed steam", litres = steam, saltGPerL = 0, pathogens = 0, chemicals = lot.chemicals * .5f, process = "Distilled; volatile-chemical uncertainty retained" };
                world.state.water.Add(fresh); lot.process = "Concentrated brine remainder";
            }
            return true;
        }
    }
    public class WorldWeatherView : MonoBehaviour
    {
        /// <summary>
        /// The terrain mesh, its original colours and its vertices are filled lazily by
        /// UpdateGround and cleared by Refresh; phase drives the motion of the streaks.
        /// </summary>
        public ExplorerApp app; public LivingWorld model; Mesh mesh; MeshRenderer streakRenderer; float phase, lastRefresh; Mesh terrain; Color[] baseColors; Vector3[] vertices;
        /// <summary>
        /// lastHour starts at -1 so the first Update always applies weather. fires maps a cell id
        /// to that cell's fire object.
        /// </summary>
        int lastHour = -1; readonly Dictionary<int, GameObject> fires = new Dictionary<int, GameObject>();
        void Start()
        {
            var child = new GameObject("Local precipitation"); child.transform.SetParent(transform);
            // The mesh is marked dynamic because Update replaces its contents every frame while it
            // rains.
            mesh = new Mesh { name = "Rain and snow streaks" }; mesh.MarkDynamic();
            child.AddComponent<MeshFilter>().sharedMesh = mesh;
            streakRenderer = child.AddComponent<MeshRenderer>();
            streakRenderer.sharedMaterial = Resources.Load<Material>("WeatherStreak");
        }
        // World-wide settings can change snow and surface-water rules while an exploration is loaded.
        // Force both the cheap ground recolour and the slower water refresh, exactly as a new load does.
        public void Refresh()
        {
            lastHour = -1; terrain = null; baseColors = null; lastRefresh = -10;
            foreach (var f in fires.Values) if (f != null) Destroy(f); fires.Clear();
        }
        void Update()
        {
            // Nothing updates unless the explore screen is showing and the world is ready.
            if (app == null || model == null || app.screen != "Explore" || !app.world.ready) return;
            var s = model.state;
            if (s.hour != lastHour)
            {
                lastHour = s.hour;
                // Weather and tide are applied once per simulated hour, and the ocean and shallows
                // are raised by the tide height.
                app.world.ApplyWeather(s);
                var ocean = app.world.contents.Find("Ocean"); if (ocean != null) ocean.localPosition = Vector3.up * s.tideM;
                var shallows = app.world.contents.Find("Coastal shallows"); if (shallows != null) shallows.localPosition = Vector3.up * s.tideM;
            }
            foreach (var cell in s.cells)
            {
                // A fire object is created once per burning cell and then reused by toggling it
                // active; with fire spread off, every existing fire is hidden.
                if (model.Rules.fireSpread && cell.burningKg > 0)
                {
                    if (!fires.TryGetValue(cell.id, out var go) || go == null)
                    {
                        go = new GameObject("Vegetation fire at site " + cell.id); go.transform.SetParent(transform);
                        go.transform.position = new Vector3(cell.x, app.world.generator.Height(cell.x, cell.z), cell.z);
                        var fire = go.AddComponent<CampfireVisual>(); fire.app = app; fire.cell = cell.id; fire.Build(); fires[cell.id] = go;
                    }
                    go.SetActive(true);
                }
                else if (fires.TryGetValue(cell.id, out var old) && old != null) old.SetActive(false);
            }
            // Ground wetting and snow tinting are potentially expensive on very dense terrain meshes.
            if (Time.unscaledTime - lastRefresh > 2f && (lastRefresh < 0 || s.hour % 6 == 0))
            {
                // The ground is recoloured at most every two seconds, and after the first time
                // only on hours divisible by six. Refresh's -10 makes the next check pass at once.
                lastRefresh = Time.unscaledTime; UpdateGround();
            }
            if (streakRenderer == null) return;
            streakRenderer.enabled = s.rainMmHour > 0;
            if (!streakRenderer.enabled) return;
            if (app.ecologyRunning && !app.paused) phase += Time.unscaledDeltaTime;
            // Snow uses 120 quads and rain 180, chosen by whether the temperature is below zero.
            var cam = app.world.cameraView; int n = s.temperatureC < 0 ? 120 : 180;
            var verts = new Vector3[n * 4]; var tris = new int[n * 6]; var colors = new Color[n * 4];
            var right = cam.transform.right * .035f; bool snow = s.temperatureC < 0;
            for (int i = 0; i < n; i++)
            {
                // Each streak gets a fixed spot in a 40 m box around the camera from its index.
                // Its height wraps through the box as phase grows, with snow falling at 1.8 and
                // rain at 15 per unit of phase.
                float dx = Mathf.Repeat(i * 13.198f, 40) - 20, dz = Mathf.Repeat(i * 7.431f, 40) - 20;
                float y = 20 - Mathf.Repeat(i * 3.771f + phase * (snow ? 1.8f : 15), 40);
                var p = cam.transform.position + new Vector3(dx, y, dz);
                // Rain quads stretch 0.8 upward and lean against the wind, while snow quads are
                // short and follow the camera's up axis.
                var vel = snow ? cam.transform.up * .08f : new Vector3(-s.windMS * .025f, .8f, 0);
                int v = i * 4;
                verts[v] = p - right; verts[v + 1] = p + right; verts[v + 2] = p + right + vel; verts[v + 3] = p - right + vel;
                for (int k = 0; k < 4; k++) colors[v + k] = snow ? new Color(.9f, .95f, 1, .7f) : new Color(.65f, .8f, .9f, .35f);
                // Each quad is two triangles that share vertices v and v + 2.
                int t = i * 6; tris[t] = v; tris[t + 1] = v + 1; tris[t + 2] = v + 2; tris[t + 3] = v; tris[t + 4] = v + 2; tris[t + 5] = v + 3;
            }
            // Clearing first keeps the old triangles from indexing past a shorter vertex array
            // when the count switches between rain and snow.
            mesh.Clear(); mesh.vertices = verts; mesh.colors = colors; mesh.triangles = tris; mesh.RecalculateBounds();
        }
        void UpdateGround()
        {
            // The terrain is found once by its object name and cached; if it is absent, no
            // recolouring happens.
            if (terrain == null)
            {
                var land = app.world.contents.Find("Terrain — 10 square kilometres");
                if (land == null) return;
                // Reading .mesh gives this filter its own mesh instance, so colour writes do not
                // alter a shared asset.
                terrain = land.GetComponent<MeshFilter>().mesh; vertices = terrain.vertices; baseColors = terrain.colors;
            }
            float water = 0, snowTotal = 0;
            foreach (var c in model.state.cells) { water += c.soilL; snowTotal += c.snowL; }
            // Wetness follows the average soil water over ten million square metres, reaching full
            // at 35.
            float wet = Mathf.Clamp01(water / 1e7f / 35), snow = Mathf.Clamp01(snowTotal / 1e7f / 12);
            // Snow saturates at an average of 12 per square metre. For example, total soil water
            // of 1.75e8 gives wet 0.5, which moves land colour 32.5% toward brown.
            var colours = new Color[baseColors.Length];
            for (int i = 0; i < colours.Length; i++)
            {
                var v = vertices[i];
                // Sea vertices keep their original colour; land is first darkened by wetness, then
                // whitened by snow.
                if (!app.world.generator.Land(v.x, v.z)) { colours[i] = baseColors[i]; continue; }
                colours[i] = Color.Lerp(baseColors[i], new Color(.42f, .34f, .18f).linear, wet * .65f);
                colours[i] = Color.Lerp(colours[i], new Color(.86f, .9f, .91f).linear, snow);
            }
            terrain.colors = colours;
        }
    }
}
