// Stand-in for Unity's meshes, materials, textures and particles: plain data, really held and
// copied, with nothing drawn. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum RenderTextureFormat { ARGB32 }

    public class Mesh : Object
    {
        private readonly Dictionary<int, int[]> triangles = new Dictionary<int, int[]>();
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int subMeshCount = 1;
        public Bounds bounds;

        /// <summary>
        /// The submesh index is stored without a check against subMeshCount, and the array is kept
        /// as given; Unity logs an error for a submesh index out of range and copies the indices
        /// into the mesh.
        /// </summary>
        public void SetTriangles(int[] indices, int submesh) { triangles[submesh] = indices; }

        public void RecalculateBounds()
        {
            bounds = new Bounds();
            if (vertices.Length == 0) return;
            bounds.min = bounds.max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                bounds.min = Vector3.Min(bounds.min, v);
                bounds.max = Vector3.Max(bounds.max, v);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];

        public Material[] sharedMaterials { get { return (Material[])materials.Clone(); } set { materials = (Material[])value.Clone(); } }
        public Material sharedMaterial { get { return materials.Length > 0 ? materials[0] : null; } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class ParticleSystemRenderer : Renderer { }

    /// <summary>A material has the properties it was given values for.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            floats = new Dictionary<string, float>(source.floats);
        }

        public bool HasProperty(string property) { return colors.ContainsKey(property) || textures.ContainsKey(property) || floats.ContainsKey(property); }
        public Color GetColor(string property) { Color c; colors.TryGetValue(property, out c); return c; }
        public void SetColor(string property, Color value) { colors[property] = value; }
        public Texture GetTexture(string property) { Texture t; textures.TryGetValue(property, out t); return t; }
        public void SetTexture(string property, Texture value) { textures[property] = value; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        /// <summary>
        /// Lists only the textures that were set on this material, while Unity lists every texture
        /// property the material's shader declares.
        /// </summary>
        public string[] GetTexturePropertyNames() { return textures.Keys.ToArray(); }
    }

    public class Texture : Object
    {
        public int width, height;
        internal Color32[] pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                }
                return white;
            }
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
        /// <summary>
        /// The body is empty because pixels already hold the data, while Unity needs Apply to
        /// upload pixel changes to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        private RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height); }
        public static void ReleaseTemporary(RenderTexture temporary) { Destroy(temporary); }
    }

    public static class Graphics
    {
        /// <summary>Copies the pixels, scaled to the target by nearest sampling.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }

    public class ParticleSystem : Component
    {
        private MinMaxGradient startColor = new MinMaxGradient(Color.white);

        public MainModule main { get { return new MainModule(this); } }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color) { this.color = color; }
        }
    }
}
