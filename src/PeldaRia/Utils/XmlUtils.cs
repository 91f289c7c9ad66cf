using System.Text;
using System.Xml;

namespace PeldaRia.Utils
{
    public static class XmlUtils
    {
        /// <summary>
        /// The text without the characters XML 1.0 does not allow (control characters, lone
        /// surrogates, U+FFFE, U+FFFF); null stays null.
        /// </summary>
        public static string RemoveInvalidXmlCharacters(string text)
        {
            if (text == null)
            {
                return null;
            }

            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (XmlConvert.IsXmlChar(c))
                {
                    result.Append(c);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], c))
                {
                    result.Append(c).Append(text[i + 1]);
                    i++;
                }
            }

            return result.ToString();
        }
    }
}
