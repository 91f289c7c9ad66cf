// Stand-in for Mapbox's copy of Newtonsoft.Json's JsonSerializer: it is Newtonsoft.Json's serializer itself.
namespace Mapbox.Json
{
    public class JsonSerializer : Newtonsoft.Json.JsonSerializer
    {
    }
}
