// Stand-in for the Unity engine's MaterialPropertyBlock: per-renderer shader values, kept by name; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public void SetVector(string name, Vector4 value)
        {
            vectors[name] = value;
        }
    }
}
