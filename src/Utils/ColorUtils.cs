using System;
using System.Globalization;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Utils
{
    /// <summary>
    /// Colours as the hex strings the API and the settings use ("E0AB69", "#FC4C02").
    /// </summary>
    public static class ColorUtils
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(ColorUtils));

        /// <summary>
        /// Reads RRGGBB or RRGGBBAA, with or without a leading #; text that is no such colour is
        /// logged and gives white.
        /// </summary>
        public static Color FromHex(this string hex)
        {
            string digits = hex?.Trim().TrimStart('#');
            if (digits == null || (digits.Length != 6 && digits.Length != 8)
                || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                log.Warn($"Not a hex colour: {hex}");
                return Color.white;
            }

            if (digits.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }

            return new Color(
                ((value >> 24) & 0xFF) / 255f,
                ((value >> 16) & 0xFF) / 255f,
                ((value >> 8) & 0xFF) / 255f,
                (value & 0xFF) / 255f);
        }

        /// <summary>
        /// RRGGBB in upper case without #, alpha left out.
        /// </summary>
        public static string ToHexRGB(this Color color)
        {
            return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
        }

        /// <summary>
        /// Index of the colour nearest to color (RGBA distance); -1 for no colours.
        /// </summary>
        public static int IndexOfClosest(Color[] colors, Color color)
        {
            if (colors == null)
            {
                return -1;
            }

            int index = -1;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < colors.Length; i++)
            {
                float dr = colors[i].r - color.r;
                float dg = colors[i].g - color.g;
                float db = colors[i].b - color.b;
                float da = colors[i].a - color.a;
                float distance = dr * dr + dg * dg + db * db + da * da;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    index = i;
                }
            }

            return index;
        }

        private static byte ToByte(float component)
        {
            return (byte)Math.Round(Mathf.Clamp01(component) * 255f);
        }
    }
}
