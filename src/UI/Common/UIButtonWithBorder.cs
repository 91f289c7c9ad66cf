/*
 * Draws an outline on a button using a sliced child image that has the button's size. Initialize
 * creates the image. Setting BorderSize rebuilds its sprite from the button's corner radii, and
 * each layout pass copies the button size onto it. BorderColor reads and writes that image, so it
 * works only after Initialize.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class UIButtonWithBorder : UIButton
    {
        int borderWidth = 2;

        private UIImage border;

        public int BorderSize
        {
            get => borderWidth;
            set
            {
                borderWidth = value;
                CreateBorder();
            }
        }

        public Color BorderColor
        {
            get => border.Color;
            set => border.Color = value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            border = Create<UIImage>(transform);
            border.ImageComponent.type = UnityEngine.UI.Image.Type.Sliced;
        }

        private void CreateBorder()
        {
            Vector4 b = new Vector4(
                Math.Sign(CornerRadius.x),
                Math.Sign(CornerRadius.y),
                Math.Sign(CornerRadius.z),
                Math.Sign(CornerRadius.w));

            // Each nonzero corner grows by half the border width so the outline follows the curve.
            // CornerRadius (8,8,0,0) with BorderSize 2 gives (9,9,0,0).
            Vector4 borderRadius = CornerRadius + b * BorderSize / 2;

            border.Sprite = PeldaRia.Utils.UIUtils.CreateSprite(borderRadius, BorderSize);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            border.Size = Size;
        }
    }
}
