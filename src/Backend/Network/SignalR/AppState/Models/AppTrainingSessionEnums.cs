/*
 * Session type and phase enums for the app state model. Both are routed through
 * CamelCaseEnumConverter whenever Newtonsoft.Json serializes or deserializes them, so their JSON
 * form comes from that converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppTrainingSessionType
    {
        Training,
        TimeTrial,
        Workout,
        Race,
        GroupRide,
        WatchMode
    }

    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppTrainingSessionPhaseType
    {
        Loading,
        Warmup,
        Countdown,
        Active,
        Cooldown,
        Summary
    }
}
