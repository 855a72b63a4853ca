// Stand-in for the Unity engine: RenderSettings, QualitySettings and StaticBatchingUtility keep their settings and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FogMode { ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; } = .01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Always these six names, where Unity lists the levels set in the project's quality
        /// settings.
        /// </summary>
        public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }

        public static float shadowDistance { get; set; } = 150;

        public static int vSyncCount { get; set; } = 1;

        // The player keeps the chosen level among its own preferences, so it is back after a restart.
        public static int GetQualityLevel() { return PlayerPrefs.GetInt("UnityGraphicsQuality", 5); }

        public static void SetQualityLevel(int index) { PlayerPrefs.SetInt("UnityGraphicsQuality", Mathf.Clamp(index, 0, names.Length - 1)); }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Leaves the meshes untouched, where Unity merges them into static batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Trilight = 1 }

    public enum IndexFormat { UInt32 = 1 }
}
