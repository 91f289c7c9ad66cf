/*
 * Dims everything except a cutout around a target rectangle and outlines the cutout. The drawing
 * is done by a SlicedImageInQuad component, which is rebuilt on every Set. Every Set overload ends
 * in the Rect overload. The view-based overloads grow the target by an outset on each side and
 * take the corner size from the x corner radius plus the x outset. Clear and SetMeshToQuad fill
 * the whole area with one colour and leave no cutout.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialOverlayView : UIView
    {
        public Vector2 Outset { get; set; } = new Vector2(10, 10);
        public Color ColorOutside { get; set; } = Colors.Black70;
        public Color ColorInside { get; set; } = Colors.Black0;
        public Color ColorOutline { get; set; } = Colors.Yellow;
        public string SpritePath { get; set; } = "";
        public int OutlineSize { get; set; } = 2;

        public Rect Rect { get; private set; }
        private SlicedImageInQuad image;

        protected override void Initialize()
        {
            base.Initialize();

            var imageComponent = GetComponent<UnityEngine.UI.Image>();
            if (imageComponent)
            {
                // Removes any Image component so the only graphic on this object is the one that
                // RenewImageComponent adds.
                DestroyImmediate(imageComponent);
            }
        }

        /**
         * Set position and size of inner cutout rect
         */
        public void Set(Rect rect, string spritePath, int cornerSize, int outlineSize, Color colorOutside, Color colorInside, Color colorOutline)
        {
            // Rect keeps the last cutout so layout code can place elements beside its edges.
            Rect = rect;

            RenewImageComponent();
            // The quad covers the whole overlay Size. The cutout, its corner size and its outline
            // are drawn inside that quad.
            image.Set(Size, spritePath, cornerSize, outlineSize, rect,
                colorOutside, colorInside, colorOutline);
        }

        /**
         * Set position and size of cutout area based on uiView with additional outset
         */
        public void Set(UIView uiView, Vector2 outset, string spritePath, int cornerSize, int outlineSize, Color colorOutside, Color colorInside, Color colorOutline)
        {
            Set(GetOverlayRect(uiView.Position, uiView.Size, outset), spritePath, cornerSize, outlineSize, colorOutside, colorInside, colorOutline);
        }

        public void Set(UIView uiView)
        {
            Set(GetOverlayRect(uiView.Position, uiView.Size, Outset), SpritePath,
                Mathf.CeilToInt(uiView.CornerRadius.x + Outset.x), OutlineSize, ColorOutside, ColorInside, ColorOutline);
        }

        public void Set(Vector2 position, Vector2 size, Vector4 cornerRadius)
        {
            Set(GetOverlayRect(position, size, Outset), SpritePath,
                Mathf.CeilToInt(cornerRadius.x + Outset.x), OutlineSize, ColorOutside, ColorInside, ColorOutline);
        }

        public void SetMeshToQuad(Vector2 size, Color vertexColor)
        {
            RenewImageComponent();
            image.SetMeshToQuad(size, vertexColor);
        }

        public void SetMeshToQuad(Vector2 size)
        {
            SetMeshToQuad(size, ColorOutside);
        }

        public void Clear()
        {
            SetMeshToQuad(Size);
        }

        private void RenewImageComponent()
        {
            image = GetComponent<SlicedImageInQuad>();
            if (image)
            {
                // DestroyImmediate, unlike Destroy, removes the old component at once, before a
                // new one is added in the same frame.
                DestroyImmediate(image);
            }
            image = AddComponent<SlicedImageInQuad>();
            image.useSpriteMesh = true;
        }

        private Rect GetOverlayRect(Vector2 position, Vector2 size, Vector2 outset)
        {
            // Grows the rect by the outset on every side. For example, position (100, 50), size
            // (200, 80) and outset (10, 10) give a rect at (90, 40) with size (220, 100).
            return new Rect(position - outset, size + outset * 2);
        }
    }
}
