/*
 * Geographic point stored as a Mapbox Vector2d with latitude in x and longitude in y, both in
 * degrees, plus an elevation. Degrees are the only stored form; the radian properties and
 * CreateRad convert on the fly.
 */
using Mapbox.Utils;

namespace PeldaRia.GeoMaths
{
    public class GeoPoint
    {
        public Vector2d latLon;
        public double ele;

        public double lat
        {
            get
            {
                return latLon.x;
            }
        }

        public double lon
        {
            get
            {
                return latLon.y;
            }
        }

        public double latRad
        {
            get
            {
                // Multiplies by π/180 to turn degrees into radians.
                return lat * 0.017453292519943295;
            }
        }

        public double lonRad
        {
            get
            {
                return lon * 0.017453292519943295;
            }
        }

        public GeoPoint()
        {

        }

        public GeoPoint(Vector2d latLon, double ele)
        {
            this.latLon = latLon;
            this.ele = ele;
        }

        public GeoPoint(double lat, double lon, double ele)
        {
            this.latLon = new Vector2d(lat, lon);
            this.ele = ele;
        }

        public static GeoPoint CreateRad(double latRad, double lonRad, double ele)
        {
            // Multiplies by 180/π, so an input of π/2 is stored as 90 degrees.
            return new GeoPoint(latRad * 57.29577951308232, lonRad * 57.29577951308232, ele);
        }
    }
}
