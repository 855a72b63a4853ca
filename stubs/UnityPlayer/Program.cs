// Stand-in for the Unity player: loads the game assembly, runs its bootstraps and the scene, then the frame loop with an optional input script.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityPlayer
{
    static class Program
    {
        // A click, typing or slider move that no control takes in this many frames is given up, so that a run cannot hang on it.
        const int PendingLimit = 600;

        static int frameLimit = -1;
        static int framesRun;

        // dotnet UnityPlayer.dll [--game PATH] [--scene TYPE] [--frames N] [--input FILE] ...the game's own arguments
        static int Main(string[] args)
        {
            string game = null, scene = null, input = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--game") game = args[++i];
                else if (args[i] == "--scene") scene = args[++i];
                else if (args[i] == "--input") input = args[++i];
                else if (args[i] == "--frames" && int.TryParse(args[i + 1], out var n)) { frameLimit = n; i++; }
            }
            game = Path.GetFullPath(game ?? Path.Combine(AppContext.BaseDirectory, "TelneMex.dll"));
            if (!File.Exists(game)) { Console.Error.WriteLine("UnityPlayer: no game assembly at " + game); return 1; }
            var assembly = Assembly.LoadFrom(game);
            Host.GameDirectory = Path.GetDirectoryName(game);
            Host.ProductName = assembly.GetName().Name;

            var bootstraps = Bootstraps(assembly);
            // Only the BeforeSceneLoad group and, after the scene, the AfterSceneLoad group ever
            // run. Unity also has earlier load types, such as SubsystemRegistration and
            // AfterAssembliesLoaded, which this never runs.
            Run(bootstraps, RuntimeInitializeLoadType.BeforeSceneLoad);
            if (scene != null)
            {
                var type = assembly.GetType(scene) ?? assembly.GetTypes().FirstOrDefault(t => t.Name == scene);
                if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type)) { Console.Error.WriteLine("UnityPlayer: no MonoBehaviour " + scene + " in " + game); return 1; }
                // No scene file is loaded. The scene is a single new GameObject, named after the
                // type, that carries the given MonoBehaviour, whereas Unity loads a built scene.
                new GameObject(type.Name).AddComponent(type);
            }
            Run(bootstraps, RuntimeInitializeLoadType.AfterSceneLoad);

            var steps = input == null ? new string[0] : File.ReadAllLines(input);
            int next = 0;
            while (Going())
            {
                if (next < steps.Length) Play(steps[next++]);
                else Frame();
            }
            Host.Shutdown();
            return Host.QuitRequested ? 0 : 2;
        }

        static bool Going() { return !Host.QuitRequested && (frameLimit < 0 || framesRun < frameLimit); }

        static void Frame()
        {
            if (!Going()) return;
            Host.RunFrame();
            framesRun++;
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n && Going(); i++) Frame();
        }

        static List<(MethodInfo method, RuntimeInitializeLoadType when)> Bootstraps(Assembly assembly)
        {
            var found = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            foreach (var type in assembly.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a != null && method.GetParameters().Length == 0) found.Add((method, a.loadType));
                }
            return found;
        }

        static void Run(List<(MethodInfo method, RuntimeInitializeLoadType when)> bootstraps, RuntimeInitializeLoadType when)
        {
            foreach (var b in bootstraps.Where(b => b.when == when))
            {
                try { b.method.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        // One line of the input script: click TEXT, type TEXT, slide TEXT VALUE, key KEYCODE, hold KEYCODE N, mouse X Y, drag X Y [BUTTON], scroll N, wait N, shot PATH.
        static void Play(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1);
            switch (verb)
            {
                case "click":
                    GuiHost.Click(rest);
                    UntilTaken(line, () => GuiHost.TakeClick(rest));
                    break;
                case "type":
                    GuiHost.Type(rest);
                    UntilTaken(line, () => GuiHost.TakeType(out _));
                    break;
                case "slide":
                    int last = rest.LastIndexOf(' ');
                    if (last < 0 || !Number(rest.Substring(last + 1), out var to)) { Console.Error.WriteLine("UnityPlayer: slide needs a label and a value: " + line); break; }
                    string label = rest.Substring(0, last);
                    GuiHost.Slide(label, to);
                    UntilTaken(line, () => GuiHost.TakeSlide(label, out _));
                    break;
                case "key":
                    if (Enum.TryParse<KeyCode>(rest, true, out var key)) { GuiHost.Key(key); Frame(); }
                    else Console.Error.WriteLine("UnityPlayer: no key " + rest);
                    break;
                case "hold":
                    var keyFrames = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (keyFrames.Length != 2 || !Enum.TryParse<KeyCode>(keyFrames[0], true, out var holding) || !int.TryParse(keyFrames[1], out var frames) || frames < 1) { Console.Error.WriteLine("UnityPlayer: hold needs a key and a number of frames: " + line); break; }
                    GuiHost.Key(holding, frames - 1);
                    Frames(frames);
                    break;
                case "scroll":
                    if (!Number(rest, out var notches)) { Console.Error.WriteLine("UnityPlayer: scroll needs a number of notches: " + line); break; }
                    GuiHost.Scroll(notches); Frame();
                    break;
                case "mouse":
                case "drag":
                    var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    int button = 0;
                    bool fits = xy.Length == 2 || verb == "drag" && xy.Length == 3 && int.TryParse(xy[2], out button) && button >= 0 && button <= 2;
                    if (!fits || !Number(xy[0], out var x) || !Number(xy[1], out var y)) { Console.Error.WriteLine("UnityPlayer: " + verb + " needs X and Y" + (verb == "drag" ? " [0, 1 or 2]: " : ": ") + line); break; }
                    if (verb == "mouse") { GuiHost.MoveTo(x, y); break; }
                    GuiHost.Key(KeyCode.Mouse0 + button, 1); Frame();
                    GuiHost.MoveTo(x, y); Frame();
                    Frame();
                    break;
                case "wait":
                    int n;
                    if (!int.TryParse(rest, out n)) { Console.Error.WriteLine("UnityPlayer: wait needs a number of frames: " + line); break; }
                    Frames(n);
                    break;
                case "shot":
                    GuiHost.Capture(rest);
                    Frame();
                    break;
                default:
                    Console.Error.WriteLine("UnityPlayer: unknown input step: " + line);
                    break;
            }
        }

        // A number in a step, written the invariant way (1.5, not 1,5).
        static bool Number(string text, out float value) { return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value); }

        static void UntilTaken(string step, Func<bool> drop)
        {
            for (int i = 0; i < PendingLimit && GuiHost.Pending && Going(); i++) Frame();
            if (!GuiHost.Pending || !Going()) return;
            drop();
            Console.Out.WriteLine("UnityPlayer: no control took \"" + step + "\" in " + PendingLimit + " frames; going on");
        }
    }
}
