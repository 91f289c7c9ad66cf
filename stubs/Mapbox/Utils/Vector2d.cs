// Stand-in for Mapbox's Vector2d: a 2D double vector; geographic code keeps latitude in x and longitude in y.
namespace Mapbox.Utils
{
    public struct Vector2d
    {
        public double x;

        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
