namespace Sydenor.Backend.Common.Misc.Analytics
{
    using Sydenor.Backend.AnalyticsNew;

    /// <summary>
    /// Analytics for Country code change
    /// </summary>
    public interface ICountryCodeAnalytics
    {
        /// <summary>
        /// Stores the country code from the server and the one the user selected; Send then reports
        /// them.
        /// </summary>
        void SetCountryCodes(string serverCountryCode, string selectedCountryCode);

        void Send();
    }
}
