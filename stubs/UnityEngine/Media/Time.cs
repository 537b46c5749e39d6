// Stand-in for Unity's Time: the player loop advances it by a fixed step each frame.
namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 30f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            Networking.UnityWebRequest.AwaitFrame((int)(Step * 1000f));
            frameCount++;
            deltaTime = Step * timeScale;
            time += deltaTime;
        }

        internal static void ResetForStandIn()
        {
            time = deltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
