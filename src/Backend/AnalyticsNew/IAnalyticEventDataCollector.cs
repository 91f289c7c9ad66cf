namespace Sydenor.Backend.AnalyticsNew
{
    using System.Threading.Tasks;

    /// <summary>
    /// Interface representing analytic event collector.
    /// </summary>
    public interface IAnalyticEventDataCollector : IAnalyticEventBuilder
    {
        /// <summary>
        /// Selects whether the parameters are cleared after SendAsync.
        /// </summary>
        IAnalyticEventBuilder WithClearAfterSent(bool clear);

        Task SendAsync();
    }
}
