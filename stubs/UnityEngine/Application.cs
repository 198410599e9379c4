// Stand-in for the engine (Unity): Application — the 4.x-era level API (scenes are builders
// registered by name through EngineHost), dataPath, isPlaying and Quit.
namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying { get { return true; } }
        public static string dataPath { get { return EngineHost.DataPath; } }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad, then builds the named scene.</summary>
        public static void LoadLevel(string name) { EngineCore.LoadScene(name, false); }
        /// <summary>Builds the named scene next to what is loaded.</summary>
        public static void LoadLevelAdditive(string name) { EngineCore.LoadScene(name, true); }

        public static void Quit()
        {
            EngineCore.BroadcastToActive("OnApplicationQuit");
            PlayerPrefs.Save();
            EngineHost.QuitRequested = true;
        }
    }
}
