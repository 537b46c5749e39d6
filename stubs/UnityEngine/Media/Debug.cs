// Stand-in for Unity's Debug: messages go to StandIn.Log; this is a release build.
namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }

        // Pauses the editor; a player has none.
        public static void Break()
        {
        }

        static void Write(string level, object message)
        {
            StandIn.Log(level + message);
        }
    }
}
