using System;
using System.Collections.Generic;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.AltitudeChart
{
    /// <summary>
    /// The altitude profile of a route drawn across the view by the chart material from a texture:
    /// one texel per sample of the route, its red channel the normalized altitude. Normalized
    /// altitudes run from the chart offset (lowest point of the route) to 1 (highest point), as a
    /// share of the view's height measured from its bottom edge.
    /// </summary>
    public abstract class AltitudeChartView : UIRawImage
    {
        private const int Samples = 512;

        private readonly float[] normalizedAltitudes = new float[Samples];

        protected double routeLength;
        protected double routeClimb;

        public IAltitudeChartController Controller { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Controller = CreateController();
            RawImageComponent.material = GetAltitudeChartMaterial();
        }

        protected abstract IAltitudeChartController CreateController();

        protected abstract Material GetAltitudeChartMaterial();

        /// <summary>
        /// Share of the height below the lowest point of the route.
        /// </summary>
        protected virtual double GetChartOffset() => 0;

        public virtual void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            routeLength = route.RouteInfo.Length;
            routeClimb = route.RouteInfo.Upclimb;

            List<RouteGeometryPointData> geometry = route.Geometry;
            double min = RouteUtils.MinAltitude(geometry);
            double range = RouteUtils.MaxAltitude(geometry) - min;
            double offset = GetChartOffset();

            var texture = new Texture2D(Samples, 1);
            for (int i = 0; i < Samples; i++)
            {
                double altitude = RouteUtils.GetAltitude(geometry, routeLength * i / (Samples - 1));
                // A flat route (or one without geometry) lies on the bottom of the profile.
                double t = range > 0 ? (altitude - min) / range : 0;
                normalizedAltitudes[i] = (float)(offset + (1 - offset) * t);
                texture.SetPixel(i, 0, new Color(normalizedAltitudes[i], 0, 0, 1));
            }
            Texture = texture;
        }

        /// <summary>
        /// The normalized altitude at a route distance, interpolated between the chart's samples.
        /// </summary>
        protected float NormalizedAltitudeFast(double distance)
        {
            if (routeLength <= 0)
            {
                return (float)GetChartOffset();
            }

            double position = Math.Max(0, Math.Min(1, distance / routeLength)) * (Samples - 1);
            int index = Math.Min((int)position, Samples - 2);
            return Mathf.Lerp(normalizedAltitudes[index], normalizedAltitudes[index + 1], (float)(position - index));
        }
    }
}
