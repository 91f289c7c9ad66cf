// Stand-in for Mapbox's copy of Newtonsoft.Json's JsonTextReader: reads JSON text as Newtonsoft.Json's JsonTextReader does.
using System.IO;

namespace Mapbox.Json
{
    public class JsonTextReader : JsonReader
    {
        public JsonTextReader(TextReader reader)
            : base(reader)
        {
        }
    }
}
