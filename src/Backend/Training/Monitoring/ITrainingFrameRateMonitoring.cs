/*
 * Checks the frame rate for each app frame against a route video, and sends results tagged with
 * the activity id and player name.
 */
using System;
using Sydenor.UI.Video;

namespace Sydenor.Backend.Training.Monitoring
{
    public interface ITrainingFrameRateMonitoring
    {
        bool VideoIsDownloaded { get; set; } 
        void Send(Guid activityId, string videoPlayerName);
        void CheckFrameRate(long appFrame, RouteVideo video);
    }
}
