// Stand-in for the engine (Unity): Time — frame time as EngineHost.Step feeds it.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }

        internal static void BeginFrame(float dt)
        {
            if (dt < 0f) dt = 0f;
            deltaTime = dt;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            time = 0f;
        }
    }
}
