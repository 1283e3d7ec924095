// Stand-in for UnityEngine (Unity engine): Screen, Resolution and QualitySettings. Holds the window state; nothing is shown.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen;
        public static Resolution[] resolutions
        {
            get { return new[] { Res(1280, 720), Res(1600, 900), Res(1920, 1080) }; }
        }
        public static Resolution currentResolution { get { return Res(width, height); } }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        internal static void Reset() { width = 1280; height = 720; fullScreen = false; }
        static Resolution Res(int w, int h) { return new Resolution { width = w, height = h, refreshRate = 60 }; }
    }

    public static class QualitySettings
    {
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        static int level = 5;
        public static float shadowDistance = 150f;
        public static int vSyncCount = 1;
        internal static void Reset() { level = 5; shadowDistance = 150f; vSyncCount = 1; }
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }
}
