// Part of the UI stand-in (no Unity counterpart): the simple measure of a text's preferred size that Text and TMP_Text give.
using System;

namespace UnityEngine.UI
{
    internal static class TextMeasure
    {
        // An average glyph is taken as half the font size wide, a line as 1.2 times the font size high.
        private const float GlyphWidth = 0.5f;

        private const float LineHeight = 1.2f;

        // The longest line's width.
        public static float Width(string text, float fontSize)
        {
            int longest = 0;
            foreach (string line in Lines(text))
            {
                longest = Math.Max(longest, line.Length);
            }
            return longest * fontSize * GlyphWidth;
        }

        // The lines' height; a wrapWidth above zero wraps each line into as many lines as that width takes.
        public static float Height(string text, float fontSize, float wrapWidth)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0f;
            }
            int lines = 0;
            foreach (string line in Lines(text))
            {
                float width = line.Length * fontSize * GlyphWidth;
                lines += wrapWidth > 0f && width > wrapWidth ? (int)Math.Ceiling(width / wrapWidth) : 1;
            }
            return lines * fontSize * LineHeight;
        }

        private static string[] Lines(string text)
        {
            return (text ?? "").Replace("\r\n", "\n").Split('\n');
        }
    }
}
