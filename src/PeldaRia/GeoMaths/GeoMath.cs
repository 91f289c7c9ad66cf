/*
 * Degree-based helpers for great-circle bearings and for converting between signed bearings and
 * the 0–360 range.
 */
using System;

namespace PeldaRia.GeoMaths
{
    public static class GeoMath
    {
        public static readonly Ellipsoid Ellipsoid = Ellipsoid.WGS84;

        /// <summary>
        /// Initial great-circle bearing from point 1 to point 2, in degrees with 0 at north and
        /// positive clockwise, in (−180, 180]. For example, (0, 0) to (0, 1) gives x = 0 and y &gt;
        /// 0, so the bearing is 90.
        /// </summary>
        public static double BearingTo(double lat1, double lon1, double lat2, double lon2)
        {
            double radLat1 = 0.017453292519943295 * lat1;
            double radLon1 = 0.017453292519943295 * lon1;
            double radLat2 = 0.017453292519943295 * lat2;
            double radLon2 = 0.017453292519943295 * lon2;
            double dLon = radLon2 - radLon1;
            double y = Math.Sin(dLon) * Math.Cos(radLat2);
            double x = Math.Cos(radLat1) * Math.Sin(radLat2) - Math.Sin(radLat1) * Math.Cos(radLat2) * Math.Cos(dLon);
            double brng = Math.Atan2(y, x);
            return 57.29577951308232 * brng;
        }

        public static double ToBearing360(double bearing)
        {
            // Maps signed bearings to [0, 360), so −90 becomes 270; this holds for inputs of −360
            // or above.
            double bearing360 = (bearing + 360f) % 360f;
            return bearing360;
        }

        public static double FromBearing360(double bearing360)
        {
            // C# % keeps the sign, so negatives are lifted by 360 first; then 270 becomes −90 and
            // 180 stays 180.
            bearing360 = bearing360 % 360.0f;
            if (bearing360 < 0.0)
            {
                bearing360 += 360.0f;
            }
            if (bearing360 > 180.0)
            {
                return bearing360 - 360.0f;
            }
            return bearing360;
        }
    }
}
