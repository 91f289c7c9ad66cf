using System;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.AltitudeChart
{
    /// <summary>
    /// Feeds the detail altitude chart: the stretch of the route around the main rider, 500 m
    /// ahead of the rider; with a 360 AR video the riders are shown behind as well, and so is the
    /// stretch 500 m behind.
    /// </summary>
    public class DetailAltitudeChartController : ViewController, IAltitudeChartController
    {
        private const double StretchLength = 500;

        private DetailAltitudeChartView view;
        private double behind;

        public UnitSystem UnitSystem { get; private set; }

        public bool SpectatorMode => false;

        public Action<int> RiderPinClickedAction => null;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<DetailAltitudeChartView>();
        }

        public void SetData(RouteDetailData route, UnitSystem unitSystem, bool ar360Version)
        {
            UnitSystem = unitSystem;
            behind = ar360Version ? StretchLength : 0;
            view.SetRoute(route);
        }

        public void SetVisibility(bool visible)
        {
            view.Active = visible;
        }

        public void UpdateChart(IRouteRider mainRider)
        {
            if (!view.Active)
            {
                return;
            }

            view.ShowStretch(mainRider.RouteDistance - behind, mainRider.RouteDistance + StretchLength, mainRider.RouteDistance);
        }
    }
}
