// Stand-in for the Unity engine: MonoBehaviour, coroutines and the attributes that steer scripts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal int sequence;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Host.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    // A running coroutine: a stack of nested enumerators, resumed once a frame after Update while what it waits for is done.
    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool OwnerGone { get { return owner == null || !owner.gameObject.activeInHierarchy; } }

        internal bool Ready
        {
            get
            {
                if (waiting is WaitForSecondsRealtime wait) return !wait.KeepWaiting;
                if (waiting is Coroutine other) return other.done;
                if (waiting is Networking.UnityWebRequestAsyncOperation operation) return operation.isDone;
                // Any other yielded value resumes on the next frame in this stub, whereas Unity
                // also waits on other yield instructions, such as WaitForSeconds or a
                // CustomYieldInstruction until its keepWaiting is false.
                return true;
            }
        }

        internal System.Threading.Tasks.Task InFlight
        {
            get { return !done && waiting is Networking.UnityWebRequestAsyncOperation operation && !operation.isDone ? operation.task : null; }
        }

        internal void Step()
        {
            lastFrame = Host.FrameCount;
            waiting = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (!moved) { stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waiting = current;
                return;
            }
            Finish();
        }

        void Finish()
        {
            stack.Clear();
            done = true;
        }
    }

    public class WaitForSecondsRealtime
    {
        readonly float seconds;
        float until = -1;

        public WaitForSecondsRealtime(float time) { seconds = time; }

        internal bool KeepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + seconds;
                return Time.realtimeSinceStartup < until;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }

        internal int order;
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }

        internal RuntimeInitializeLoadType loadType;
    }
}
