// Stand-in of the Unity engine for headless runs: Debug (log lines go to the console).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static string Text(object message) => message?.ToString() ?? "Null";

        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + Text(message));
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("[Exception] " + exception);

        public static void Assert(bool condition)
        {
            if (!condition) LogError("Assertion failed");
        }

        /// <summary>
        /// Draws nothing; Unity draws the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }
}
