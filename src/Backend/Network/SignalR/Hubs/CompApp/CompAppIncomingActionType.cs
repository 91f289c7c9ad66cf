/*
 * Names the actions that can arrive on the CompApp hub. They cover starting a session, controlling
 * a running training, adjusting power, laps and position, the summary, the camera mode, the GUI
 * toggle and dialog handling.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public enum CompAppIncomingActionType
    {
        StartRace,
        StartGroupRide,
        StartTraining,
        StartTimeTrial,
        StartWorkout,

        
        /// <summary>
        /// Members take implicit ordinals from 0 in declaration order, so inserting a member shifts
        /// every value after it.
        /// </summary>
        Start,
        EndWarmup,
        EndCooldown,
        Resume,
        Pause,
        Stop,
        SkipInterval,

        IncreasePower,
        DecreasePower,
        ResetPower,
        
        CreateLap,
        ChangePosition,
        
        CloseSummary,

        SetCameraModeAutoPanorama,
        SetCameraModeRearView,
        SetCameraModeFrontView,
        
        ToggleGui,
        
        DialogAction
    }
}
