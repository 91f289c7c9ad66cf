/*
 * Decides whether a new app state differs enough from the current one to count as a change. Any
 * null argument, including two nulls, or differing runtime types compare as unequal. Session
 * states compare only the listed fields, so Summary, ConnectedSensors and Countdown never count as
 * a difference.
 */
namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public static class AppStateDataHelper
    {
        public static bool StateEquals(AppStateData obj1, AppStateData obj2)
        {
            if (obj1 == null || obj2 == null || obj1.GetType() != obj2.GetType())
            {
                return false;
            }

            // Both objects are known to share a runtime type here, so a session object is only
            // ever compared with another session object.
            if (obj1 is AppTrainingSessionData sessionData1 && obj2 is AppTrainingSessionData sessionData2)
            {
                return StateEquals(sessionData1, sessionData2);
            }
            
            return obj1.State == obj2.State;
        }

        public static bool StateEquals(AppTrainingSessionData obj1, AppTrainingSessionData obj2)
        {
            if (obj1 == null || obj2 == null || obj1.GetType() != obj2.GetType())
            {
                return false;
            }

            return obj1.State == obj2.State
                && obj1.Type == obj2.Type
                && obj1.Phase == obj2.Phase
                && obj1.ItemId == obj2.ItemId
                && obj1.RouteId == obj2.RouteId
                && obj1.TrainingState == obj2.TrainingState
                && obj1.Dialog == obj2.Dialog
                && obj1.GuiVisible == obj2.GuiVisible
                && obj1.AppRideCameraMode == obj2.AppRideCameraMode;
        }
    }
}
