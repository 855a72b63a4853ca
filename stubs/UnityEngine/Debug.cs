// Stand-in for the Unity engine: Debug, the log on standard output (exceptions on standard error).
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message == null ? "Null" : message.ToString());
            Console.Out.Flush();
        }

        public static void LogException(Exception exception)
        {
            // The script's frames; the reflection that called the script is the host's, not the script's.
            var frames = (exception.StackTrace ?? "").Split('\n').Where(line => !line.TrimStart().StartsWith("at System.Reflection.") && !line.TrimStart().StartsWith("at InvokeStub_"));
            Console.Error.WriteLine(exception.GetType().FullName + ": " + exception.Message + Environment.NewLine + string.Join("\n", frames));
            Console.Error.Flush();
        }

        internal static void LogError(object message)
        {
            Console.Error.WriteLine(message);
            Console.Error.Flush();
        }
    }
}
