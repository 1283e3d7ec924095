// Stand-in for UnityEngine (Unity engine): cameras, renderers, materials, textures (with real PNG encode/decode) and other render components. Nothing is drawn; they hold state.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        float? aspect_;

        /// <summary>The first active, enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // Size in pixels of what the camera draws into: its render texture, or the screen.
        float TargetW { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetH { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>Width over height of the viewport unless set explicitly.</summary>
        public float aspect
        {
            get { return aspect_ ?? (TargetW * rect.width) / (TargetH * rect.height); }
            set { aspect_ = value; }
        }
        public void Render() { }

        /// <summary>Perspective ray from the near plane through a screen pixel (origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float px = rect.x * TargetW, py = rect.y * TargetH, pw = rect.width * TargetW, ph = rect.height * TargetH;
            float nx = (position.x - px) / pw * 2f - 1f, ny = (position.y - py) / ph * 2f - 1f;
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3(nx * t * aspect, ny * t, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir.normalized);
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>A bag of named shader properties.</summary>
    public class Material : Object
    {
        public Shader shader;
        Dictionary<string, object> props = new Dictionary<string, object>();
        Material owner;
        // Object.Instantiate copies a material member-wise; the copy takes its own property set on first use.
        Dictionary<string, object> P
        {
            get
            {
                if (!ReferenceEquals(owner, this)) { props = new Dictionary<string, object>(props); owner = this; }
                return props;
            }
        }

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source.P) props[kv.Key] = kv.Value;
        }

        T Get<T>(string key, T def) { object v; return P.TryGetValue(key, out v) ? (T)v : def; }

        public Color color { get { return Get("_Color", Color.white); } set { P["_Color"] = value; } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color GetColor(string propertyName) { return Get(propertyName, propertyName == "_Color" ? Color.white : default(Color)); }
        public void SetColor(string propertyName, Color value) { P[propertyName] = value; }
        public void SetFloat(string propertyName, float value) { P[propertyName] = value; }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public void SetTexture(string propertyName, Texture value) { P[propertyName] = value; }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "@offset", Vector2.zero); }
        public void SetTextureOffset(string propertyName, Vector2 offset) { P[propertyName + "@offset"] = offset; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        Material instance;
        [NonSerialized] Renderer instanceOwner; // a cloned renderer makes its own instance

        /// <summary>This renderer's own copy of its material, made on first use as in Unity.</summary>
        public Material material
        {
            get
            {
                if (instance == null || instance != sharedMaterial || !ReferenceEquals(instanceOwner, this)) {
                    instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material(Shader.Find("Standard")) { name = "Default-Material" };
                    instance.name += " (Instance)";
                    sharedMaterial = instance;
                    instanceOwner = this;
                }
                return instance;
            }
            set { sharedMaterial = instance = value; instanceOwner = this; }
        }

        /// <summary>A unit cube at the transform, scaled by its lossy scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Projector : Behaviour
    {
        public Material material;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class ParticleSystem : Component
    {
        public void Simulate(float t, bool withChildren) { }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            this.width = width; this.height = height;
        }
        public bool Create() { return true; }
        public void Release() { }
        public void DiscardContents() { }
    }

    /// <summary>Pixels kept in memory, row 0 at the bottom as in Unity; PNG files are top-down.</summary>
    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new Color32[width * height];
        }

        public void Apply() { }

        /// <summary>Copies from the (never drawn) screen or RenderTexture.active: the area becomes opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) {
                    int tx = destX + x, ty = destY + y;
                    if (tx < width && ty < height) pixels[ty * width + tx] = new Color32(0, 0, 0, 255);
                }
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            int ch = alpha ? 4 : 3;
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--) {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
                    if (alpha) raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BE(ihdr, 0, width); BE(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Decodes an 8-bit, non-interlaced grey/grey+alpha/RGB/RGBA PNG and resizes the texture to it.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
            int w = 0, h = 0, colorType = 0;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;) {
                int len = RBE(data, p);
                string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int d = p + 8;
                if (type == "IHDR") {
                    w = RBE(data, d); h = RBE(data, d + 4); colorType = data[d + 9];
                    if (data[d + 8] != 8 || data[d + 12] != 0) return false;
                }
                else if (type == "IDAT") idat.Write(data, d, len);
                else if (type == "IEND") break;
                p = d + len + 4;
            }
            int ch = colorType switch { 0 => 1, 4 => 2, 2 => 3, 6 => 4, _ => 0 };
            if (ch == 0 || w <= 0 || h <= 0) return false;
            idat.Position = 0;
            var raw = new MemoryStream();
            try { using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw); }
            catch (InvalidDataException) { return false; }
            byte[] b = raw.GetBuffer();
            int stride = w * ch;
            if (raw.Length < (long)(stride + 1) * h) return false;
            var cur = new byte[stride];
            var prev = new byte[stride];
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++) {
                int row = y * (stride + 1), f = b[row];
                for (int i = 0; i < stride; i++) {
                    int a = i >= ch ? cur[i - ch] : 0, up = prev[i], c = i >= ch ? prev[i - ch] : 0;
                    int pred = f switch { 1 => a, 2 => up, 3 => (a + up) / 2, 4 => Paeth(a, up, c), _ => 0 };
                    cur[i] = (byte)(b[row + 1 + i] + pred);
                }
                for (int x = 0; x < w; x++) {
                    int o = x * ch;
                    px[(h - 1 - y) * w + x] = ch switch {
                        1 => new Color32(cur[o], cur[o], cur[o], 255),
                        2 => new Color32(cur[o], cur[o], cur[o], cur[o + 1]),
                        3 => new Color32(cur[o], cur[o + 1], cur[o + 2], 255),
                        _ => new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]),
                    };
                }
                var t = prev; prev = cur; cur = t;
            }
            width = w; height = h; pixels = px;
            format = ch == 2 || ch == 4 ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static int RBE(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }

        static uint[] crcTable;
        static void Chunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            BE(head, 0, body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head); s.Write(body);
            if (crcTable == null) {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++) {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (byte x in body) crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
            var tail = new byte[4];
            BE(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }
}
