// Stand-in for the Unity engine: the UnityEngine.SceneManagement namespace, which a script imports and uses nothing of.
namespace UnityEngine.SceneManagement
{
    internal static class SceneNamespace
    {
    }
}
