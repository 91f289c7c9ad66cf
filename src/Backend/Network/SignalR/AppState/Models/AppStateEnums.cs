/*
 * Enums for the app state model. Each one is tagged with CamelCaseEnumConverter, so
 * Newtonsoft.Json reads and writes its members through that converter rather than its default
 * handling.
 */
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppStateType
    {
        Ride,
        NoRide
    }

    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppRideCameraMode
    {
        Front,
        AutoPanorama,
        Rear
    }
    
    /// <summary>
    /// None comes before the four TrainingState names, so each ordinal here is one higher than the
    /// matching TrainingState value.
    /// </summary>
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppStateTrainingState
    {
        None,
        Prepared,
        Running,
        Paused,
        Finished
    }
}
