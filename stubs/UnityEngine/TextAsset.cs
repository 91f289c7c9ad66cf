// Stand-in for the Unity engine's TextAsset: the contents of a text or binary file loaded by Resources.Load.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            data = bytes;
        }

        public string text
        {
            get
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
