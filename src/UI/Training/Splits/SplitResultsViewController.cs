using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using Sydenor.Utils;

namespace Sydenor.UI.Training.Splits
{
    /// <summary>
    /// Feeds the split view: while the main rider rides towards a split, its name, the distance
    /// left and the best results there so far; once the rider passed it (passed true), the rider's
    /// rank and time there among those results.
    /// </summary>
    public class SplitResultsViewController : ViewController
    {
        public const int ShownResults = 3;

        private SplitResultsView view;
        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<SplitResultsView>();
            userManager = IoC.Get<IUserManager>();
        }

        public void UpdateSplit(RouteDetailSplitData split, List<UserSplitResultData> splitResults, IRouteRider mainRider,
            double trainingTime, bool passed, bool race)
        {
            if (split == null)
            {
                return;
            }

            view.SetSplitName(split.Name);
            if (passed)
            {
                view.SetRiderResult(SplitsHelper.GetSplitRank(trainingTime, splitResults, race), trainingTime);
            }
            else if (!view.RiderResultShown || split != shownSplit)
            {
                var distanceLeft = Math.Max(0, split.Distance - mainRider.RouteDistance);
                view.SetDistanceLeft(Units.FormatDistance(distanceLeft, userManager.GetUser().UnitSystem));
            }
            shownSplit = split;
            view.SetResults(splitResults, ShownResults);
        }

        private RouteDetailSplitData shownSplit;
    }
}
