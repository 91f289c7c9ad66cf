/*
 * A dialog with one orange quit button as its main action. The right-button factory returns null.
 * The title is chosen from the current sport profile, with separate texts for cycling and running.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorNoRiderDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Other.Get("menuQuit"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return null;
        }

        protected override string GetDialogTitle()
        {
            switch (EnvironmentSettings.SportProfile)
            {
                case SportProfile.Cycling:
                    return I18n.Training.Get("spectatorNoRiderDialogTitle");

                case SportProfile.Running:
                    return I18n.Training.Get("spectatorNoRunnerDialogTitle");

                // Any profile other than Cycling or Running throws when the title is requested.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
