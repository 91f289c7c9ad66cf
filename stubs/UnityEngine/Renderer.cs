// Stand-in for the Unity engine's Renderer: keeps its material, shadow settings and property block; draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material instanceMaterial;
        private MaterialPropertyBlock propertyBlock;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        // As in Unity, reading material makes a per-renderer copy of the shared material.
        public Material material
        {
            get
            {
                if (instanceMaterial == null)
                {
                    instanceMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
                    sharedMaterial = instanceMaterial;
                }
                return instanceMaterial;
            }
            set
            {
                instanceMaterial = value;
                sharedMaterial = value;
            }
        }

        // One material slot is kept; reading materials makes the per-renderer copy as material does.
        public Material[] materials
        {
            get => new[] { material };
            set => material = value != null && value.Length > 0 ? value[0] : null;
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = properties;
        }
    }
}
