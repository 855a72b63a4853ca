// Stand-in for the Unity engine: Light keeps its settings and lights nothing.
namespace UnityEngine
{
    public enum LightType { Directional = 1 }

    public enum LightShadows { None = 0, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; }

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1;

        public float range { get; set; } = 10;

        public int cullingMask { get; set; } = -1;

        public LightShadows shadows { get; set; }

        public float shadowStrength { get; set; } = 1;
    }
}
