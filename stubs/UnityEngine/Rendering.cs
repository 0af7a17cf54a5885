// Stand-in for Unity's rendering objects: textures keep their pixels, meshes their arrays; renderers, lights and cameras store settings and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        protected int texWidth, texHeight;

        public virtual int width => texWidth;
        public virtual int height => texHeight;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;
        private Color32[] pixels;
        private Texture2D pixelOwner;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white is null || white.destroyed)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    var px = new Color32[16];
                    for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
                    white.SetPixels32(px);
                }
                return white;
            }
        }

        internal void Allocate(int w, int h)
        {
            if (w <= 0 || h <= 0) throw new ArgumentException("Texture dimensions must be positive.");
            texWidth = w;
            texHeight = h;
            pixels = new Color32[w * h];
            pixelOwner = this;
        }

        // An Instantiate'd copy shares the array until its first write.
        private Color32[] Writable()
        {
            if (!ReferenceEquals(pixelOwner, this)) { pixels = (Color32[])pixels.Clone(); pixelOwner = this; }
            return pixels;
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % texWidth) + texWidth) % texWidth;
                y = ((y % texHeight) + texHeight) % texHeight;
            }
            else
            {
                x = Mathf.Clamp(x, 0, texWidth - 1);
                y = Mathf.Clamp(y, 0, texHeight - 1);
            }
            return y * texWidth + x;
        }

        public void SetPixel(int x, int y, Color color) => Writable()[Index(x, y)] = color;

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("SetPixels: the array is smaller than the texture.");
            Color32[] px = Writable();
            for (int i = 0; i < px.Length; i++) px[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("SetPixels32: the array is smaller than the texture.");
            Array.Copy(colors, Writable(), pixels.Length);
        }

        /// <summary>
        /// The body is empty because pixel writes take effect at once and there is no GPU copy to
        /// update. In Unity, Apply uploads the changed pixels to the graphics card.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            texWidth = width;
            texHeight = height;
        }

        public int antiAliasing { get; set; } = 1;
        /// <summary>
        /// This always reports success and allocates nothing, and Release below does nothing
        /// either. Unity's Create makes the hardware render target and can return false.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    // Reached by reflection (LoadImage); reads PNGs whose image data is stored without compression.
    public static class ImageConversion
    {
        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable. In Unity it drops the CPU-side
        /// copy after upload. Unity also decodes JPG and compressed PNG data, which here return
        /// false.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex is null || data == null || data.Length < 8) return false;
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return false;
            int w = 0, h = 0, colorType = -1;
            byte[] palette = null, paletteAlpha = null;
            var idat = new List<byte>();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int len = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (len < 0 || start + len > data.Length) return false;
                if (type == "IHDR")
                {
                    w = (data[start] << 24) | (data[start + 1] << 16) | (data[start + 2] << 8) | data[start + 3];
                    h = (data[start + 4] << 24) | (data[start + 5] << 16) | (data[start + 6] << 8) | data[start + 7];
                    colorType = data[start + 9];
                    // Only 8-bit channel depth and non-interlaced images get past this check.
                    // Unity's decoder also accepts 16-bit and interlaced PNGs.
                    if (data[start + 8] != 8 || data[start + 12] != 0) return false;
                }
                else if (type == "PLTE") palette = data.AsSpan(start, len).ToArray();
                else if (type == "tRNS") paletteAlpha = data.AsSpan(start, len).ToArray();
                else if (type == "IDAT") idat.AddRange(data.AsSpan(start, len).ToArray());
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (w <= 0 || h <= 0 || channels == 0 || (colorType == 3 && palette == null)) return false;
            byte[] raw = ReadStoredZlib(idat.ToArray());
            int stride = w * channels;
            if (raw == null || raw.Length < h * (stride + 1)) return false;

            var rows = new byte[h * stride];
            for (int y = 0; y < h; y++)
            {
                int filter = raw[y * (stride + 1)];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= channels ? rows[y * stride + x - channels] : 0;
                    int b = y > 0 ? rows[(y - 1) * stride + x] : 0;
                    int c = x >= channels && y > 0 ? rows[(y - 1) * stride + x - channels] : 0;
                    int v = raw[y * (stride + 1) + 1 + x];
                    v += filter switch { 0 => 0, 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => -1000 };
                    if (v < -255) return false;
                    rows[y * stride + x] = (byte)v;
                }
            }

            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int s = y * stride + x * channels;
                    Color32 c;
                    switch (colorType)
                    {
                        case 0: c = new Color32(rows[s], rows[s], rows[s], 255); break;
                        case 2: c = new Color32(rows[s], rows[s + 1], rows[s + 2], 255); break;
                        case 3:
                            int p = rows[s];
                            if (p * 3 + 2 >= palette.Length) return false;
                            byte alpha = paletteAlpha != null && p < paletteAlpha.Length ? paletteAlpha[p] : (byte)255;
                            c = new Color32(palette[p * 3], palette[p * 3 + 1], palette[p * 3 + 2], alpha);
                            break;
                        case 4: c = new Color32(rows[s], rows[s], rows[s], rows[s + 1]); break;
                        default: c = new Color32(rows[s], rows[s + 1], rows[s + 2], rows[s + 3]); break;
                    }
                    // PNG rows run top-down, texture rows bottom-up.
                    px[(h - 1 - y) * w + x] = c;
                }
            }
            tex.Allocate(w, h);
            tex.SetPixels32(px);
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        // Returns null for any deflate block that is compressed.
        private static byte[] ReadStoredZlib(byte[] z)
        {
            if (z.Length < 2 || (z[0] & 0x0F) != 8) return null;
            var output = new List<byte>();
            int pos = 2;
            while (pos < z.Length)
            {
                int header = z[pos];
                if (((header >> 1) & 3) != 0 || pos + 5 > z.Length) return null;
                int len = z[pos + 1] | (z[pos + 2] << 8), nlen = z[pos + 3] | (z[pos + 4] << 8);
                if ((len ^ 0xFFFF) != nlen || pos + 5 + len > z.Length) return null;
                output.AddRange(z.AsSpan(pos + 5, len).ToArray());
                pos += 5 + len;
                if ((header & 1) != 0) return output.ToArray();
            }
            return null;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal readonly HashSet<string> properties = new HashSet<string>();
        internal int renderQueue = 2000;

        private Shader(string shaderName)
        {
            name = shaderName;
            if (shaderName.StartsWith("Universal Render Pipeline/"))
            {
                properties.UnionWith(new[] { "_BaseColor", "_BaseMap", "_Color", "_MainTex", "_Cutoff", "_Surface", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite", "_Cull" });
                if (!shaderName.EndsWith("Unlit")) properties.UnionWith(new[] { "_Smoothness", "_Metallic", "_EmissionColor", "_EmissionMap" });
            }
            else if (shaderName == "Standard")
            {
                properties.UnionWith(new[] { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor", "_EmissionMap", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite" });
            }
            else if (shaderName.StartsWith("Sprites/"))
            {
                properties.UnionWith(new[] { "_Color", "_MainTex" });
                renderQueue = 3000;
            }
        }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (found)
            {
                // Any non-empty name yields a shader, with no listed properties if the name is not
                // recognised. Unity's Shader.Find returns null for a shader it cannot find.
                if (!found.TryGetValue(name, out Shader s) || s.destroyed) found[name] = s = new Shader(name);
                return s;
            }
        }
    }

    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private HashSet<string> keywords = new HashSet<string>();
        private int queue = -1;
        private Material owner;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader is null ? "" : shader.name;
            owner = this;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
            queue = source.queue;
            owner = this;
        }

        internal static Material DefaultMaterial => new Material(Shader.Find("Standard")) { name = "Default-Material" };

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public int renderQueue
        {
            get => queue >= 0 ? queue : shader is null ? 2000 : shader.renderQueue;
            set => queue = value;
        }

        // An Instantiate'd copy shares the tables until its first write.
        private void OwnTables()
        {
            if (ReferenceEquals(owner, this)) return;
            colors = new Dictionary<string, Color>(colors);
            floats = new Dictionary<string, float>(floats);
            textures = new Dictionary<string, Texture>(textures);
            keywords = new HashSet<string>(keywords);
            owner = this;
        }

        public bool HasProperty(string name) =>
            colors.ContainsKey(name) || floats.ContainsKey(name) || textures.ContainsKey(name) || (!(shader is null) && shader.properties.Contains(name));

        public void SetColor(string name, Color value) { OwnTables(); colors[name] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : name == "_Color" || name == "_BaseColor" ? Color.white : Color.clear;
        public void SetFloat(string name, float value) { OwnTables(); floats[name] = value; }
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetTexture(string name, Texture value) { OwnTables(); textures[name] = value; }
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        public void EnableKeyword(string keyword) { OwnTables(); keywords.Add(keyword); }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum IndexFormat { UInt16, UInt32 }
}
