// Stand-in for Mapbox's copy of Newtonsoft.Json's JsonReader: Mapbox's readers here are Newtonsoft.Json's text reader, so Newtonsoft's serializer reads them.
using System.IO;

namespace Mapbox.Json
{
    public abstract class JsonReader : Newtonsoft.Json.JsonTextReader
    {
        protected JsonReader(TextReader reader)
            : base(reader)
        {
        }
    }
}
