// Stand-in for the Unity engine: meshes, materials, textures, renderers, lights and text meshes.
// Nothing is drawn; they keep the values the game gives them, and pixels and mesh arrays read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3 }
    public enum FilterMode { Point }
    public enum LightShadows { None, Soft = 2 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        /// <summary>
        /// filterMode starts at Point here, while a new Unity texture defaults to Bilinear.
        /// </summary>
        public FilterMode filterMode { get; set; }
    }

    /// <summary>Pixels are kept at 8 bits a channel; coordinates wrap (Unity's default Repeat mode).</summary>
    public sealed class Texture2D : Texture
    {
        readonly Color[] pixels;
        readonly TextureFormat format;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = new Color[width * height];
        }

        int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;
        public Color GetPixel(int x, int y)
        {
            Color c = pixels[Index(x, y)];
            if (format == TextureFormat.RGB24) c.a = 1;
            return c;
        }
        public void SetPixel(int x, int y, Color color)
        {
            pixels[Index(x, y)] = new Color(Byte(color.r), Byte(color.g), Byte(color.b), Byte(color.a));
        }
        static float Byte(float v) => (float)Math.Round(Mathf.Clamp01(v) * 255) / 255f;
        /// <summary>
        /// Apply does nothing in this stub. Pixels written with SetPixel read back at once, and
        /// nothing is uploaded for drawing.
        /// </summary>
        public void Apply() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 GetTextureOffset(string propertyName) => offsets.TryGetValue(propertyName, out Vector2 v) ? v : Vector2.zero;
        public void SetTextureOffset(string propertyName, Vector2 offset) => offsets[propertyName] = offset;
        /// <summary>
        /// The scale is ignored in this stub, whereas Unity stores it for the named property.
        /// </summary>
        public void SetTextureScale(string propertyName, Vector2 scale) { }
    }

    /// <summary>Array getters return copies, as Unity's do; unset arrays are empty.</summary>
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Vector4[] tans = new Vector4[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];

        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])tans.Clone(); } set { tans = (Vector4[])value.Clone(); } }
        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = (Color[])value.Clone(); } }
        /// <summary>
        /// Unlike Unity, these setters take arrays without an error when their lengths or triangle
        /// indices do not match the vertices.
        /// </summary>
        public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); } }
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex gets the normalized sum of the normals of the triangles using it.</summary>
        public void RecalculateNormals()
        {
            norms = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 n = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                for (int k = 0; k < 3; k++) norms[tris[i + k]] += n;
            }
            for (int i = 0; i < norms.Length; i++) norms[i] = norms[i].normalized;
        }

        internal Mesh Copy()
        {
            var m = (Mesh)MemberwiseClone();
            m.name = name + " Instance";
            return m;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material shared;
        bool ownsMaterial;

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool castShadows { get; set; } = true;
        [field: SerializeField] public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get { return shared; } set { shared = value; ownsMaterial = false; } }
        /// <summary>First read gives this renderer its own copy of the shared material, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && shared != null) shared = new Material(shared) { name = shared.name + " (Instance)" };
                ownsMaterial = true;
                return shared;
            }
            set { shared = value; ownsMaterial = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh shared;
        bool ownsMesh;

        public Mesh sharedMesh { get { return shared; } set { shared = value; ownsMesh = false; } }
        /// <summary>First read gives this filter its own copy of the shared mesh, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (!ownsMesh && shared != null) shared = shared.Copy();
                ownsMesh = true;
                return shared;
            }
            set { shared = value; ownsMesh = true; }
        }
    }

    public sealed class Light : Behaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float intensity { get; set; } = 1;
        [field: SerializeField] public LightShadows shadows { get; set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }

        internal static void Reset()
        {
            ambientLight = new Color(0.2f, 0.2f, 0.2f);
            fog = false;
            fogColor = Color.grey;
            fogDensity = 0.01f;
        }
    }

    public sealed class TextMesh : Component
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }
}
