// Stand-in for the Unity engine: the playable graph of animation clips; it keeps its wiring and times and animates nothing.
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { Manual = 3 }

    public interface IPlayable { }

    public interface IPlayableOutput { }

    // What a playable struct points at; destroying it makes every copy of the struct invalid.
    internal sealed class PlayableNode
    {
        internal bool destroyed;
        internal double time;
        internal float[] weights = new float[0];
        internal PlayableGraph graph;
    }

    internal interface INode
    {
        PlayableNode Node { get; }
    }

    public struct PlayableGraph
    {
        internal sealed class State { internal bool destroyed; }

        State state;

        public static PlayableGraph Create(string name) { return new PlayableGraph { state = new State() }; }

        public bool IsValid() { return state != null && !state.destroyed; }

        public void Destroy() { if (state != null) state.destroyed = true; }

        public void Play() { }

        public void SetTimeUpdateMode(DirectorUpdateMode value) { }

        public void Evaluate(float deltaTime) { }

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            return source.IsValid() && destination.IsValid();
        }

        public void Disconnect<U>(U input, int inputPort) where U : struct, IPlayable { }

        public void DestroyPlayable<U>(U playable) where U : struct, IPlayable
        {
            if (playable is INode n && n.Node != null) n.Node.destroyed = true;
        }

        internal PlayableNode NewNode(int inputs)
        {
            return new PlayableNode { graph = this, weights = new float[inputs] };
        }
    }

    public static class PlayableExtensions
    {
        static PlayableNode Node<U>(U playable) { return playable is INode n ? n.Node : null; }

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable
        {
            var node = Node(playable);
            return node != null && !node.destroyed && node.graph.IsValid();
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            var node = Node(playable);
            if (node != null && inputIndex >= 0 && inputIndex < node.weights.Length) node.weights[inputIndex] = weight;
        }

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            var node = Node(playable);
            if (node != null) node.time = value;
        }
    }

    public static class PlayableOutputExtensions
    {
        public static void SetSourcePlayable<U, V>(this U output, V value) where U : struct, IPlayableOutput where V : struct, IPlayable { }
    }
}

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable, INode
    {
        PlayableNode node;

        PlayableNode INode.Node { get { return node; } }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            return new AnimationClipPlayable { node = graph.NewNode(0) };
        }

        public void SetApplyFootIK(bool value) { }
    }

    public struct AnimationMixerPlayable : IPlayable, INode
    {
        PlayableNode node;

        PlayableNode INode.Node { get { return node; } }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new AnimationMixerPlayable { node = graph.NewNode(inputCount) };
        }
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            return new AnimationPlayableOutput();
        }
    }
}
