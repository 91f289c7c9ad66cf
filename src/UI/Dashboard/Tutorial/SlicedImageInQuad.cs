using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Tutorial
{
	/// <summary>
	/// Based on <see cref="Image"/>, it draws a contorno. It draws a quad, in which the center is a quad in which the corners have a circle clip, and around the center, the outside of the quad has interpolated colors
	/// </summary>
	public class SlicedImageInQuad : Image
	{
        #region Variables
        /// <summary>
        /// The size of the quad
        /// </summary>
        private Vector2 size;
        /// <summary>
        /// The rectangle's corner radius, in the same units as size and rect; the cut-out is rect
        /// with its corners rounded by this radius.
        /// </summary>
        private int cornerSize;
        private Rect rect;
        private bool clearMesh;
        private Color vertexColor;
        #endregion
        #region LifeCycleMethods
        protected override void Awake()
        {
            base.Awake();
            // The overlay must not catch clicks, so input reaches the control it highlights.
            raycastTarget = false;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Set the basic size of the light
        /// </summary>
        /// <param name="colorOutside">Color of the outside of the quad</param>
        /// <param name="colorInside">Color of the quad in the corners</param>
        /// <param name="colorOutline">Color of the teh outline, must be a color with a transparent border</param>
        public void Set(Vector2 size, string spritePath, int cornerSize, int outlineSize, Rect rect, Color colorOutside, Color colorInside, Color colorOutline)
		{
            clearMesh = false;
            this.size = size;
            // The first call with a path only loads that sprite and keeps cornerSize and rect
            // unchanged; the generated corner texture is built on later calls, or when there is no
            // path.
            if (!sprite && !string.IsNullOrWhiteSpace(spritePath))
            {
                sprite = Resources.Load<Sprite>(spritePath);
            }
            else
            {
                this.cornerSize = cornerSize;
                this.rect = rect; 
                // The texture is asked for a radius of cornerSize * 2 and an outline of
                // outlineSize * 2, twice the on-screen values.
                var tex = CreateTexture(cornerSize * 2, outlineSize * 2, colorOutside, colorOutline, colorInside);
                sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(tex.width / 2f, tex.height / 2f), 200);
            }
            UpdateGeometry();
        }

        public void SetMeshToQuad(Vector2 size, Color vertexColor)
        {
            clearMesh = true;
            this.size = size;
            this.vertexColor = vertexColor;
            // No sprite is set here, so the quad below is drawn in vertexColor alone.
            sprite = null;
            UpdateGeometry();
        }
	    #endregion
	    #region InternalMethods

	    /// <summary>
	    /// Update the mesh
	    /// </summary>
	    protected override void OnPopulateMesh(VertexHelper vh)
	    {
        	void AddLine(float y, float yuv)
			{
				var x = 0f;
				// Six vertices per horizontal line: the left edge, the rect's left edge, both
				// corner insets, the rect's right edge and the right edge. The UVs 0, 0.5 and 1
				// stretch the texture's corner quarters over the corner cells only.
				vh.AddVert(new Vector2(x, y), Color.white, new Vector2(0, yuv));
                x = rect.x;
				vh.AddVert(new Vector2(x, y), Color.white, new Vector2(0, yuv));
				x = rect.x + cornerSize;
				vh.AddVert(new Vector2(x, y), Color.white, new Vector2(0.5f, yuv));
				x = rect.x + rect.width - cornerSize;
				vh.AddVert(new Vector2(x, y), Color.white, new Vector2(0.5f, yuv));
				x = rect.x + rect.width;
                vh.AddVert(new Vector2(x, y), Color.white, new Vector2(1, yuv));
                x = size.x;
                vh.AddVert(new Vector2(x, y), Color.white, new Vector2(1, yuv));
			}

			// Joins line n, vertices increment to increment+5, with line n+1, vertices increment+6
			// onward, into five cells of two triangles. The flip flags change which way the corner
			// cells' diagonal runs.
			void AddRow(int increment, bool flipLeft, bool flipRight)
			{
				vh.AddTriangle(0 + increment, 1 + increment, 6 + increment);
				vh.AddTriangle(1 + increment, 7 + increment, 6 + increment);
				if (flipLeft)
				{
					vh.AddTriangle(1 + increment, 2 + increment, 8 + increment);
					vh.AddTriangle(1 + increment, 8 + increment, 7 + increment);
				}
				else
				{
					vh.AddTriangle(1 + increment, 2 + increment, 7 + increment);
					vh.AddTriangle(2 + increment, 8 + increment, 7 + increment);
				}
				vh.AddTriangle(2 + increment, 3 + increment, 8 + increment);
				vh.AddTriangle(3 + increment, 9 + increment, 8 + increment);
				if (flipRight)
				{
					vh.AddTriangle(3 + increment, 4 + increment, 10 + increment);
					vh.AddTriangle(3 + increment, 10 + increment, 9 + increment);
				}
				else
				{
					vh.AddTriangle(3 + increment, 4 + increment, 9 + increment);
					vh.AddTriangle(4 + increment, 10 + increment, 9 + increment);
				}
				vh.AddTriangle(4 + increment, 5 + increment, 10 + increment);
				vh.AddTriangle(5 + increment, 11 + increment, 10 + increment);
			}

			vh.Clear();
			if (clearMesh)
			{
				vh.AddVert(new Vector2(0, 0), vertexColor, new Vector2(0, 0));
				vh.AddVert(new Vector2(size.x, 0), vertexColor, new Vector2(1, 0));
				// Y runs downwards as negative values, so the quad covers from the top-left corner
				// to the point (size.x, -size.y).
				vh.AddVert(new Vector2(0, -size.y), vertexColor, new Vector2(0, 1));
				vh.AddVert(new Vector2(size.x, -size.y), vertexColor, new Vector2(1, 1));
				vh.AddTriangle(0, 1, 2);
				vh.AddTriangle(1, 3, 2);
				return;
			}

            // The six line Ys are 0, the rect's top, its top plus the radius, its bottom minus the
            // radius, its bottom and the full height; together with the columns they make a 5 by 5
            // grid of cells.
            AddLine(0, 0);
            AddLine(-rect.y, 0);
            AddLine(-(rect.y + cornerSize), 0.5f);
            AddLine(-(rect.y + rect.height - cornerSize), 0.5f);
            AddLine(-(rect.y + rect.height), 1);
            AddLine(-size.y, 1);

            AddRow(0, false, false);
			AddRow(6, false, true);
			AddRow(12, false, false);
			AddRow(18, true, false);
			AddRow(24, false, false);
		}

        /// <summary>
        /// Creates the texture with the rounded corner
        /// </summary>
        /// <param name="radius">The radius of the corners</param>
        /// <param name="outlineSize">The size of the outline</param>
        /// <param name="colorOutside">The color of the shadow outside the quad</param>
        /// <param name="colorOutline">The color of the outline (must be a transparent color with the same r g and b as the <see cref="colorInside"/>)</param>
        /// <param name="colorInside">The color of the shadow in the corners of teh quad</param>
        /// <returns>The <see cref="Texture2D"/> that repredents the radius</returns>
        private Texture2D CreateTexture(int radius, int outlineSize, Color colorOutside, Color colorOutline, Color colorInside)
        {
            // Two pixels of margin on each side keep outside-coloured pixels around the circle; a
            // radius of 16 gives a 36 by 36 texture.
            int res = radius * 2 + 4;
            var tex = new Texture2D(res, res, TextureFormat.RGBA32, false);

            void DrawCircle(Color color, int x, int y, int radius)
            {
                var radius2 = radius * radius;
                for (int u = x - radius; u < x + radius + 1; u++)
                    for (int v = y - radius; v < y + radius + 1; v++)
                        if ((x - u) * (x - u) + (y - v) * (y - v) < radius2)
                        {
                            tex.SetPixel(u, v, color);
                        }
            }

            var size = res * res;
            var colors = new Color[size];
            for (int i = 0; i < size; i++)
            {
                colors[i] = colorOutside;
            }
            tex.SetPixels(colors);
            DrawCircle(colorOutline, res / 2, res / 2, radius);
            // Drawn after the outline circle so the inside colour replaces it, leaving a ring
            // outlineSize pixels wide.
            DrawCircle(colorInside, res / 2, res / 2, radius - outlineSize);
            // The pixels are released from CPU memory after upload, so SetPixel cannot be used on
            // this texture again.
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            return tex;
        }
        #endregion
    }
}
