// Stand-in for the Unity engine: Time, a fixed 1/60 s a frame.
namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get { return Host.FrameCount; } }

        public static float realtimeSinceStartup { get { return Host.Now; } }

        public static float unscaledTime { get { return Host.Now; } }

        public static float unscaledDeltaTime { get { return 1f / 60f; } }
    }
}
