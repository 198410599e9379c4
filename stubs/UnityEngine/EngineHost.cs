// Stand-in for the engine (Unity): EngineHost — NOT part of Unity's API. The few members a host
// program uses to be the engine: register scenes, run frames, feed input and focus, reset, and
// choose where data and player preferences live.
using System;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Application.dataPath.</summary>
        public static string DataPath = Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>The PlayerPrefs file; changing it makes PlayerPrefs read the new file on next use.</summary>
        public static string PrefsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Battlemass", "prefs.txt");

        /// <summary>False while the window has no focus: the player is paused and Step runs nothing.</summary>
        private static bool focused = true;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;

        /// <summary>Read by Input.mousePosition (screen pixels, origin bottom-left).</summary>
        public static Vector3 MousePosition = Vector3.zero;

        public static void RegisterScene(string name, Action build)
        {
            EngineCore.scenes[name] = build;
        }

        /// <summary>One frame: Start for new scripts, Update, due Invokes, LateUpdate, end-of-frame destroys.</summary>
        public static void Step(float deltaTime)
        {
            if (!focused) return;
            Time.BeginFrame(deltaTime);
            InputState.BeginFrame();
            try
            {
                EngineCore.Frame();
            }
            finally
            {
                InputState.EndFrame();
            }
        }

        /// <summary>Destroys every object at once and puts the engine's state back to its start.</summary>
        public static void Reset()
        {
            EngineCore.ResetAll();
            InputState.Reset();
            MousePosition = Vector3.zero;
            Time.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            AudioListener.volume = 1f;
            PlayerPrefs.Forget();
            QuitRequested = false;
            focused = true;
        }

        public static void PressKey(KeyCode key) { InputState.Press(key); }
        public static void HoldKey(KeyCode key, bool held) { InputState.Hold(key, held); }
        public static void ClickMouse(int button) { InputState.Press(KeyCode.Mouse0 + button); }
        public static void HoldMouse(int button, bool held) { InputState.Hold(KeyCode.Mouse0 + button, held); }
        public static void SetAxis(string name, float value) { InputState.axes[name] = value; }

        /// <summary>OnApplicationFocus(focus), then OnApplicationPause(!focus), to every script on an active object;
        /// no frames run while the focus is off.</summary>
        public static void SendFocus(bool focus)
        {
            focused = focus;
            EngineCore.BroadcastToActive("OnApplicationFocus", focus);
            EngineCore.BroadcastToActive("OnApplicationPause", !focus);
        }
    }
}
