using UnityEngine;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Textures and sprites made in code: images decoded from downloaded data and rounded
    /// rectangles (filled or outlined) whose corners are the sprite's slicing border.
    /// Corner radii are (top-left, top-right, bottom-right, bottom-left), as UIView.CornerRadius.
    /// </summary>
    public static class UIUtils
    {
        /// <summary>
        /// Decodes PNG or JPEG data; null when the data is empty or no image.
        /// </summary>
        public static Texture2D CreateTexture(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(data))
            {
                Object.Destroy(texture);
                return null;
            }
            return texture;
        }

        public static Sprite CreateSprite(byte[] data)
        {
            return CreateSprite(data, Vector4.zero);
        }

        public static Sprite CreateSprite(byte[] data, Vector4 border)
        {
            var texture = CreateTexture(data);
            return texture == null ? null : CreateSprite(texture, border);
        }

        public static Sprite CreateSprite(Texture2D texture)
        {
            return CreateSprite(texture, Vector4.zero);
        }

        public static Sprite CreateSprite(Texture2D texture, Vector4 border)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
        }

        /// <summary>
        /// A filled rounded rectangle of the given size.
        /// </summary>
        public static Sprite CreateSprite(int width, int height, Vector4 cornerRadius)
        {
            return CreateSprite(width, height, cornerRadius, 0f);
        }

        /// <summary>
        /// A rounded rectangle of the given size, outlined with the given thickness (filled when
        /// the thickness is 0), sliced at its corner radii.
        /// </summary>
        public static Sprite CreateSprite(int width, int height, Vector4 cornerRadius, float thickness)
        {
            return CreateSprite(CreateTexture2D(width, height, cornerRadius, thickness), SliceBorder(cornerRadius, thickness));
        }

        /// <summary>
        /// The smallest outline of the given corner radii and thickness that slices into any size:
        /// each side is its two corners plus one stretchable pixel.
        /// </summary>
        public static Sprite CreateSprite(Vector4 cornerRadius, int thickness)
        {
            var width = Mathf.CeilToInt(Mathf.Max(Mathf.Max(cornerRadius.x + cornerRadius.y, cornerRadius.w + cornerRadius.z), 2 * thickness)) + 1;
            var height = Mathf.CeilToInt(Mathf.Max(Mathf.Max(cornerRadius.x + cornerRadius.w, cornerRadius.y + cornerRadius.z), 2 * thickness)) + 1;
            return CreateSprite(width, height, cornerRadius, thickness);
        }

        /// <summary>
        /// A white filled rounded rectangle; the alpha is 0 outside the corners.
        /// </summary>
        public static Texture2D CreateTexture2D(int width, int height, Vector4 cornerRadius)
        {
            return CreateTexture2D(width, height, cornerRadius, 0f);
        }

        private static Texture2D CreateTexture2D(int width, int height, Vector4 cornerRadius, float thickness)
        {
            width = Mathf.Max(1, width);
            height = Mathf.Max(1, height);
            var texture = new Texture2D(width, height);
            var pixels = new Color[width * height];
            for (var y = 0; y < height; ++y)
            {
                for (var x = 0; x < width; ++x)
                {
                    // Pixel centres, with y growing downwards like the radii.
                    var px = x + 0.5f;
                    var py = height - y - 0.5f;
                    var inside = IsInside(px, py, width, height, cornerRadius, 0f);
                    if (inside && thickness > 0f)
                    {
                        inside = !IsInside(px, py, width, height, cornerRadius, thickness);
                    }
                    pixels[y * width + x] = new Color(1f, 1f, 1f, inside ? 1f : 0f);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Whether the point lies in the rounded rectangle shrunk by inset on every side.
        /// </summary>
        private static bool IsInside(float px, float py, float width, float height, Vector4 cornerRadius, float inset)
        {
            if (px < inset || py < inset || px > width - inset || py > height - inset)
            {
                return false;
            }
            var left = px < width / 2;
            var top = py < height / 2;
            var radius = top ? (left ? cornerRadius.x : cornerRadius.y) : (left ? cornerRadius.w : cornerRadius.z);
            // Radii larger than half the shorter side give fully rounded ends.
            radius = Mathf.Min(radius, Mathf.Min(width, height) / 2) - inset;
            if (radius <= 0f)
            {
                return true;
            }
            var cx = left ? inset + radius : width - inset - radius;
            var cy = top ? inset + radius : height - inset - radius;
            var dx = left ? Mathf.Min(0f, px - cx) : Mathf.Max(0f, px - cx);
            var dy = top ? Mathf.Min(0f, py - cy) : Mathf.Max(0f, py - cy);
            return dx * dx + dy * dy <= radius * radius;
        }

        /// <summary>
        /// Sprite borders are (left, bottom, right, top): the corner radii, at least the
        /// thickness.
        /// </summary>
        private static Vector4 SliceBorder(Vector4 cornerRadius, float thickness)
        {
            return new Vector4(
                Mathf.Max(thickness, Mathf.Max(cornerRadius.x, cornerRadius.w)),
                Mathf.Max(thickness, Mathf.Max(cornerRadius.w, cornerRadius.z)),
                Mathf.Max(thickness, Mathf.Max(cornerRadius.y, cornerRadius.z)),
                Mathf.Max(thickness, Mathf.Max(cornerRadius.x, cornerRadius.y)));
        }
    }
}
