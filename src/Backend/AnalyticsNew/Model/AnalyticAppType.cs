namespace Sydenor.Backend.AnalyticsNew.Model
{
    /// <summary>
    /// Application types.
    /// </summary>
    public enum AnalyticAppType
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown,
        /// <summary>
        /// Ios.
        /// </summary>
        Ios,
        /// <summary>
        /// Tvos.
        /// </summary>
        Tvos,
        /// <summary>
        /// Osx.
        /// </summary>
        Osx,
        /// <summary>
        /// Android.
        /// </summary>
        Android,
        /// <summary>
        /// Desktop.
        /// </summary>
        Desktop
    }
}
