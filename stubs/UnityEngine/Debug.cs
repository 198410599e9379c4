// Stand-in for the engine (Unity): Debug — log output. Everything goes to standard error, since
// standard output is the host's screen.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        private static void Write(string level, object message)
        {
            lock (gate)
            {
                Console.Error.WriteLine(level + (message == null ? "Null" : message.ToString()));
            }
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
    }
}
