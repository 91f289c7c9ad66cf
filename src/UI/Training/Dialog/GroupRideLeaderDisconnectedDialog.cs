using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    /// <summary>
    /// Notice without buttons that the group ride leader lost the connection; the training screen
    /// closes it again.
    /// </summary>
    public class GroupRideLeaderDisconnectedDialog : TwoButtonDialog
    {
        private UILabel descriptionLabel;

        protected override void Initialize()
        {
            // Created before base.Initialize, which calls GetDialogSize that reads this label.
            descriptionLabel = LabelFactory.Create(transform, 12);
            descriptionLabel.name = nameof(descriptionLabel);
            descriptionLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedText");
            descriptionLabel.Color = Colors.White;

            base.Initialize();
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return null;
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return null;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("groupRideLeaderDisconnectedDialogTitle");
        }

        protected override Vector2 GetDialogSize()
        {
            descriptionLabel.TrimSize(348);

            // Title height plus the description and 15 below it.
            return new Vector2(368, DefaultTitleHeight + descriptionLabel.Height + 15);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            descriptionLabel.Top = dialogTitleLabel.Bottom;
            descriptionLabel.CenterX = dialogTitleLabel.CenterX;
        }
    }
}
