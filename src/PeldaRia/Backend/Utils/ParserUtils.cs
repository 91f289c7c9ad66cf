using System.Globalization;

namespace PeldaRia.Backend.Utils
{
    public static class ParserUtils
    {
        /// <summary>
        /// Reads a number typed by the user: a decimal comma counts as a point and surrounding
        /// spaces are ignored; text that is no number gives 0.
        /// </summary>
        public static float ParseFloat(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0f;
            }

            return float.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? value
                : 0f;
        }
    }
}
