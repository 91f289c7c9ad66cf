// Stand-in for the Unity engine's Debug: the Unity console, written to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("Log", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
        }

        // Pauses the editor; a player does nothing.
        public static void Break()
        {
        }

        private static void Write(string level, object message)
        {
            Console.Error.WriteLine("[" + level + "] " + (message ?? "Null"));
        }
    }
}
