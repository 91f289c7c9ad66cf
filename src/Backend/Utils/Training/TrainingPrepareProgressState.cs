/*
 * Enumerates stages of preparing a training session, from subscription check to event data
 * loading.
 */
using UnityEngine;

namespace Sydenor.Backend.Utils.Training {
    public enum TrainingPrepareProgressState {
        /// <summary>
        /// Values count up from zero in declared order.
        /// </summary>
        SubscriptionCheck,
        DownloadRouteData,
        DownloadArData,
        LoadingARFile,
        LoadingPanoramas,
        LoadingModels,
        SettingMultiplayer,
        LoadingVirtualPartners,
        LoadingSplitResults,
        LoadingEventData
    }
}
