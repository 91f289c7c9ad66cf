// Stand-in for fastJSON's JSONParameters: the settings that the JSON stand-in hands on to Newtonsoft.Json.
namespace fastJSON
{
    public sealed class JSONParameters
    {
        public bool SerializeNullValues = true;

        public bool ShowReadOnlyProperties = false;

        public bool UseEscapedUnicode = true;

        public bool UseUTCDateTime = true;

        public bool DateTimeMilliseconds = false;

        public JSONParameters MakeCopy()
        {
            return (JSONParameters)MemberwiseClone();
        }
    }
}
