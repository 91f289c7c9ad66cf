using System;
using System.Text;

namespace PeldaRia.Utils.Security
{
    /// <summary>
    /// Reversible obfuscation of the app's own stored strings (remember-me token, store receipt):
    /// the UTF-8 bytes XORed with a fixed key, written as Base64 behind a "sc1:" marker, so the
    /// result is plain ASCII. It hides the value from casual reading only; it is not encryption.
    /// DecryptAscii returns text without the marker unchanged, so plain values (such as the
    /// placeholder secrets in the source) pass through as they are.
    /// </summary>
    public static class SimpleCryptor
    {
        private const string Marker = "sc1:";

        private static readonly byte[] Key = Encoding.ASCII.GetBytes("PeldaRia.Utils.Security.SimpleCryptor");

        /// <summary>
        /// Null stays null.
        /// </summary>
        public static string EncryptAscii(this string text)
        {
            if (text == null)
            {
                return null;
            }

            var bytes = Encoding.UTF8.GetBytes(text);
            ApplyKey(bytes);
            return Marker + Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Reverse of EncryptAscii; null stays null. Throws FormatException for a marked value
        /// whose Base64 is damaged.
        /// </summary>
        public static string DecryptAscii(this string text)
        {
            if (text == null || !text.StartsWith(Marker, StringComparison.Ordinal))
            {
                return text;
            }

            var bytes = Convert.FromBase64String(text.Substring(Marker.Length));
            ApplyKey(bytes);
            return Encoding.UTF8.GetString(bytes);
        }

        private static void ApplyKey(byte[] bytes)
        {
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= (byte)(Key[i % Key.Length] + i / Key.Length);
            }
        }
    }
}
