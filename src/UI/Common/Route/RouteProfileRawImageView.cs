/*
 * Raw-image form of the route profile view, giving its material progress through the red colour
 * channel. Initialize applies the material and starts red at 0.5, and Progress clamps to 0..1, so
 * -0.2 becomes 0. Writes to Color or Tinted throw, so the base setter is the only way to change
 * the colour.
 */
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Route
{
    public class RouteProfileRawImageView : UICachedRawImageView
    {
        private const string MaterialPath = "Materials/RouteProfileProgressMaterial";

        protected override void Initialize()
        {
            base.Initialize();
            base.Color = new Color(0.5f, 0f, 0f, 1f);
            var material = Resources.Load<Material>(MaterialPath);
            RawImage.RawImageComponent.material = material;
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
            set { throw new System.InvalidOperationException("Cannot set Tint for RouteProfileRawImageView"); }
        }

        public override Color Color
        {
            get { return base.Color; }
            set { throw new System.InvalidOperationException("Cannot set Color for RouteProfileRawImageView"); }
        }
    }
}
