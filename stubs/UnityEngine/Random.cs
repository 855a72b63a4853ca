// Stand-in for the Unity engine: Random. The scripts only name it (in using aliases) and draw from System.Random.
namespace UnityEngine
{
    public static class Random
    {
    }
}
