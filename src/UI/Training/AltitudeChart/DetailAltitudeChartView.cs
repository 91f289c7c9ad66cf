using System;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    /// <summary>
    /// A close-up of the altitude profile: only a stretch of the route (a slice of the chart
    /// texture) with the main rider's pin on it.
    /// </summary>
    public class DetailAltitudeChartView : AltitudeChartView
    {
        private const string AltitudeChartMaterialPath = "Materials/AltitudeChart/DetailAltitudeChart";

        private RiderPinView riderPin;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(300f, 83f);
            BackgroundColor = Colors.Black50;
            SetCornerRadius(8f);

            riderPin = UIRect.Create<RiderPinView>(transform, "riderPin");
            riderPin.Color = Colors.Blue;
            riderPin.SetIcon(RiderPinViewBase.IconType.Default);
            riderPin.SetIconContent(Colors.White);
        }

        protected override IAltitudeChartController CreateController() => this.AddComponent<DetailAltitudeChartController>();
        protected override Material GetAltitudeChartMaterial() => Resources.Load<Material>(AltitudeChartMaterialPath);

        /// <summary>
        /// Shows the route from one distance to another (kept on the route) and the rider's pin at
        /// its distance.
        /// </summary>
        public void ShowStretch(double from, double to, double riderDistance)
        {
            if (routeLength <= 0)
            {
                return;
            }

            double length = Math.Min(to - from, routeLength);
            from = Math.Max(0, Math.Min(from, routeLength - length));

            UvRect = new Rect((float)(from / routeLength), 0f, (float)(length / routeLength), 1f);

            float x = (float)((riderDistance - from) / length) * Width;
            riderPin.Position = new Vector2(x - riderPin.Width / 2f, Height * (1f - NormalizedAltitudeFast(riderDistance)) - riderPin.Height);
        }
    }
}
