// Stand-in for the Unity engine: Application, the run's settings, its data folder and Quit.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        // <config>/unity3d/<company>/<product>, with <config> $XDG_CONFIG_HOME or ~/.config; made on first use.
        public static string persistentDataPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                string product = Host.ProductName ?? Assembly.GetEntryAssembly()?.GetName().Name ?? "DefaultProduct";
                string path = Path.Combine(config, "unity3d", "DefaultCompany", product);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() { Host.QuitRequested = true; }
    }
}
