using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Gzip compression of text and data, optionally wrapped in Base64 for sending as text.
    /// </summary>
    public static class EncoderUtils
    {
        /// <summary>
        /// Gzips the text in the given encoding (UTF-8 when null) and returns it as Base64.
        /// </summary>
        public static string ToBase64GzipString(string content, Encoding encoding = null)
        {
            return ToBase64GzipString((encoding ?? Encoding.UTF8).GetBytes(content));
        }

        public static string ToBase64GzipString(byte[] data)
        {
            return Convert.ToBase64String(Gzip(data));
        }

        /// <summary>
        /// Gzips whatever the writer puts into the stream it is given and returns it as Base64.
        /// </summary>
        public static string ToBase64GzipString(Action<Stream> writeContent)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    writeContent(gzip);
                }

                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Reverse of ToBase64GzipString(string): Base64 of gzipped UTF-8 text back to the text.
        /// </summary>
        public static string FromBase64GzipString(string base64)
        {
            return Convert.FromBase64String(base64).UncompressGzipToString();
        }

        public static byte[] ToGzipBytes(this string text)
        {
            return Gzip(Encoding.UTF8.GetBytes(text));
        }

        public static string UncompressGzipToString(this byte[] gzipData)
        {
            using (var input = new MemoryStream(gzipData))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static byte[] Gzip(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    gzip.Write(data, 0, data.Length);
                }

                return output.ToArray();
            }
        }
    }
}
