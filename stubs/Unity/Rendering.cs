// Stand-in for UnityEngine (Unity engine): cameras, renderers, materials, textures (PNG through StbImageWriteSharp and StbImageSharp) and other render components. Nothing is drawn; they hold state.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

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
        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, which returns null when no
        /// shader has that name.
        /// </summary>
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
        /// <summary>
        /// This does nothing in this stub, while Unity advances the particles by t seconds.
        /// </summary>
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
            // Depth, format and readWrite are ignored here, while Unity uses them to set up the
            // texture it allocates.
            this.width = width; this.height = height;
        }
        /// <summary>
        /// This always reports success without allocating anything, while Unity creates the texture
        /// on the GPU and returns whether that worked.
        /// </summary>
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
            // The mipmap flag is ignored here, while Unity allocates mip levels when it is true.
            this.width = width; this.height = height; this.format = format;
            pixels = new Color32[width * height];
        }

        /// <summary>
        /// Unity uploads the changed pixels to the GPU here; in this stub the pixel array is
        /// already what EncodeToPNG reads, so there is nothing to do.
        /// </summary>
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
            int ch = format != TextureFormat.RGB24 ? 4 : 3;
            var raw = new byte[width * height * ch];
            for (int i = 0; i < width * height; i++) {
                Color32 c = pixels[TopDown(i)];
                raw[i * ch] = c.r; raw[i * ch + 1] = c.g; raw[i * ch + 2] = c.b;
                if (ch == 4) raw[i * ch + 3] = c.a;
            }
            var png = new MemoryStream();
            new ImageWriter().WritePng(raw, width, height, ch == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, png);
            return png.ToArray();
        }

        /// <summary>Decodes a PNG and resizes the texture to it.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (InvalidOperationException) { return false; }
            width = img.Width; height = img.Height;
            pixels = new Color32[width * height];
            for (int i = 0; i < width * height; i++)
                pixels[TopDown(i)] = new Color32(img.Data[i * 4], img.Data[i * 4 + 1], img.Data[i * 4 + 2], img.Data[i * 4 + 3]);
            format = img.SourceComp == StbImageSharp.ColorComponents.GreyAlpha || img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            return true;
        }

        // The index in pixels (row 0 at the bottom) of the i-th pixel of a top-down PNG.
        int TopDown(int i) { return (height - 1 - i / width) * width + i % width; }
    }
}
