// Stand-in for the Unity engine's shaders and materials: plain objects that keep the values and keywords set on them and render nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly PropertyValues globals = new PropertyValues();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        internal Shader(string name) { this.name = name; }

        /// <summary>
        /// Fixed at true here, while Unity reports whether the shader can run on the current
        /// graphics hardware.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Every call gives a new shader here, so a find never fails and two finds of one name give
        /// different objects; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader(name); }

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                int id;
                if (!propertyIds.TryGetValue(name, out id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds.Add(name, id);
                }
                return id;
            }
        }

        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }

        public static void SetGlobalFloat(int nameID, float value) { globals.floats[nameID] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals.vectors[nameID] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { globals.textures[nameID] = value; }
    }

    /// <summary>Property values by id, shared by Material, MaterialPropertyBlock and the shader globals.</summary>
    internal sealed class PropertyValues
    {
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();

        public T get<T>(Dictionary<int, T> _values, int _id)
        {
            T value;
            return _values.TryGetValue(_id, out value) ? value : default(T);
        }

        public void clear()
        {
            floats.Clear();
            vectors.Clear();
            textures.Clear();
            matrices.Clear();
        }

        public void copyFrom(PropertyValues _other)
        {
            clear();
            foreach (var p in _other.floats) floats[p.Key] = p.Value;
            foreach (var p in _other.vectors) vectors[p.Key] = p.Value;
            foreach (var p in _other.textures) textures[p.Key] = p.Value;
            foreach (var p in _other.matrices) matrices[p.Key] = p.Value;
        }
    }

    public class Material : Object
    {
        internal readonly PropertyValues values = new PropertyValues();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            renderQueue = mat.renderQueue;
            values.copyFrom(mat.values);
            keywords.Clear();
            keywords.UnionWith(mat.keywords);
        }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        /// <summary>
        /// Nothing is bound and any pass number gives true here; Unity returns false when the pass
        /// should not be rendered.
        /// </summary>
        public bool SetPass(int pass) { return true; }

        public void SetFloat(int nameID, float value) { values.floats[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { values.vectors[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { values.vectors[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { values.textures[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyValues values = new PropertyValues();


        public void Clear() { values.clear(); }

        public void SetFloat(int nameID, float value) { values.floats[nameID] = value; }
        public float GetFloat(int nameID) { return values.get(values.floats, nameID); }
        public void SetColor(int nameID, Color value) { values.vectors[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { values.vectors[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public Vector4 GetVector(int nameID) { return values.get(values.vectors, nameID); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public void SetTexture(int nameID, Texture value) { values.textures[nameID] = value; }
        public Texture GetTexture(int nameID) { return values.get(values.textures, nameID); }
        public void SetMatrix(int nameID, Matrix4x4 value) { values.matrices[nameID] = value; }
        public Matrix4x4 GetMatrix(int nameID) { return values.get(values.matrices, nameID); }
    }
}

namespace UnityEngine
{
    // Stand-in for the engine's shader variant collection: there are no shaders to warm up.
    public sealed class ShaderVariantCollection : Object
    {
        public void WarmUp() { }
    }
}
