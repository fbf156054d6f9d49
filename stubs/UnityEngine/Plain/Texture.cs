// Stand-in for the Unity engine's textures, sprites and meshes: plain objects that keep their sizes, settings and data; nothing is uploaded or drawn.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }

    public class Texture : Object
    {
        protected Texture() { }

        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D s_black;
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get { return TextureFormat.RGBA32; } }

        public static Texture2D blackTexture
        {
            get
            {
                if (s_black == null)
                {
                    s_black = new Texture2D(4, 4) { name = "UnityBlack" };
                    var black = new Color[16];
                    for (int i = 0; i < black.Length; i++) black[i] = new Color(0f, 0f, 0f, 0f);
                    s_black.SetPixels(black);
                }
                return s_black;
            }
        }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        /// <summary>
        /// An array of any length is kept here, while Unity reports an error for an array whose
        /// length is not width times height.
        /// </summary>
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public void Apply() { }
    }

    public struct RenderBuffer
    {
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderBuffer depthBuffer { get { return default(RenderBuffer); } }

        public bool Create() { return true; }
        public void Release() { }
        public void DiscardContents() { }
        public void MarkRestoreExpected() { }

        /// <summary>
        /// A new texture is made on every call here; Unity hands back a released one from its pool
        /// when the settings match.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class MovieTexture : Texture
    {
        public AudioClip audioClip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect textureRect { get; set; }
        public Vector2 pivot { get; set; }
        public Bounds bounds { get; set; }
        public bool packed { get; set; }
        public Vector2[] vertices { get; set; } = new Vector2[0];
        public ushort[] triangles { get; set; } = new ushort[0];
    }

    public sealed class Mesh : Object
    {
        private int[][] subMeshes = { new int[0] };

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public Color32[] colors32
        {
            get { return System.Array.ConvertAll(colors, c => (Color32)c); }
            set { colors = System.Array.ConvertAll(value, c => (Color)c); }
        }

        public int[] triangles
        {
            get { return (int[])subMeshes[0].Clone(); }
            set { subMeshes = new[] { (int[])value.Clone() }; }
        }

        public int subMeshCount
        {
            get { return subMeshes.Length; }
            set { System.Array.Resize(ref subMeshes, value); for (int i = 0; i < value; i++) subMeshes[i] = subMeshes[i] ?? new int[0]; }
        }

        public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); }

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            tangents = new Vector4[0];
            colors = new Color[0];
            subMeshes = new[] { new int[0] };
            bounds = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = default(Bounds);
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            for (int i = 1; i < vertices.Length; i++) b.Encapsulate(vertices[i]);
            bounds = b;
        }

        public void Optimize() { }
    }
}
