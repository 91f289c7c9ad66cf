/*
 * App state for an active training session, serialized for the companion app. A new instance
 * starts in the Ride state with the GUI visible, the front camera selected and Countdown set to
 * -1. The nested enums and the dialog action payload use the camel-case enum converter for their
 * JSON form. Clone is the way to get an independent copy that can be edited and then compared with
 * the original.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionData : AppStateData
    {
        public AppTrainingSessionData()
        {
            State = AppStateType.Ride;
            GuiVisible = true;
            AppRideCameraMode = AppRideCameraMode.Front;
        }

        /// <summary>
        /// Serialized through the camel-case converter, so its values go out in camel case.
        /// </summary>
        [JsonConverter(typeof(CamelCaseEnumConverter))]
        public enum DialogActionType
        {
            Default,
            Cancel
        }

        [JsonConverter(typeof(CamelCaseEnumConverter))]
        public enum DialogType
        {
            None,
            ResumeOrRestartJustRide,
        }
        
        /// <summary>
        /// Incoming payload that pairs a dialog with the action chosen for it.
        /// </summary>
        public class CompAppDialogActionData
        {
            [JsonProperty("dialog")]
            public DialogType Dialog { get; set; }
            [JsonProperty("type")]
            public DialogActionType Type { get; set; }
        }

        [JsonProperty("type")]
        public AppTrainingSessionType Type { get; set; }

        [JsonProperty("phase")]
        public AppTrainingSessionPhaseType Phase { get; set; }

        [JsonProperty("itemId")]
        public int ItemId { get; set; }

        [JsonProperty("routeId")]
        public int RouteId { get; set; }

        [JsonProperty("dialog")]
        public DialogType Dialog { get; set; }

        [JsonProperty("trainingState")]
        public AppStateTrainingState TrainingState { get; set; }

        /// <summary>
        /// Left null outside the Summary phase; the provider clears it whenever it enters any other
        /// phase.
        /// </summary>
        [JsonProperty("summary")]
        public AppTrainingSessionSummaryData Summary { get; set; }

        [JsonProperty("appRideCameraMode")]
        public AppRideCameraMode AppRideCameraMode { get; set; }

        [JsonProperty("guiVisible")]
        public bool GuiVisible { get; set; }

        /// <summary>
        /// The same four sensors are always listed as connected by default, whatever is actually
        /// attached. JSON read into it, as Clone does, replaces the list.
        /// </summary>
        [JsonProperty("connectedSensors", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> ConnectedSensors { get; set; } = new List<string>()
        {
            "speed",
            "heartRate",
            "power",
            "cadence",
        };

        /// <summary>
        /// -1 means no countdown is running. Otherwise it holds the time left in milliseconds, as
        /// set by the provider.
        /// </summary>
        [JsonProperty("countdown")]
        public int Countdown { get; set; } = -1;

        /// <summary>
        /// Round-trips through JSON so the copy shares no references with the original, including
        /// the nested summary and the list.
        /// </summary>
        public AppTrainingSessionData Clone()
        {
            var json = SignalRJson.ToJson(this);
            return SignalRJson.FromString<AppTrainingSessionData>(json);
        }
    }
}
