// Stand-in for the engine (Unity): Debug — log output. Everything goes to standard error, since
// standard output is the host's screen.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        private static void Write(string level, object message, Object context)
        {
            lock (gate)
            {
                Console.Error.WriteLine(level + (message == null ? "Null" : message.ToString()));
            }
        }

        public static void Log(object message) { Write("", message, null); }
        public static void Log(object message, Object context) { Write("", message, context); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args), null); }
        public static void LogWarning(object message) { Write("Warning: ", message, null); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message, context); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args), null); }
        public static void LogError(object message) { Write("Error: ", message, null); }
        public static void LogError(object message, Object context) { Write("Error: ", message, context); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args), null); }
        public static void LogException(Exception exception) { Write("Exception: ", exception, null); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception, context); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
        public static bool isDebugBuild { get { return false; } }
    }
}
