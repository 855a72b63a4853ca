using System.Collections.Generic;
using UnityEngine;

namespace TelneMex
{
    /// <summary>
    /// The terrain of every new world (terrain version 2): a seeded coastline fitted to ten square
    /// kilometres, one of a few landforms, and streams and lakes carved into the ground. All lengths
    /// are canonical (size 10) metres; WorldGenerator scales them by LinearScale.
    /// </summary>
    public class TerrainLayout
    {
        /// <summary>
        /// A stream (path of water-surface points running down to the sea or into an earlier stream)
        /// or a lake or pond (a level surface inside RadiusAt around center).
        /// </summary>
        public class Feature
        {
            public bool Stream; public string kind; public List<Vector3> path = new List<Vector3>(); public Vector2 center; public float level;
            internal float[] rim; internal float radius;
            // Interpolates the 16 rim samples; the last sample wraps to the first.
            public float RadiusAt(float angle) { float t = Mathf.Repeat(angle, Mathf.PI * 2) / (Mathf.PI * 2) * rim.Length; int i = Mathf.Min(rim.Length - 1, Mathf.FloorToInt(t)); return Mathf.Lerp(rim[i], rim[(i + 1) % rim.Length], t - i); }
        }
        static readonly string[] Forms = { "Single volcanic peak", "Long ridge of hills", "Twin peaks around a saddle", "Low rolling hills" };
        public List<Feature> water = new List<Feature>();
        public string Description, WaterDescription;
        readonly WorldGenerator g; readonly System.Random r; readonly int form;
        readonly float rotation, stretch, a3, a5, a9, p3, p5, p9; float scale = 1, townLevel;
        readonly List<(Vector2 at, float radius, float height)> peaks = new List<(Vector2, float, float)>();
        // Stream segments (from, to and feature), and for each 100 m cell of the map the segments
        // within Carve of it.
        const float Cell = 100, Half = 2600, Carve = 45, HalfWidth = 4.5f;
        readonly List<(Vector3 a, Vector3 b, Feature f)> segments = new List<(Vector3, Vector3, Feature)>();
        List<int>[] cells; readonly List<int> all = new List<int>();
        public TerrainLayout(WorldGenerator generator)
        {
            // One random stream from the hash picks every shape below, so a seed always gives one
            // island; the offset moves the Perlin noise as in the legacy generator.
            g = generator; r = new System.Random(g.hash ^ 0x7E22A1); form = r.Next(Forms.Length); Description = Forms[form];
            rotation = (float) r.NextDouble() * Mathf.PI * 2;
            a3 = Range(.04f, .09f); a5 = Range(.02f, .05f); a9 = Range(.01f, .03f); p3 = Range(0, 7); p5 = Range(0, 7); p9 = Range(0, 7);
            // The ridge and the twin peaks stretch along their axis; the cap keeps the farthest
            // shore within the 2400 m map extent.
            stretch = Mathf.Min(new[] { 1f, 1.35f, 1.25f, 1.1f }[form], 1.24f / (1 + a3 + a5 + a9));
        }
        float Range(float min, float max) => min + (float) r.NextDouble() * (max - min);
        public Vector2 Boundary(float angle)
        {
            // An ellipse of area pi turned by rotation, with three seeded harmonics on its radius.
            float c = Mathf.Cos(angle - rotation) / stretch, s = Mathf.Sin(angle - rotation) * stretch;
            float radius = scale / Mathf.Sqrt(c * c + s * s) * (1 + a3 * Mathf.Sin(3 * angle + p3) + a5 * Mathf.Sin(5 * angle + p5) + a9 * Mathf.Sin(9 * angle + p9));
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
        }
        /// <summary>
        /// Scales the outline so it encloses ten million square metres, by the shoelace sum over 512
        /// samples as the legacy fit does.
        /// </summary>
        public void NormalizeCoast()
        {
            double measured = 0; Vector2 previous = Boundary(0);
            for (int i = 1; i <= 512; i++) { Vector2 p = Boundary(i * Mathf.PI * 2 / 512); measured += previous.x * p.y - p.x * previous.y; previous = p; }
            scale *= Mathf.Sqrt(1e7f / (float) (System.Math.Abs(measured) * .5));
        }
        /// <summary>
        /// Places the landform's peaks, then the streams, a lake with its outlet and a pond, and files
        /// the stream segments by map cell.
        /// </summary>
        public void Generate()
        {
            Vector2 axis = new Vector2(Mathf.Cos(rotation), Mathf.Sin(rotation)), side = new Vector2(-axis.y, axis.x); float length = Boundary(rotation).magnitude;
            if (form == 0) peaks.Add((axis * Range(-200, 200) + side * Range(-200, 200), 650, 1));
            if (form == 1) foreach (float t in new[] { -.55f, -.2f, .15f, .5f }) peaks.Add((axis * t * length + side * Range(-120, 120), 380, Range(.55f, .8f)));
            if (form == 2) { peaks.Add((axis * .45f * length, 480, .9f)); peaks.Add((axis * -.45f * length, 480, .7f)); }
            if (form == 3) for (int i = 0; i < 5; i++) { float angle = Range(0, Mathf.PI * 2); peaks.Add((new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Range(300, .6f * length), 300, .25f)); }
            townLevel = Land(g.town.x, g.town.y, false);
            // The saddle and the basin hold a lake; half of the other islands have one too.
            bool lake = form >= 2 || r.Next(2) == 0, pond = r.Next(2) == 0; int streams = 2 + r.Next(2);
            for (int i = 0; i < streams; i++)
            {
                var peak = peaks[i % peaks.Count]; float angle = rotation + i * Mathf.PI * 2 / streams + Range(-.4f, .4f);
                Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)), source = peak.at + dir * Range(150, 250);
                // Sources past 0.6 of the way to the shore are pulled inland.
                float f = g.CanonicalFraction(source.x, source.y); if (f > .6f) source *= .6f / f;
                AddStream(source, dir, float.MaxValue);
            }
            lake = lake && AddLake("Lake", .15f, .35f, Range(90, 150), form == 2);
            // A lake drains by a stream from the lowest point of its bank.
            if (lake) { var l = water[water.Count - 1]; float low = 0, least = float.MaxValue; for (int i = 0; i < 16; i++) { float angle = i * Mathf.PI / 8; Vector2 p = l.center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * l.RadiusAt(angle) * 1.3f; float h = Land(p.x, p.y); if (h < least) { least = h; low = angle; } }
                Vector2 outward = new Vector2(Mathf.Cos(low), Mathf.Sin(low)); AddStream(l.center + outward * l.RadiusAt(low), outward, l.level); }
            pond = pond && AddLake("Pond", .3f, .6f, Range(25, 45), false);
            cells = new List<int>[52 * 52];
            for (int i = 0; i < segments.Count; i++)
            {
                var (a, b, _) = segments[i];
                for (int cz = CellOf(Mathf.Min(a.z, b.z) - Carve); cz <= CellOf(Mathf.Max(a.z, b.z) + Carve); cz++) for (int cx = CellOf(Mathf.Min(a.x, b.x) - Carve); cx <= CellOf(Mathf.Max(a.x, b.x) + Carve); cx++)
                    (cells[cz * 52 + cx] ??= new List<int>()).Add(i);
            }
            WaterDescription = $"{water.FindAll(w => w.Stream).Count} streams" + (lake && pond ? ", a lake and a pond" : lake ? " and a lake" : pond ? " and a pond" : "");
        }
        static int CellOf(float v) => Mathf.Clamp(Mathf.FloorToInt((v + Half) / Cell), 0, 51);
        // A random point between two fractions of the way from the centre to the shore.
        Vector2 Spot(float min, float max) { float angle = Range(0, Mathf.PI * 2); return Boundary(angle) * Range(min, max); }
        // Tries eight spots (the first at the centre when asked) for one clear of the streams and
        // other lakes by its bank and the carving; without one there is no lake.
        bool AddLake(string kind, float min, float max, float radius, bool centre)
        {
            Vector2 center = Vector2.zero; int attempt = 0;
            for (; attempt < 8; attempt++)
            {
                center = centre && attempt == 0 ? Vector2.zero : Spot(min, max);
                if (Nearest(center.x, center.y, radius * 2.2f + Carve, out _, out _) == null && !water.Exists(w => !w.Stream && Vector2.Distance(w.center, center) < (w.radius + radius * 1.2f) * 1.8f)) break;
            }
            if (attempt == 8) return false;
            var lake = new Feature { kind = kind, center = center, radius = radius * 1.2f, rim = new float[16] };
            for (int i = 0; i < 16; i++) lake.rim[i] = radius * Range(.8f, 1.2f);
            // The water stands 0.4 m under the lowest ground of its bank, so the bank holds it all
            // round.
            float least = float.MaxValue;
            for (int i = 0; i < 16; i++) for (float t = 1; t < 2; t += .4f) { float angle = i * Mathf.PI / 8; Vector2 p = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * lake.RadiusAt(angle) * t; least = Mathf.Min(least, Ground(p.x, p.y)); }
            lake.level = least - .4f; water.Add(lake); return true;
        }
        void AddStream(Vector2 p, Vector2 dir, float surface)
        {
            // Steps 20 m at a time down the slope of the land, keeping most of its heading and leaning
            // away from the centre, the more the longer the ground hasn't fallen, so it can't circle
            // in a hollow, until it is past the shore or meets an earlier stream. The surface never
            // rises and stays 0.8 m under the ground, down to sea level.
            var stream = new Feature { Stream = true, kind = "Stream" }; int flat = 0;
            for (int step = 0; step < 400; step++)
            {
                float h = Ground(p.x, p.y), was = surface; surface = Mathf.Max(0, Mathf.Min(surface - .02f, h - .8f)); flat = surface < was - .03f ? 0 : flat + 1;
                float other = 0; bool joins = step > 0 && Nearest(p.x, p.y, 10, out _, out other) != null; if (joins) surface = Mathf.Min(surface, other);
                stream.path.Add(new Vector3(p.x, surface, p.y));
                if (joins || g.CanonicalFraction(p.x, p.y) > 1.02f) break;
                Vector2 slope = new Vector2(Land(p.x + 10, p.y) - Land(p.x - 10, p.y), Land(p.x, p.y + 10) - Land(p.x, p.y - 10));
                Vector2 down = slope.magnitude > .01f ? slope.normalized * -1 : Vector2.zero;
                dir = (down + dir * 2.5f + p.normalized * (.35f + flat * .05f)).normalized; p += dir * 20;
            }
            for (int i = 1; i < stream.path.Count; i++) { all.Add(segments.Count); segments.Add((stream.path[i - 1], stream.path[i], stream)); }
            water.Add(stream);
        }
        // The landform: seabed past the shore, then the legacy mix of broad and small Perlin noise
        // plus the landform's peaks.
        float Land(float x, float z, bool town = true)
        {
            float c = g.CanonicalFraction(x, z);
            // Past the shoreline the seabed sinks 12 m for each unit of fraction beyond 1.
            if (c > 1) return -12 * (c - 1) - 1;
            float wideMass = Mathf.PerlinNoise(x * .0008f + g.offset, z * .0008f + g.offset + 25), hills = Mathf.PerlinNoise(x * .003f + g.offset + 7, z * .003f + g.offset + 38), high = 0;
            foreach (var peak in peaks) { float dx = x - peak.at.x, dz = z - peak.at.y; high += peak.height * Mathf.Exp(-(dx * dx + dz * dz) / (peak.radius * peak.radius)); }
            // Cold islands stand higher, as in the legacy Core; ruggedness scales everything.
            float land = (4 + wideMass * 45 + hills * 18 + high * (g.Climate == "Cold" ? 220 : 115)) * Mathf.Clamp01((1 - c) * 8) * (g.settings.environment?.terrainRuggedness ?? 1);
            float h = Mathf.Lerp(.3f, land, Mathf.Clamp01((1 - c) * 35));
            // A ruined city stands on level ground, as in the legacy generator.
            if (town && g.settings.resolved == "Ruined city") h = Mathf.Lerp(h, townLevel, Mathf.Clamp01((470 - Vector2.Distance(new Vector2(x, z), g.town)) / 150));
            return h;
        }
        // The land with the lakes' basins and banks, before any stream.
        float Ground(float x, float z)
        {
            float h = Land(x, z);
            foreach (var lake in water)
            {
                Vector2 v = new Vector2(x - lake.center.x, z - lake.center.y); if (lake.Stream || v.magnitude > lake.radius * 1.8f) continue;
                float t = v.magnitude / lake.RadiusAt(Mathf.Atan2(v.y, v.x));
                // A bowl a twentieth of the radius deep, then a bank blending from just above the
                // water to the land by 1.8 radii.
                if (t < 1) h = lake.level - .4f - lake.radius * .05f * (1 - t * t); else if (t < 1.8f) h = Mathf.Lerp(lake.level + .3f, h, Mathf.SmoothStep(0, 1, (t - 1) / .8f));
            }
            return h;
        }
        /// <summary>
        /// Ground height: the nearest stream's bed, 1.2 m under its surface, is carved in within 5 m
        /// of it and blended out by 40 m, as the legacy river bed is.
        /// </summary>
        public float Height(float x, float z)
        {
            float h = Ground(x, z); var s = Nearest(x, z, Carve, out float d, out float surface);
            return s == null ? h : Mathf.Lerp(h, Mathf.Min(h, surface - 1.2f), Mathf.Clamp01(1 - (d - 5) / 35));
        }
        // The stream segment nearest to (x, z) within reach: its feature, distance and surface
        // height there. Short reaches look only at the point's cell.
        Feature Nearest(float x, float z, float reach, out float distance, out float surface)
        {
            Feature best = null; distance = reach; surface = 0;
            var near = reach <= Carve && cells != null ? cells[CellOf(z) * 52 + CellOf(x)] : all; if (near == null) return null;
            foreach (int i in near)
            {
                var (a, b, f) = segments[i]; Vector2 ab = new Vector2(b.x - a.x, b.z - a.z), ap = new Vector2(x - a.x, z - a.z);
                float t = Mathf.Clamp01(Vector2.Dot(ap, ab) / Mathf.Max(.001f, ab.sqrMagnitude)), d = (ap - ab * t).magnitude;
                if (d <= distance) { distance = d; surface = Mathf.Lerp(a.y, b.y, t); best = f; }
            }
            return best;
        }
        /// <summary>
        /// Whether fresh water lies within reach of (x, z): half a stream's 9 m width from its path,
        /// or inside a lake's shore.
        /// </summary>
        public bool WaterAt(float x, float z, float reach) => WaterName(x, z, reach) != null;
        /// <summary>
        /// The kind of the nearest fresh water: Stream, Lake or Pond.
        /// </summary>
        public string WaterName(float x, float z) => WaterName(x, z, float.MaxValue);
        string WaterName(float x, float z, float reach)
        {
            var best = Nearest(x, z, reach + HalfWidth, out float least, out _); least -= HalfWidth;
            foreach (var lake in water)
            {
                if (lake.Stream) continue; Vector2 v = new Vector2(x - lake.center.x, z - lake.center.y);
                float d = v.magnitude - lake.RadiusAt(Mathf.Atan2(v.y, v.x)); if (d <= reach && (best == null || d < least)) { least = d; best = lake; }
            }
            return best?.kind;
        }
    }
}
