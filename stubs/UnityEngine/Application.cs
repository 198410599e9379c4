// Stand-in for the engine (Unity): Application (scene loading by registered name, dataPath, Quit,
// platform facts) and the 4.x-era level API.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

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
        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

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
