using System;
using Sydenor.Backend.Activity;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// One activity as the activity screens show it, whichever activity record it comes from.
    /// </summary>
    public interface IActivityDataViewModel
    {
        IActivityData ActivityData { get; }

        ActivitySendState SendState { get; }

        string ServerId { get; }

        Guid LocalId { get; }

        string Title { get; }

        string SportType { get; }

        ActivityFtpTestResult FtpTestResult { get; }

        int? RouteId { get; }

        DateTime StartTimeUtc { get; }

        double ElapsedTimeInSeconds { get; }

        double TraveledDistanceInMetres { get; }
    }
}
