/*
 * Turns world settings into a deterministic island: a seed hash fixes the noise offsets and the
 * climate, and height, land, river, fresh water and biome queries are answered from them. Public
 * queries divide world coordinates by the linear scale for the island size and evaluate a
 * canonical map. Terrain version 2 and later delegate to a TerrainLayout, while older worlds use a
 * harmonic outline, Perlin hills and a precomputed river bed. Colours feed a shaded preview
 * texture, and a fingerprint string summarises values that identify the generated world.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    [Serializable] public class WorldSettings
    {
        /// <summary>
        /// islandSize is an area in square kilometres, since AreaM2 is 1e7 m² times size over ten.
        /// </summary>
        public int schema = 1, resourceBaseline = LivingWorld.ManagedTarget, terrainVersion = 2, islandSize = 10; public string worldRunId = "";
        public string seed = "TelneMex", mode = "Random", resolved = "Temperate"; public bool paradise, excludeRuins;
        public float timeOfDay = 14f; public string version = "0.8.0"; public Vector2[] sidebarRegion;
        public Vector3 cameraPosition, cameraAngles; public EcologyState ecology; public WorldRules rules = new WorldRules(); public EnvironmentOptions environment = new EnvironmentOptions(); public SurvivorState survivors;
    }
    public class WorldGenerator
    {
        public WorldSettings settings; public int hash; public float scale, offset;
        public int Size => settings.islandSize;
        /// <summary>
        /// Size 5 gives an area fraction of 0.5, an area of 5e6 m² and a linear scale of about
        /// 0.707, so every distance shrinks by that factor.
        /// </summary>
        public float AreaFraction => Size / 10f;
        public float AreaM2 => 1e7f * AreaFraction;
        public float LinearScale => Mathf.Sqrt(AreaFraction);
        public float ManagedCapacity => settings.resourceBaseline * AreaFraction;
        public Vector2 town = new Vector2(300, -180); public Vector2 TownPosition => town * LinearScale;
        public float MapExtent => 2400f * LinearScale;
        public string Landform => layout?.Description ?? "Legacy mountain island";
        public string FreshwaterLayout => layout?.WaterDescription ?? "Legacy southern stream";
        public string Climate => settings.resolved == "Ruined city" ? "Temperate" : settings.resolved;
        float[] riverBed; public float RiverMouthZ = -1700f; public TerrainLayout layout;
        public WorldGenerator(WorldSettings settings)
        {
            // A zero or negative size falls back to 10 and other sizes are clamped to 1–10; the
            // result is written back into the settings object.
            this.settings = settings; settings.islandSize = settings.islandSize <= 0 ? 10 : Mathf.Clamp(settings.islandSize, 1, 10);
            if (settings.resourceBaseline <= 0) settings.resourceBaseline = LivingWorld.ManagedTarget;
            // The offset comes from the seed hash, so the same seed always yields the same noise
            // offsets.
            hash = Hash(settings.seed); offset = ((uint) hash % 10000u) * 0.137f;
            settings.resolved = Resolve(settings.seed, settings.mode, settings.excludeRuins); scale = 1f;
            // Newer terrain returns here, and the legacy river bed stays null for it.
            if (settings.terrainVersion >= 2) { layout = new TerrainLayout(this); layout.NormalizeCoast(); layout.Generate(); return; }
            // Version 1 fitted a harmonic outline to the unscaled map, then multiplied by scale.
            // Keep those worlds bitwise stable.
            double measured = 0;
            // A shoelace sum over 512 outline points measures the area while scale is still 1, and
            // scale is then set so that area becomes 1e7 m².
            Vector2 previous = CanonicalBoundary(0);
            for (int i = 1; i <= 512; i++) { Vector2 p = CanonicalBoundary(i * Mathf.PI * 2 / 512); measured += previous.x * p.y - p.x * previous.y; previous = p; }
            scale = Mathf.Sqrt(1e7f / (float) (Math.Abs(measured) * .5));
            // Walks south from z 360 in 10 m steps along the river line; the mouth is the last
            // point still on land.
            for (float z = 360; z > -2500; z -= 10) if (!CanonicalLand(RiverX(z), z)) { RiverMouthZ = z + 10; break; }
            riverBed = new float[128];
            // The bed starts 2 below the ground at the source. Each of the 128 samples drops at
            // least 0.03, stays 1 below the ground and never goes below zero.
            float bed = Core(RiverX(360), 360) - 2;
            for (int i = 0; i < 128; i++)
            {
                float z = Mathf.Lerp(360, RiverMouthZ, i / 127f);
                bed = Mathf.Max(0, Mathf.Min(bed - 0.03f, Core(RiverX(z), z) - 1));
                riverBed[i] = bed;
            }
        }
        /// <summary>
        /// 32-bit FNV-1a over UTF-16 characters; a null seed hashes the same as an empty one.
        /// </summary>
        public static int Hash(string text) { unchecked { uint h = 2166136261; foreach (char c in text ?? "") { h ^= c; h *= 16777619; } return (int) h; } }
        public static string Resolve(string seed, string mode, bool exclude)
        {
            // A fixed mode is returned as is, except that Ruined city becomes Temperate when ruins
            // are excluded. Random mode gives ruins to 20 of every 1000 hash values and otherwise
            // picks a climate by h / 1000 mod 3.
            if (mode != "Random") return exclude && mode == "Ruined city" ? "Temperate" : mode;
            uint h = (uint) Hash(seed);
            if (!exclude && h % 1000 < 20) return "Ruined city";
            return new[] { "Tropical", "Temperate", "Cold" }[(h / 1000) % 3];
        }
        public Vector2 Boundary(float angle) => CanonicalBoundary(angle) * LinearScale;
        public Vector2 CanonicalBoundary(float angle)
        {
            if (layout != null) return layout.Boundary(angle);
            float o = offset * 0.013f;
            // The legacy outline is an 1800 by 1700 ellipse whose radius wobbles by three
            // trigonometric terms.
            float r = 1 + 0.15f * Mathf.Sin(3 * angle + o) + 0.095f * Mathf.Sin(5 * angle - o * 0.7f) + 0.06f * Mathf.Cos(9 * angle + o * 0.3f);
            return new Vector2(Mathf.Cos(angle) * r * 1800, Mathf.Sin(angle) * r * 1700) * scale;
        }
        public float Fraction(float x, float z) => CanonicalFraction(x / LinearScale, z / LinearScale);
        public float CanonicalFraction(float x, float z)
        {
            // The fraction is 1 on the coast, under 1 inland and over 1 at sea.
            if (layout != null)
            {
                float angle = Mathf.Atan2(z, x);
                return new Vector2(x, z).magnitude / Mathf.Max(1, CanonicalBoundary(angle).magnitude);
            }
            float a = Mathf.Atan2(z / 1700, x / 1800);
            Vector2 b = CanonicalBoundary(a);
            float bx = b.x / (1800 * scale), bz = b.y / (1700 * scale), br = Mathf.Sqrt(bx * bx + bz * bz);
            // Actual ground radius over shoreline radius at the same bearing.
            return Mathf.Sqrt(x * x / (3.24e6f * scale * scale) + z * z / (2.89e6f * scale * scale)) / br;
        }
        public bool Land(float x, float z) => Fraction(x, z) <= 1;
        public bool CanonicalLand(float x, float z) => CanonicalFraction(x, z) <= 1;
        public float RiverX(float z) => Mathf.Sin(z * .0018f + offset * .02f) * 200 + Mathf.Sin(z * .004f) * 50;
        public bool River(float x, float z) => CanonicalRiver(x / LinearScale, z / LinearScale);
        /// <summary>
        /// The legacy river is an 8 m wide band around RiverX, between z 360 and the mouth, on land
        /// only.
        /// </summary>
        public bool CanonicalRiver(float x, float z) { if (layout == null) return z <= 360 && z >= RiverMouthZ && Mathf.Abs(x - RiverX(z)) < 4 && CanonicalLand(x, z); return layout.WaterAt(x, z, 0); }
        float Core(float x, float z)
        {
            float c = CanonicalFraction(x, z);
            // Beyond the coast the core sits at -1 and falls 12 for each unit of fraction past 1.
            if (c > 1) return -12 * (c - 1) - 1;
            float coast = Mathf.Clamp01((1 - c) * 8);
            float wideMass = Mathf.PerlinNoise(x * .0008f + offset, z * .0008f + offset + 25);
            float hills = Mathf.PerlinNoise(x * .003f + offset + 7, z * .003f + offset + 38);
            float volcano = Mathf.Exp(-((x + 400) * (x + 400) + (z - 450) * (z - 450)) / 480000);
            float land = (4 + wideMass * 65 + hills * 18 + volcano * (Climate == "Cold" ? 220 : 115)) * coast * (settings.environment?.terrainRuggedness ?? 1);
            // Land height ramps in over the outer eighth of the radius through coast, and the
            // final blend from 0.3 covers the outer 1/35.
            return Mathf.Lerp(.3f, land, Mathf.Clamp01((1 - c) * 35));
        }
        public float Height(float x, float z) {
            float h = CanonicalHeight(x / LinearScale, z / LinearScale) * LinearScale;
            // In paradise, ground within 100 m of the centre becomes a mesa at least 8 high,
            // easing back to normal terrain by 140 m.
            if (settings.paradise) { float mesa = Mathf.Max(8, CanonicalHeight(0,0) * LinearScale); h = Mathf.Lerp(h, mesa, Mathf.SmoothStep(0,1,Mathf.InverseLerp(140,100,new Vector2(x,z).magnitude))); }
            return h;
        }
        public float CanonicalHeight(float x, float z)
        {
            if (layout != null) return layout.Height(x, z);
            float h = Core(x, z);
            // Ruined city pulls terrain toward the town's height, fully within 320 m and fading
            // out by 470 m.
            if (settings.resolved == "Ruined city") { float taper = Vector2.Distance(new Vector2(x, z), town); h = Mathf.Lerp(h, Core(town.x, town.y), Mathf.Clamp01((470 - taper) / 150)); }
            if (riverBed != null && z <= 360 && z >= RiverMouthZ)
            {
                float d = Mathf.Abs(x - RiverX(z));
                // z maps to a fractional index among the 128 bed samples, capped so i0 + 1 stays
                // in range. Ground within 40 m of the river line is pulled toward the bed, fully
                // at the line.
                float t = Mathf.InverseLerp(360, RiverMouthZ, z) * 127;
                int i0 = Mathf.Min(126, Mathf.FloorToInt(t));
                float bed = Mathf.Lerp(riverBed[i0], riverBed[i0 + 1], t - i0);
                h = Mathf.Lerp(h, bed, Mathf.Clamp01(1 - d / 40));
            }
            return h;
        }
        public bool FreshwaterAt(float x, float z, float reach=125) => CanonicalFreshwaterAt(x / LinearScale, z / LinearScale, reach / LinearScale);
        /// <summary>
        /// Legacy fresh water is anything within reach of the river line from z 450 down to the
        /// mouth, a wider span than the river itself.
        /// </summary>
        public bool CanonicalFreshwaterAt(float x, float z, float reach=125) { if (layout == null) return z <= 450 && z >= RiverMouthZ && Mathf.Abs(x - RiverX(z)) < reach; return layout.WaterAt(x, z, reach); }
        /// <summary>
        /// Without a layout, every fresh water source is named Stream.
        /// </summary>
        public string FreshwaterName(float x, float z) => layout?.WaterName(x / LinearScale, z / LinearScale) ?? "Stream";
        public int Biome(float x, float z)
        {
            if (settings.paradise && new Vector2(x, z).magnitude < 100) return 3;
            return CanonicalBiome(x / LinearScale, z / LinearScale);
        }
        public int CanonicalBiome(float x, float z)
        {
            // Biome codes are checked in order: 0 beyond the coast, 1 river, 7 within 350 m of a
            // ruined town, 2 the outer tenth, 6 or 5 by height, then 4 or 3 by noise.
            float f = CanonicalFraction(x, z); if (f > 1) return 0;
            if (CanonicalRiver(x, z)) return 1;
            if (settings.resolved == "Ruined city" && Vector2.Distance(new Vector2(x, z), town) < 350) return 7;
            if (f > .9f) return 2; float h = CanonicalHeight(x, z);
            // In a cold climate, heights above 85 give 6 and heights above 70 give 5; elsewhere,
            // heights above 135 give 5.
            if (Climate == "Cold" && h > 85) return 6; if (h > (Climate == "Cold" ? 70 : 135)) return 5;
            return Mathf.PerlinNoise(x * .0017f + offset + 100, z * .0017f + offset) > .4f ? 4 : 3;
        }
        public Color ColorAt(float x, float z) => Biome(x, z) switch
        {
            0 => new Color(.07f, .29f, .39f), 1 => new Color(.24f, .66f, .73f), 2 => Climate == "Cold" ? new Color(.62f, .67f, .65f) : new Color(.84f, .76f, .51f),
            3 => Climate == "Cold" ? new Color(.66f, .73f, .7f) : Climate == "Tropical" ? new Color(.47f, .65f, .3f) : new Color(.48f, .6f, .35f),
            4 => Climate == "Cold" ? new Color(.26f, .42f, .38f) : Climate == "Tropical" ? new Color(.19f, .44f, .25f) : new Color(.27f, .43f, .25f),
            5 => new Color(.49f, .5f, .46f), 6 => new Color(.5f, .54f, .53f), _ => new Color(.42f, .39f, .34f)
        };
        public Texture2D Preview(int size = 512)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGB24, false) { filterMode = FilterMode.Bilinear };
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++) for (int x = 0; x < size; x++)
            {
                // Pixels span 4800 m times the linear scale, centred on the origin, so the preview
                // covers plus or minus MapExtent.
                float wx = (x / (float) (size - 1) - .5f) * 4800 * LinearScale, wz = (y / (float) (size - 1) - .5f) * 4800 * LinearScale;
                Color c = ColorAt(wx, wz);
                if (Land(wx, wz) && !River(wx, wz))
                {
                    // Shade is positive where ground falls toward +x and +z; a total difference of
                    // 25 reaches the 1.2 brightness cap.
                    float shade = Height(wx - 12, wz) - Height(wx + 12, wz) + Height(wx, wz - 12) - Height(wx, wz + 12);
                    c *= Mathf.Clamp(1 + shade * 0.008f, .65f, 1.2f);
                }
                pixels[y * size + x] = c;
            }
            tex.SetPixels(pixels); tex.Apply(); return tex;
        }
        /// <summary>
        /// The string combines size, resource baseline, terrain version, seed hash, climate, scale
        /// and one sampled height. Floats are printed in round-trip form with invariant culture, so
        /// the text does not vary with locale.
        /// </summary>
        public string Fingerprint() => $"{Size}/{settings.resourceBaseline}/{settings.terrainVersion}/{hash}/{settings.resolved}/{scale.ToString("R", CultureInfo.InvariantCulture)}/{Height(100,100).ToString("R", CultureInfo.InvariantCulture)}";
    }
}
