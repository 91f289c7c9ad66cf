using System.IO;
using System.Text;

namespace PeldaRia.Utils
{
    /// <summary>
    /// A read-only stream over the bytes of a string in the given encoding (no byte order mark).
    /// </summary>
    public class StringReaderStream : MemoryStream
    {
        public StringReaderStream(string text, Encoding encoding)
            : base(encoding.GetBytes(text), false)
        {
        }
    }
}
