/*
 * Records the country code the server prefilled and the one the user picked, and sends a single
 * analytics event only when they differ. One event data collector is created in the constructor
 * and reused. SetCountryCodes writes both parameters and raises a flag, and Send fires the
 * collector only if that flag is set. The flag is never cleared, so each later Send call sends
 * again.
 */
using System;
using Sydenor.Backend.AnalyticsNew;

namespace Sydenor.Backend.Common.Misc.Analytics
{
    public class CountryCodeAnalytics: ICountryCodeAnalytics
    {
        private const string EventName = "user_country_code_manually_selected_event";

        private const string PrefilledCountryCode = "prefilled_country_code";
        private const string UserSelectedCountryCode = "user_selected_country_code";

        private readonly IAnalyticEventDataCollector eventDataCollector;

        private bool isSomethingToSend;

        /// <summary>
        /// The ?? throws ArgumentNullException both when the manager is null and when
        /// CreateEventDataCollector returns null.
        /// </summary>
        public CountryCodeAnalytics(IAnalyticEventManager analyticEventManager)
        {
            eventDataCollector = analyticEventManager?.CreateEventDataCollector(EventName) ??
                                 throw new ArgumentNullException(nameof(analyticEventManager));
        }

        /// <summary>
        /// A null server code is turned into an empty string before the compare. The compare
        /// ignores case: server "de" and selected "DE" count as equal, so nothing is recorded and
        /// the flag stays unchanged.
        /// </summary>
        public void SetCountryCodes(string serverCountryCode, string selectedCountryCode)
        {
            if (serverCountryCode == null)
            {
                serverCountryCode = "";
            }
            if (string.Equals(serverCountryCode, selectedCountryCode, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            eventDataCollector.WithParameterValue(PrefilledCountryCode, serverCountryCode);
            eventDataCollector.WithParameterValue(UserSelectedCountryCode, selectedCountryCode);
            isSomethingToSend = true;
        }

        public void Send()
        {
            if (!isSomethingToSend)
            {
                return;
            }

            // SendAsync is not awaited, so Send returns before the event is delivered, and
            // failures are not seen here.
            eventDataCollector.SendAsync();
        }
    }
}
