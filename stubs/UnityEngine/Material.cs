// Stand-in for the Unity engine's Material: keeps its shader and its colour, texture and matrix properties; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            // Floats set with SetFloat are not copied, unlike Unity, whose copy constructor takes
            // every property of the source.
            foreach (KeyValuePair<int, Texture> pair in source.textures)
            {
                textures[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<int, Color> pair in source.colors)
            {
                colors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<int, Matrix4x4> pair in source.matrices)
            {
                matrices[pair.Key] = pair.Value;
            }
        }

        public Shader shader { get; set; }

        public Color color
        {
            get
            {
                Color value;
                return colors.TryGetValue(ColorId, out value) ? value : Color.white;
            }
            set => colors[ColorId] = value;
        }

        public Texture mainTexture
        {
            get => GetTexture(MainTexId);
            set => textures[MainTexId] = value;
        }

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[Shader.PropertyToID(name)] = value;
        }

        public void SetTexture(int nameID, Texture value)
        {
            textures[nameID] = value;
        }

        public Texture GetTexture(string name)
        {
            return GetTexture(Shader.PropertyToID(name));
        }

        public void SetMatrix(string name, Matrix4x4 value)
        {
            matrices[Shader.PropertyToID(name)] = value;
        }

        private Texture GetTexture(int nameID)
        {
            Texture value;
            return textures.TryGetValue(nameID, out value) ? value : null;
        }
    }
}
