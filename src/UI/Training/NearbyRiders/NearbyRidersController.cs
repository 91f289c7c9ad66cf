using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.NearbyRiders
{
    /// <summary>
    /// Feeds the nearby riders list: the riders closest to the main rider in route order (up to
    /// the view's row count, the main rider among them), each with its gap to the main rider and
    /// its power (cycling, in the user's power unit) or speed (running). In an online race each
    /// row shows the rider's rank instead of the avatar.
    /// </summary>
    public class NearbyRidersController : ViewController
    {
        private NearbyRidersViewBase view;
        private IUserManager userManager;
        private RidersUpdateResolver updateResolver;

        public bool OnlineRaceMode { get; set; }

        /// <summary>
        /// Rank of a rider (rider id, user id, gender filter) in an online race.
        /// </summary>
        public Func<int, int, GenderFilter, int> GetOnlineRaceRiderRankFunc { get; set; }

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<NearbyRidersViewBase>();
            userManager = IoC.Get<IUserManager>();
        }

        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
        }

        public void SetVisibility(bool visible)
        {
            view.Active = visible;
        }

        public void UpdateList(int mainRiderId, int leaderId)
        {
            if (updateResolver == null || !view.Active)
            {
                return;
            }

            IReadOnlyList<IRouteRider> sortedRiders = updateResolver.SortedRiders;
            int mainIndex = -1;
            for (int i = 0; i < sortedRiders.Count; i++)
            {
                if (sortedRiders[i].Id == mainRiderId)
                {
                    mainIndex = i;
                    break;
                }
            }
            if (mainIndex < 0)
            {
                view.SetRiders(new List<IRouteRider>(), 0, -1);
                return;
            }

            // A window of MaxRows riders around the main rider, moved inwards at the list's ends.
            int count = Math.Min(view.MaxRows, sortedRiders.Count);
            int first = Math.Max(0, Math.Min(mainIndex - count / 2, sortedRiders.Count - count));
            List<IRouteRider> shown = new List<IRouteRider>();
            for (int i = first; i < first + count; i++)
            {
                shown.Add(sortedRiders[i]);
            }
            view.SetRiders(shown, first, leaderId);

            IRouteRider mainRider = sortedRiders[mainIndex];
            UserSettingsData settings = userManager.GetSettings();
            UnitSystem unitSystem = userManager.GetUser().UnitSystem;
            SydenorAttribute attribute = settings.SelectedSportProfile == SportProfile.Running ? SydenorAttribute.Speed : SydenorAttribute.Power;
            foreach (IRouteRider rider in shown)
            {
                RiderView riderView = view.GetRiderView(rider.Id);
                double value = GetValue(rider, attribute, settings.PowerUnit);
                riderView.UpdateValues(rider, rider.RouteDistance - mainRider.RouteDistance, value, attribute,
                    unitSystem, settings.PowerUnit, rider.Id == mainRiderId, rider.Id == leaderId);
                if (OnlineRaceMode && GetOnlineRaceRiderRankFunc != null)
                {
                    riderView.UpdateRank(GetOnlineRaceRiderRankFunc(rider.Id, rider.UserId, GenderFilter.All));
                }
            }
        }

        /// <summary>
        /// Speed as it is; power in percent of FTP or in W/kg, NaN when the FTP or weight is unknown.
        /// </summary>
        private static double GetValue(IRouteRider rider, SydenorAttribute attribute, PowerUnit powerUnit)
        {
            double value = rider.GetCurrentValue(attribute);
            if (attribute != SydenorAttribute.Power)
            {
                return value;
            }
            if (powerUnit == PowerUnit.Ftp)
            {
                return rider.Ftp > 0 ? 100 * value / rider.Ftp : double.NaN;
            }
            return rider.Weight > 0 ? value / rider.Weight : double.NaN;
        }
    }
}
