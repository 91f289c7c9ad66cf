using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    /// <summary>
    /// Linear colour gradients as pixel rows.
    /// </summary>
    public static class Graphics2DUtils
    {
        /// <summary>
        /// Positions 0..1 that spread count key colours evenly, e.g. 3 gives 0, 0.5 and 1; a single
        /// colour sits at 0.
        /// </summary>
        public static float[] GetUniformGradientLocations(int count)
        {
            var locations = new float[count];
            for (var i = 0; i < count; i++)
            {
                locations[i] = count > 1 ? (float) i / (count - 1) : 0f;
            }
            return locations;
        }

        /// <summary>
        /// pixelCount colours from position 0 to 1: each key colour at its position (positions
        /// ascending), linear between two keys and the nearest key's colour before the first and
        /// after the last.
        /// </summary>
        public static Color[] CreateLinearGradientPixels(int pixelCount, Color[] keyColors, float[] keyPositions)
        {
            var pixels = new Color[pixelCount];
            var key = 0;
            for (var i = 0; i < pixelCount; i++)
            {
                var position = pixelCount > 1 ? (float) i / (pixelCount - 1) : 0f;
                while (key < keyPositions.Length - 1 && position > keyPositions[key + 1])
                {
                    key++;
                }
                if (position <= keyPositions[0])
                {
                    pixels[i] = keyColors[0];
                }
                else if (key >= keyPositions.Length - 1)
                {
                    pixels[i] = keyColors[keyColors.Length - 1];
                }
                else
                {
                    var span = keyPositions[key + 1] - keyPositions[key];
                    var t = span > 0f ? (position - keyPositions[key]) / span : 1f;
                    pixels[i] = Color.Lerp(keyColors[key], keyColors[key + 1], t);
                }
            }
            return pixels;
        }
    }
}
