// Stand-in for the Unity engine: Resources, the assets in the Resources folder beside the game assembly (LoadAll finds none), and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Folder { get { return Path.Combine(Host.GameDirectory ?? AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object
        {
            string full = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(full);
            foreach (var file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                if (Path.GetFileNameWithoutExtension(file) == stem && Asset(file) is T found) return found;
            return null;
        }

        // The scripts ask it only for the animation clips of a humanoid avatar, which nothing makes here.
        public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }

        // What a file holds by its kind: a TextAsset from .json or .txt, and from a placeholder .prefab a GameObject named after it with the components its lines name (none when empty).
        static Object Asset(string file)
        {
            if (loaded.TryGetValue(file, out var cached) && cached != null) return cached;
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json":
                case ".txt": asset = new TextAsset(File.ReadAllText(file)); break;
                case ".prefab":
                    var prefab = new GameObject(name, true);
                    foreach (var line in File.ReadAllLines(file)) prefab.AddComponentUnawake(typeof(Component).Assembly.GetType("UnityEngine." + line.Trim(), true));
                    asset = prefab; break;
                default: return null;
            }
            asset.name = name;
            loaded[file] = asset;
            return asset;
        }
    }

    public class TextAsset : Object
    {
        readonly string content;

        internal TextAsset(string text) { content = text; }

        public string text { get { return content; } }
    }
}
