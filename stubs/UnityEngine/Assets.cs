// Stand-in for the engine (Unity), which can't be had here: meshes, textures, materials and the
// Resources folder. Meshes and textures keep what is set; nothing goes to a GPU.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public IndexFormat indexFormat;
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();

        /// <summary>
        /// Each vertex takes the area-weighted sum of the normals of the faces that share it;
        /// a face is clockwise from the side that it faces.
        /// </summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                var face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class Texture : Object
    {
        public int width, height, anisoLevel;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        /// <summary>Would upload the pixels to the GPU; there is none here.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    /// <summary>Only loaded as a placeholder, named after its file.</summary>
    public sealed class Texture2DArray : Texture
    {
        private Texture2DArray()
        {
        }
    }

    /// <summary>Holds the values its Set calls store; no shader reads them.</summary>
    public sealed class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source._values) _values[kv.Key] = kv.Value;
        }

        public void SetFloat(string nameID, float value) => _values[nameID] = value;
        public void SetColor(string nameID, Color value) => _values[nameID] = value;
        public void SetVector(string nameID, Vector4 value) => _values[nameID] = value;
        public void SetTexture(string nameID, Texture value) => _values[nameID] = value;
        public Texture GetTexture(string nameID) => _values.TryGetValue(nameID, out var v) ? v as Texture : null;
    }

    public sealed class TextAsset : Object
    {
        public string text { get; }

        internal TextAsset(string text) => this.text = text;
    }

    public static class Resources
    {
        /// <summary>
        /// The file under Resources/ beside the program whose path, less its extension, is the
        /// given path, read afresh on every call; null where there is none. A text asset holds the
        /// file's text; anything else is a placeholder named after its file.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(root)) return null;
            foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                if (rel.Substring(0, rel.Length - Path.GetExtension(rel).Length) != path) continue;
                if (typeof(T) == typeof(TextAsset)) return new TextAsset(File.ReadAllText(file)) as T;
                var asset = (T)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileNameWithoutExtension(file);
                return asset;
            }
            return null;
        }
    }
}
