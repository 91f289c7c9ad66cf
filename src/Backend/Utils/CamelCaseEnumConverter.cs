using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Writes and reads enum values as camel-case names, e.g. AutoPanorama as "autoPanorama".
    /// </summary>
    public class CamelCaseEnumConverter : StringEnumConverter
    {
        public CamelCaseEnumConverter()
        {
            NamingStrategy = new CamelCaseNamingStrategy();
        }
    }
}
