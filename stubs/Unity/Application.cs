// Stand-in for UnityEngine (Unity engine): Application (paths, platform, quit, URLs, screenshots).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolarRacer");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        // The folder holding Resources (Assets), as in the editor.
        public static string dataPath => Resources.Root != null ? Path.GetDirectoryName(Resources.Root) : AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// Fixed at LinuxPlayer whatever the host OS, whereas Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isWebPlayer => false;
        public static string absoluteURL => "";
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Only logs the URL, where Unity opens it in the default browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit() => Engine.Quit();
        public static void CaptureScreenshot(string path, int superSize)
        {
            // The (never drawn) screen at superSize times its size.
            var t = new Texture2D(Screen.width * superSize, Screen.height * superSize);
            File.WriteAllBytes(path, t.EncodeToPNG());
        }
        public static void LoadLevelAdditive(string name) => Debug.Log("LoadLevelAdditive: " + name + " (no scenes in this build)");
    }
}
