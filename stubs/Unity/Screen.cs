// Stand-in for UnityEngine (Unity engine): Screen, Resolution and QualitySettings. Holds the window state; nothing is shown.
// As in a Unity player, the window size, fullscreen and quality level are kept in PlayerPrefs for the next start.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height", FullKey = "Screenmanager Is Fullscreen mode";
        public static int width => PlayerPrefs.GetInt(WidthKey, 1280);
        public static int height => PlayerPrefs.GetInt(HeightKey, 720);
        public static bool fullScreen
        {
            get { return PlayerPrefs.GetInt(FullKey, 0) == 1; }
            set { PlayerPrefs.SetInt(FullKey, value ? 1 : 0); }
        }
        public static Resolution[] resolutions
        {
            get { return new[] { Res(1280, 720), Res(1600, 900), Res(1920, 1080) }; }
        }
        public static Resolution currentResolution { get { return Res(width, height); } }
        public static void SetResolution(int w, int h, bool full) { PlayerPrefs.SetInt(WidthKey, w); PlayerPrefs.SetInt(HeightKey, h); fullScreen = full; }
        static Resolution Res(int w, int h) { return new Resolution { width = w, height = h }; }
    }

    public static class QualitySettings
    {
        const string LevelKey = "UnityGraphicsQuality";
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static float shadowDistance = 150f;
        public static int vSyncCount = 1;
        public static int GetQualityLevel() { return PlayerPrefs.GetInt(LevelKey, 5); }
        public static void SetQualityLevel(int index) { PlayerPrefs.SetInt(LevelKey, index); }
    }
}
