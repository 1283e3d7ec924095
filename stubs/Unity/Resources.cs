// Stand-in for UnityEngine (Unity engine): Resources (loads from Assets/Resources on disk) and TextAsset.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(byte[] data) { this.data = data; }
        public byte[] bytes => data;
        public string text => new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public static class Resources
    {
        /// <summary>
        /// Only these four extensions load as a TextAsset here, while Unity also imports text files
        /// with other extensions, such as .csv and .html.
        /// </summary>
        static readonly string[] textExtensions = { ".xml", ".txt", ".bytes", ".json" };

        /// <summary>The Assets/Resources folder: env UNITY_RESOURCES_PATH, else found above the current or app folder.</summary>
        public static string Root
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env).TrimEnd('/', '\\');
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string p = Path.Combine(d.FullName, "Assets", "Resources");
                        if (Directory.Exists(p)) return p;
                    }
                return null;
            }
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            string root = Root;
            if (root == null) return null;
            string basePath = Path.Combine(root, path.Replace('\\', '/'));
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string ext in textExtensions)
                    if (File.Exists(basePath + ext)) return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = Path.GetFileName(path) };
            if (type.IsAssignableFrom(typeof(Texture2D)) && File.Exists(basePath + ".png"))
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(File.ReadAllBytes(basePath + ".png"));
                t.name = Path.GetFileName(path);
                return t;
            }
            return null;
        }
    }
}
