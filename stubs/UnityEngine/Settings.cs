// Stand-in for the engine (Unity): Screen, Resolution, SleepTimeout and QualitySettings —
// plain stored state with the engine's defaults (Unity's six default quality level names).
namespace UnityEngine
{
    /// <summary>
    /// Static settings kept as plain values; the Reset methods restore the defaults.
    /// </summary>
    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed table here; Unity lists the display's own modes.
        /// </summary>
        private static readonly int[,] sizes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 1024 }, { 1600, 900 }, { 1920, 1080 } };

        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        public static bool fullScreen { get; set; }
        public static bool showCursor { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>The resolutions the display offers, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                Resolution[] list = new Resolution[sizes.GetLength(0)];
                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1] };
                }
                return list;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size shows at once here, while Unity switches resolution only when the
            // current frame ends.
            if (width > 0 && height > 0)
            {
                Screen.width = width;
                Screen.height = height;
            }
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            width = 1024;
            height = 768;
            fullScreen = false;
            showCursor = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class QualitySettings
    {
        private static readonly string[] levelNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        private const int DefaultLevel = 5;
        private static int level = DefaultLevel;

        public static string[] names { get { return (string[])levelNames.Clone(); } }
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= levelNames.Length) return;
            level = index;
        }

        internal static void Reset() { level = DefaultLevel; }
    }
}
