// Stand-in for the Unity engine: Debug, the log on standard output (exceptions on standard error).
using System;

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
            Console.Error.WriteLine(exception.GetType().FullName + ": " + exception.Message + Environment.NewLine + exception.StackTrace);
            Console.Error.Flush();
        }

        internal static void LogError(object message)
        {
            Console.Error.WriteLine(message);
            Console.Error.Flush();
        }
    }
}
