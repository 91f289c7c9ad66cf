/*
 * Image view whose shader material reads the red colour channel as a progress fraction. Initialize
 * loads the material and starts red at 0.5. Progress clamps its input to 0..1, so 1.3 is stored as
 * 1, and direct Color or Tinted writes throw.
 */
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Route
{
    public class RouteProfileImageView : UICachedImageView
    {
        private const string MaterialPath = "Materials/RouteProfileProgressMaterial";

        protected override void Initialize()
        {
            base.Initialize();
            base.Color = new Color(0.5f, 0f, 0f, 1f);
            var material = Resources.Load<Material>(MaterialPath);
            Image.ImageComponent.material = material;
        }

        public float Progress
        {
            get { return Color.r; }
            set
            {
                var color = Color;
                color.r = Mathf.Clamp01(value);
                base.Color = color;
            }
        }

        public override bool Tinted
        {
            get { return true; }
            set { throw new System.InvalidOperationException("Cannot set Tint for RouteProfileImageView"); }
        }

        public override Color Color
        {
            get { return base.Color; }
            set { throw new System.InvalidOperationException("Cannot set Color for RouteProfileImageView"); }
        }
    }
}
