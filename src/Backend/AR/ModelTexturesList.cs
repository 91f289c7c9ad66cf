using UnityEngine;

namespace Sydenor.Backend.AR
{
    /// <summary>
    /// Textures that dress one rider model for a jersey: jersey, helmet and bike frame.
    /// </summary>
    public class ModelTexturesList
    {
        public Texture2D JerseyTexture { get; set; }

        public Texture2D HelmTexture { get; set; }

        public Texture2D BikeTexture { get; set; }
    }
}
