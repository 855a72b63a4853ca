// Stand-in for the Unity engine: the host's side of the engine, the scene's objects and one frame in Unity's order (used by the player).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Host
    {
        internal static string GameDirectory = AppContext.BaseDirectory;
        // The game's assembly name: the last folder of Application.persistentDataPath.
        internal static string ProductName;
        internal static bool QuitRequested;
        internal static int FrameCount;
        internal static float Now;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int sequence;
        static readonly Stopwatch frameClock = new Stopwatch();

        internal static void Register(GameObject g) { objects.Add(g); }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.ToArray(); }

        internal static void RegisterBehaviour(MonoBehaviour b)
        {
            b.sequence = sequence++;
            behaviours.Add(b);
            ordered = null;
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            // Only Awake is sent here, where Unity also sends OnEnable right after it to a
            // behaviour that is enabled.
            Send(b, "Awake");
        }

        internal static void AwakeHierarchy(GameObject g)
        {
            if (!g.activeSelf || g.destroyed) return;
            foreach (var c in g.components.ToArray()) if (c is MonoBehaviour b) Awake(b);
            foreach (var child in g.transform.children.ToArray()) AwakeHierarchy(child.gameObject);
        }

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[(type, name)] = found;
            return found;
        }

        // Calls a message if the script has it; an exception is printed and ends only that call.
        static object Send(MonoBehaviour b, string name)
        {
            var method = Message(b.GetType(), name);
            if (method == null) return null;
            try { return method.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static List<MonoBehaviour> ordered;

        static int Order(MonoBehaviour b)
        {
            var type = b.GetType();
            if (orders.TryGetValue(type, out var order)) return order;
            var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder));
            return orders[type] = a == null ? 0 : a.order;
        }

        // The live behaviours by execution order, then in the order they were added; a copy, so that scripts may add and destroy while it is walked.
        static List<MonoBehaviour> Ordered()
        {
            if (ordered == null) ordered = behaviours.OrderBy(Order).ThenBy(b => b.sequence).ToList();
            return ordered.Where(b => !b.destroyed).ToList();
        }

        static void Each(string name)
        {
            foreach (var b in Ordered()) if (b.started && Live(b)) Send(b, name);
        }

        internal static void RunFrame()
        {
            frameClock.Restart();
            FrameCount++;
            GuiHost.StartFrame();
            for (int round = 0; round < 100; round++)
            {
                var waiting = Ordered().Where(b => !b.started && b.awoken && Live(b)).ToList();
                if (waiting.Count == 0) break;
                foreach (var b in waiting)
                {
                    if (b.started || !Live(b)) continue;
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
            }
            // No FixedUpdate is sent in a frame, where Unity sends it on its fixed time step
            // before Update.
            Each("Update");
            // A coroutine waiting on another resumes in the same frame as that one ends.
            for (bool progressed = true; progressed;)
            {
                progressed = false;
                foreach (var c in coroutines.ToArray())
                {
                    if (c.done) continue;
                    if (c.OwnerGone) { c.done = true; continue; }
                    if (c.lastFrame < FrameCount && c.Ready) { c.Step(); progressed = true; }
                }
            }
            coroutines.RemoveAll(c => c.done);
            Each("LateUpdate");
            GuiHost.RunOnGUI(() => Each("OnGUI"));
            GuiHost.EndFrame();
            DestroyPending();
            // While a web request is in flight, frames run no faster than real time, so that its time-outs and the scripts' clocks agree.
            var inFlight = coroutines.Select(c => c.InFlight).Where(t => t != null).ToArray();
            var left = TimeSpan.FromSeconds(1 / 60.0) - frameClock.Elapsed;
            if (inFlight.Length > 0 && left > TimeSpan.Zero) Task.WaitAny(inFlight, left);
            // Script time always moves on by 1/60 s a frame, where Unity's moves by the real time
            // the frame took, within a cap.
            Now += 1f / 60f;
        }

        internal static void QueueDestroy(Object o)
        {
            if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in g.components.ToArray()) DestroyComponent(c);
                g.transform.Detach();
                g.destroyed = true;
                objects.Remove(g);
                return;
            }
            if (o is Transform t)
            {
                Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            if (o is Component component) DestroyComponent(component);
            o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.awoken) Send(b, "OnDestroy");
                behaviours.Remove(b);
                ordered = null;
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }

        // The end of the run: OnApplicationQuit on every live behaviour, then the scene is destroyed and the preferences are saved.
        internal static void Shutdown()
        {
            foreach (var b in Ordered()) if (b.awoken && !b.destroyed) Send(b, "OnApplicationQuit");
            foreach (var g in objects.Where(o => o.transform.parent == null).ToArray()) pendingDestroy.Add(g);
            DestroyPending();
            PlayerPrefs.Save();
        }
    }
}
