using System.IO;
using System.Text;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Whole-file text access in UTF-8 that treats a missing file as no content.
    /// </summary>
    public static class FileUtils
    {
        private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

        /// <summary>
        /// The file's text, or null when the file does not exist.
        /// </summary>
        public static string ReadAllText(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
        }

        /// <summary>
        /// Creates the file's folder when needed and replaces any earlier content.
        /// </summary>
        public static void WriteAllText(string path, string text)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(path, text, Utf8NoBom);
        }

        /// <summary>
        /// Does nothing when the path is empty or the file does not exist.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
