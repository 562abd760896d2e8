// Stand-in for UnityEngine (Unity 3.5/4.0): renderers, materials, shaders, textures, meshes, cameras, lights, line renderers, Graphics, Gizmos; plain holders, nothing is drawn; see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Materials, textures, meshes, cameras and lights keep their settings in plain fields, so
    /// scripts can set them and read them back. Only pixel arrays, PNG encoding and decoding, and
    /// Camera.Render's choice of the nearest visible renderer actually compute anything.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        public bool castShadows = true, receiveShadows = true;
        [SerializeField] Material[] shared = new Material[0];
        bool instanced;
        public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; } }
        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; } }
        // material/materials: the renderer's own copies, made on first use, as Unity does.
        void Instance() { if (!instanced) { for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = new Material(shared[i]); instanced = true; } }
        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; instanced = true; } }
        public Material[] materials { get { Instance(); return sharedMaterials; } set { sharedMaterials = value; instanced = true; } }
        /// <summary>
        /// The box comes from the object's position and scale, not its mesh; Unity gives the world
        /// box of the rendered geometry.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader, cached by name; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { Shader s; if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name }; return s; }
    }

    // One named shader property of a material: whichever of its values were set.
    class MaterialProperty
    {
        public string name;
        public Color color = Color.white;
        public float value;
        public Texture texture;
        public Vector2 offset, scale = Vector2.one;
    }

    public class Material : Object
    {
        public Shader shader;
        [SerializeField] List<MaterialProperty> props = new List<MaterialProperty>();
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var p in source.props) props.Add(new MaterialProperty { name = p.name, color = p.color, value = p.value, texture = p.texture, offset = p.offset, scale = p.scale });
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        MaterialProperty Find(string name) { foreach (var p in props) if (p.name == name) return p; return null; }
        MaterialProperty Get(string name) { var p = Find(name); if (p == null) props.Add(p = new MaterialProperty { name = name }); return p; }
        /// <summary>
        /// True only for properties set on this material or copied from one; Unity answers from the
        /// properties the shader declares, whether set or not.
        /// </summary>
        public bool HasProperty(string propertyName) { return Find(propertyName) != null; }
        public void SetColor(string propertyName, Color c) { Get(propertyName).color = c; }
        public Color GetColor(string propertyName) { var p = Find(propertyName); return p != null ? p.color : Color.white; }
        public void SetFloat(string propertyName, float value) { Get(propertyName).value = value; }
        public float GetFloat(string propertyName) { var p = Find(propertyName); return p != null ? p.value : 0f; }
        public void SetTexture(string propertyName, Texture t) { Get(propertyName).texture = t; }
        public Texture GetTexture(string propertyName) { var p = Find(propertyName); return p != null ? p.texture : null; }
        public void SetTextureOffset(string propertyName, Vector2 offset) { Get(propertyName).offset = offset; }
        public Vector2 GetTextureOffset(string propertyName) { var p = Find(propertyName); return p != null ? p.offset : Vector2.zero; }
        public void SetTextureScale(string propertyName, Vector2 scale) { Get(propertyName).scale = scale; }
        public Vector2 GetTextureScale(string propertyName) { var p = Find(propertyName); return p != null ? p.scale : Vector2.one; }
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ATC_RGB4 = 35, ATC_RGBA8 = 36
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public int anisoLevel = 1;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        [SerializeField] Color[] pixels;
        public TextureFormat format;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format; Resize(width, height);
        }
        public bool Resize(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; return true; }
        /// <summary>
        /// Out-of-range coordinates always clamp, even with wrapMode Repeat; Unity repeats them
        /// under Repeat.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        // A mip level: each pixel the average of its 2^level square.
        public Color[] GetPixels(int miplevel)
        {
            int f = 1 << miplevel, w = Math.Max(1, width >> miplevel), h = Math.Max(1, height >> miplevel);
            var r = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color sum = new Color(0, 0, 0, 0); int n = 0;
                    for (int j = y * f; j < Math.Min(height, y * f + f); j++)
                        for (int i = x * f; i < Math.Min(width, x * f + f); i++) { sum += pixels[j * width + i]; n++; }
                    r[y * w + x] = sum / n;
                }
            return r;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = pixels[(y + j) * width + x + i];
            return r;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }
        public void Apply() { }
        // Nothing is drawn, so there is nothing to read: the buffer stays as it is.
        // Nothing is read; the texture takes the name of the active render texture (what its camera saw).
        public void ReadPixels(Rect source, int destX, int destY) { if (RenderTexture.active != null) name = RenderTexture.active.name; }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => ReadPixels(source, destX, destY);

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)   // PNG rows go top to bottom, Unity's go bottom to top
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw.WriteByte(ToByte(c.r)); raw.WriteByte(ToByte(c.g)); raw.WriteByte(ToByte(c.b)); raw.WriteByte(ToByte(c.a));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, width); BigEndian(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;   // 8 bits, RGBA
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads a PNG of 8-bit RGB or RGBA (as EncodeToPNG writes); other images only set the size.
        public bool LoadImage(byte[] data)
        {
            // Only PNG is read: JPEG data returns false and leaves the texture as it was, while
            // Unity loads JPEG too.
            if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80) return false;
            int w = ReadBigEndian(data, 16), h = ReadBigEndian(data, 20), depth = data[24], type = data[25], interlace = data[28];
            Resize(w, h);
            if (depth != 8 || (type != 2 && type != 6) || interlace != 0) return true;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = ReadBigEndian(data, p);
                if (data[p + 4] == 'I' && data[p + 5] == 'D' && data[p + 6] == 'A' && data[p + 7] == 'T') idat.Write(data, p + 8, len);
                p += len + 12;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
            byte[] b = raw.ToArray();
            int bpp = type == 6 ? 4 : 3, stride = w * bpp;
            var prev = new byte[stride]; var row = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                int f = b[y * (stride + 1)];
                Array.Copy(b, y * (stride + 1) + 1, row, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? row[i - bpp] : 0, up = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int pred = f == 1 ? a : f == 2 ? up : f == 3 ? (a + up) / 2 : f == 4 ? Paeth(a, up, c) : 0;
                    row[i] = (byte)(row[i] + pred);
                }
                for (int x = 0; x < w; x++)
                    pixels[(h - 1 - y) * w + x] = new Color(row[x * bpp] / 255f, row[x * bpp + 1] / 255f, row[x * bpp + 2] / 255f, bpp == 4 ? row[x * bpp + 3] / 255f : 1f);
                var t = prev; prev = row; row = t;
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        static byte ToByte(float v) { return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f); }
        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static int ReadBigEndian(byte[] b, int at) { return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }
        static uint[] crcTable;
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; crcTable[n] = c; }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (byte x in data) crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
            var tail = new byte[4]; BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;
        public int vertexCount { get { return vertices.Length; } }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool instanced;
        // mesh: this filter's own copy, made on first use, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (!instanced && sharedMesh != null)
                {
                    var s = sharedMesh;
                    sharedMesh = new Mesh
                    {
                        name = s.name, vertices = (Vector3[])s.vertices.Clone(), triangles = (int[])s.triangles.Clone(), uv = (Vector2[])s.uv.Clone(),
                        normals = (Vector3[])s.normals.Clone(), colors = (Color[])s.colors.Clone(), bounds = s.bounds
                    };
                    instanced = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth, orthographicSize = 5f;
        public bool orthographic;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture;
        public Shader replacementShader;
        public string replacementTag;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
        public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }
        float screenW { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float screenH { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public Rect pixelRect
        {
            get { return new Rect(rect.x * screenW, rect.y * screenH, rect.width * screenW, rect.height * screenH); }
            set { rect = new Rect(value.x / screenW, value.y / screenH, value.width / screenW, value.height / screenH); }
        }
        public float aspect { get { return pixelRect.width / pixelRect.height; } }

        // Half the height of the view at distance z in front of the camera.
        float HalfHeight(float z) { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z; }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(l.z);
            return new Vector3(0.5f + l.x / (2 * h * aspect), 0.5f + l.y / (2 * h), l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var l = new Vector3((position.x - 0.5f) * 2 * h * aspect, (position.y - 0.5f) * 2 * h, position.z);
            return transform.position + transform.rotation * l;
        }
        Vector3 ViewportToScreenPoint(Vector3 p) { Rect r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, dir.normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
        // Nothing is drawn; the target texture takes the name of what the camera sees: the object of the nearest renderer in
        // front of it and in view (its root's name, without "(Clone)"), leaving out objects already destroyed at the frame's end.
        public void Render()
        {
            if (targetTexture == null) return;
            Transform best = null; float bestD = float.MaxValue;
            foreach (var o in FindObjectsOfType(typeof(Renderer)))
            {
                var r = (Renderer)o; Transform root = r.transform.root;
                if (!r.enabled || !r.gameObject.activeInHierarchy || (cullingMask & (1 << r.gameObject.layer)) == 0) continue;
                if (Host.destroyQueue.Exists(d => d.obj == root.gameObject || d.obj == r.gameObject)) continue;
                Vector3 l = Quaternion.Inverse(transform.rotation) * (r.transform.position - transform.position);
                float h = Math.Max(HalfHeight(l.z), 0.5f);
                if (l.z < 0 || l.z > farClipPlane || Math.Abs(l.x) > h * aspect || Math.Abs(l.y) > h || l.magnitude >= bestD) continue;
                best = root; bestD = l.magnitude;
            }
            if (best != null) targetTexture.name = best.name.Replace("(Clone)", "");
        }
        public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; this.replacementTag = replacementTag; }
        public void ResetReplacementShader() { replacementShader = null; replacementTag = null; }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f, range = 10f, spotAngle = 30f;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public Vector3[] positions = new Vector3[2];   // two vertices until SetVertexCount, as in Unity
        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Blit does nothing, so dest keeps its pixels and its name; Unity copies source into dest,
        /// through the material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
