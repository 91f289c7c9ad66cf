// Stand-in for the Mapbox Unity SDK's access point (a map renderer): it keeps the configuration it is given and draws no map.
namespace Mapbox.Unity
{
    public class MapboxAccess
    {
        public static string ConfigurationJSON { get; set; }
    }
}
