using UnityEngine;
using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// Every new world's terrain comes from TerrainLayout: one island a seed, fitted to the size's
/// area, with fresh water where its streams and lakes lie.
/// </summary>
public class TerrainLayoutTests
{
    static float[] Heights(string seed) { var g = new WorldGenerator(new WorldSettings { seed = seed }); return Enumerable.Range(0, 100).Select(i => g.Height(i % 10 * 300 - 1350, i / 10 * 300 - 1350)).ToArray(); }

    [Fact]
    public void OneSeedGivesOneIslandAndAnotherSeedAnother()
    {
        Assert.Equal(Heights("Terrain-a"), Heights("Terrain-a"));
        Assert.NotEqual(Heights("Terrain-a"), Heights("Terrain-b"));
    }

    [Fact]
    public void TheCoastEnclosesTheSizesArea()
    {
        var g = new WorldGenerator(new WorldSettings { seed = "Terrain-area", islandSize = 4 });
        double area = 0; Vector2 previous = g.Boundary(0);
        for (int i = 1; i <= 2048; i++) { Vector2 p = g.Boundary(i * Mathf.PI * 2 / 2048); area += previous.x * p.y - p.x * previous.y; previous = p; }
        Assert.InRange(Math.Abs(area) / 2, g.AreaM2 * .99, g.AreaM2 * 1.01);
    }

    [Fact]
    public void FreshWaterLiesAtEveryFeatureAndStreamsRunDownToTheSea()
    {
        foreach (var seed in new[] { "Terrain-0", "Terrain-1", "Terrain-2", "Terrain-3", "Terrain-4", "Terrain-5" })
        {
            var g = new WorldGenerator(new WorldSettings { seed = seed }); var layout = g.layout;
            Assert.Contains(layout.water, w => w.Stream);
            foreach (var w in layout.water)
            {
                Vector3 at = w.Stream ? w.path[w.path.Count / 2] : new Vector3(w.center.x, 0, w.center.y);
                Assert.True(layout.WaterAt(at.x, at.z, 0)); Assert.Equal(w.kind, layout.WaterName(at.x, at.z));
                if (!w.Stream) continue;
                // The surface never rises, and the stream ends in the sea or where it joins another.
                Assert.All(w.path.Skip(1).Zip(w.path), s => Assert.True(s.First.y <= s.Second.y));
                Vector3 end = w.path[^1];
                Assert.True(!g.CanonicalLand(end.x, end.z) || layout.water.Any(o => o != w && o.Stream && o.path.Any(p => Vector3.Distance(p, end) < 40)));
            }
            // Far out at sea there is none.
            for (int i = 0; i < 8; i++) { Vector2 sea = g.CanonicalBoundary(i * Mathf.PI / 4) * 1.5f; Assert.False(layout.WaterAt(sea.x, sea.y, 125)); }
        }
    }
}
