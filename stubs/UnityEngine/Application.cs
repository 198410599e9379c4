// Stand-in for the engine (Unity): Application — the 4.x-era level API (scenes are builders
// registered by name through EngineHost), dataPath, isPlaying and Quit.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string dataPath { get { return EngineHost.DataPath; } }
        public static string streamingAssetsPath { get { return System.IO.Path.Combine(EngineHost.DataPath, "StreamingAssets"); } }
        public static string persistentDataPath { get { return System.IO.Path.GetDirectoryName(EngineHost.PrefsPath); } }
        public static string loadedLevelName { get { return EngineCore.loadedLevelName; } }
        public static string version { get { return "1.0"; } }
        public static string unityVersion { get { return "4.6.0 (stand-in)"; } }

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

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }
}
