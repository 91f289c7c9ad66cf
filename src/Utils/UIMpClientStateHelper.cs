/*
 * Turns multiplayer client states into user-facing text and two yes/no flags. The four refusal and
 * disconnect states get localized messages from I18n.Other, and every other state falls back to
 * its enum name. Both flag methods return true for exactly those same four states, so a new state
 * that needs a message must be added to all three switches to keep them consistent.
 */
namespace Sydenor.Utils
{
    public static class UIMpClientStateHelper
    {
        public static string UIMessageString(MPCommon.ClientState state)
        {
            switch (state)
            {
                case MPCommon.ClientState.ServerRefusedRiderAlreadyConnected:
                    return I18n.Other.Get("netUserAlreadyConnected");

                case MPCommon.ClientState.ServerRefusedOldClient:
                    return I18n.Other.Get("netVersionNotSupported");

                case MPCommon.ClientState.Banned:
                    return I18n.Other.Get("netUserBannedInRoom");

                case MPCommon.ClientState.DisconnectedByNetwork:
                    return I18n.Other.Get("netMultiplayerConnectionFail");

                default:
                    // Unhandled states show the raw enum member name, which is not localized.
                    return state.ToString();
            }
        }

        public static bool ShouldLogStateChange(MPCommon.ClientState state)
        {
            switch (state)
            {
                case MPCommon.ClientState.ServerRefusedRiderAlreadyConnected:
                case MPCommon.ClientState.ServerRefusedOldClient:
                case MPCommon.ClientState.Banned:
                case MPCommon.ClientState.DisconnectedByNetwork:
                    return true;

                default:
                    return false;
            }
        }

        public static bool ShouldShowFlashMessage(MPCommon.ClientState state)
        {
            switch (state)
            {
                case MPCommon.ClientState.ServerRefusedRiderAlreadyConnected:
                case MPCommon.ClientState.ServerRefusedOldClient:
                case MPCommon.ClientState.Banned:
                case MPCommon.ClientState.DisconnectedByNetwork:
                    return true;

                default:
                    return false;
            }
        }
    }
}
