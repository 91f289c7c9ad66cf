/*
 * Yields a sample as BaseValue times the curve's Y at a given time. With repeat and a positive
 * curve Interval, time wraps modulo that interval; for example, an interval of 30 maps time 45 to
 * 15.
 */
using PeldaRia.Maths.Spline;

namespace Sydenor.Backend.Route.TestRider
{
    public class TestRiderSamples
    {
        public double BaseValue;
        public LinearSpline Curve;

        public double GetValue(double time, bool repeat = false)
        {
            double graphTime = time;
            if(repeat) {
                double interval = Curve.Interval;
                if (interval > 0) {
                    graphTime = time % interval;
                }
            }
            return BaseValue * Curve.Y(graphTime);
        }
    }
}
