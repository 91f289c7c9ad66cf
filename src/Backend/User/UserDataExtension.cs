/*
 * Extension helpers on user data that look up zones, gate features by build flags and advanced
 * roles, stamp local changes and detect the new-user trial window. The feature gates combine
 * BuildConfig flags with membership in UserData.AdvancedMemberRoles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using PeldaRia.Configurations;

namespace Sydenor.Backend.User
{
    public static class UserDataExtension
    {
        private const int NewUserTrialDays = 14;

        /// <summary>
        /// Returns the index of the first zone whose threshold is above value, and the last zone
        /// when no threshold is. With thresholds 100, 140 and 170, a value of 150 gives 2, 50 gives
        /// 0 and 200 gives 2. An empty list gives -1.
        /// </summary>
        public static int GetZone(this IReadOnlyList<UserZoneData> zones, double value)
        {
            for (int i = 0; i < zones.Count; i++)
            {
                if (value < zones[i].Value)
                {
                    return i;
                }
            }

            return zones.Count - 1;
        }

        public static bool IsAdvancedUser(this UserData data)
        {
            // Users with null roles count as not advanced.
            return data.Roles != null && data.Roles.Intersect(UserData.AdvancedMemberRoles).Any();
        }

        /// <summary>
        /// Keeps LastUpdate strictly increasing on each local edit, even when the clock has not
        /// moved past the stored stamp. For example, a stamp of 1000 at now 1000 becomes 1001,
        /// while a stamp of 990 at now 1000 becomes 1000.
        /// </summary>
        internal static void SetLastUpdateAsLocallyChanged(this UserData data)
        {
            var now = DateTimeUtils.UnixTimestamp;
            if (data.LastUpdate >= now)
            {
                ++data.LastUpdate;
            }
            else
            {
                data.LastUpdate = now;
            }
        }

        public static bool CanChangeBikeSource(this UserData data)
        {
            return !BuildConfig.GetInstance().IsMonitoringApp
                         && IsAdvancedUser(data);
        }
        
        public static bool CanUseSimulators(this UserData data)
        {
            return BuildConfig.GetInstance().IsDebug || IsAdvancedUser(data);
        }
        
        public static bool CanShowRouteHash(this UserData data)
        {
            return BuildConfig.GetInstance().IsDebug || IsAdvancedUser(data);
        }

        public static List<UserZoneData> GetZonesForAttribute(this UserData thiz, SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.HeartRate:
                    return thiz.HrZones;
                case SydenorAttribute.Power:
                    return thiz.PowerZones;
                default:
                    return null;
            }
        }

        /// <summary>
        /// True when there is no subscription and the account was created within the last 14 days,
        /// compared against DateTime.Now.
        /// </summary>
        public static bool IsNewUserTrial(this UserData data)
        {
            return !data.Subscription.HasSubscription() && data.Created > DateTime.Now.AddDays(-NewUserTrialDays);
        }
    }
}
