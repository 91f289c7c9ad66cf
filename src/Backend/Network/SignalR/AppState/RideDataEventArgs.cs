/*
 * Event arguments that carry one ride-data payload to handlers of the ride-data event.
 */
using System;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public class RideDataEventArgs : EventArgs
    {
        public RideDataEventArgs(AppTrainingData rideData)
        {
            RideData = rideData;
        }

        public AppTrainingData RideData { get; }
    }
}
