// Stand-in for UnityEngine (Unity engine): WWW and WWWForm. No network: file:// URLs and folders mapped by env WWW_URL_MAP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }

    public class WWW
    {
        /// <summary>
        /// The constructor has already read the file, so this is always true, unlike Unity, where
        /// it turns true only once the download finishes.
        /// </summary>
        public bool isDone => true;
        public string error { get; }
        public byte[] bytes { get; } = new byte[0];
        public string text => new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
        public Texture2D texture
        {
            get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; }
        }

        public WWW(string url) : this(url, (byte[])null) { }
        public WWW(string url, WWWForm form) : this(url, form.data) { }
        // Posted data is not sent anywhere: only the local file answers.
        public WWW(string url, byte[] postData)
        {
            string path = LocalPath(url);
            if (path == null) error = "Could not resolve host: " + HostOf(url);
            else if (!File.Exists(path)) error = "404 Not Found";
            else bytes = File.ReadAllBytes(path);
        }

        static string HostOf(string url) => Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.Host : url;

        static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                return Uri.UnescapeDataString(url.Substring(7));
            string noQuery = url.Split('?')[0];
            string map = Environment.GetEnvironmentVariable("WWW_URL_MAP") ?? "";
            foreach (string entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                string prefix = entry.Substring(0, eq), folder = entry.Substring(eq + 1);
                if (noQuery.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return Path.Combine(folder, Uri.UnescapeDataString(noQuery.Substring(prefix.Length).TrimStart('/')));
            }
            return null;
        }
    }
}
