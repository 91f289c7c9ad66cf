/*
 * Sends network monitoring results tagged with an activity id.
 */
using System;

namespace Sydenor.Backend.Training.Monitoring
{
    public interface ITrainingNetworkMonitoring
    {
        void Send(Guid activityId);
    }
}
