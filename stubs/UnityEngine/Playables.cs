// Stand-in for the Unity engine: the playable graph of animation clips. The scripts build one only for a humanoid avatar,
// which nothing makes here, so it keeps nothing, animates nothing, and no graph or playable is ever valid.
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { Manual = 3 }

    public interface IPlayable { }

    public interface IPlayableOutput { }

    public struct PlayableGraph
    {
        public static PlayableGraph Create(string name) { return new PlayableGraph(); }

        public bool IsValid() { return false; }

        public void Destroy() { }

        public void Play() { }

        public void SetTimeUpdateMode(DirectorUpdateMode value) { }

        public void Evaluate(float deltaTime) { }

        /// <summary>
        /// Connect always reports failure here, whereas Unity returns true when it links the two
        /// playables.
        /// </summary>
        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            return false;
        }

        public void Disconnect<U>(U input, int inputPort) where U : struct, IPlayable { }

        public void DestroyPlayable<U>(U playable) where U : struct, IPlayable { }
    }

    public static class PlayableExtensions
    {
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable { return false; }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable { }

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { }
    }

    public static class PlayableOutputExtensions
    {
        public static void SetSourcePlayable<U, V>(this U output, V value) where U : struct, IPlayableOutput where V : struct, IPlayable { }
    }
}

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) { return new AnimationClipPlayable(); }

        public void SetApplyFootIK(bool value) { }
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0) { return new AnimationMixerPlayable(); }
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            return new AnimationPlayableOutput();
        }
    }
}
