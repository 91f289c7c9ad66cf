/*
 * Adapts the about screen for the TV build. It uses the desktop title view, and when a
 * deactivate-account background exists it adds a bold title label whose text the button shows as
 * the public deactivation URL. Layout stacks the label and the button in the middle of that
 * background.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class AboutScreenAppleTv : AboutScreenBase
    {
        private UILabel deleteAccountTitleLabel;

        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewDesktop>(transform);
        }

        protected override void CreateDeactivateAccountLinkLabel()
        {
            if (deactivateAccountBackground == null)
            {
                return;
            }

            deleteAccountTitleLabel = Factories.LabelFactory.Create(deactivateAccountBackground.transform, 16, Fonts.WorkSansBold);
            deleteAccountTitleLabel.name = "deleteAccountTitleLabel";
            deleteAccountTitleLabel.Color = Colors.White;
            deleteAccountTitleLabel.Text = I18n.Other.Get("aboutDeactivateAccountTvOSLabel");
            deleteAccountTitleLabel.TrimSize();

            deactivateAccountButton.FontSize = 16;
            deactivateAccountButton.Text = controller.DeactivateAccountPublicUrl.AbsoluteUri;
        }

        protected override void LayoutChildren()
        {
            // The label is only created when the background exists, so layout needs the same null
            // check before it touches the label.
            base.LayoutChildren();
            if (deactivateAccountBackground == null)
            {
                return;
            }

            deleteAccountTitleLabel.CenterX = deactivateAccountBackground.Width / 2;
            // This centres the label, the 5-unit gap and the button as one block. For example,
            // with a background of 100, a label of 20 and a button of 25, Top is (100-20-25-5)/2 =
            // 25, the label ends at 45 and the button starts at 50.
            deleteAccountTitleLabel.Top = (deactivateAccountBackground.Height - deleteAccountTitleLabel.Height - deactivateAccountButton.Height - 5) / 2;

            deactivateAccountButton.Top = deleteAccountTitleLabel.Bottom + 5;
        }
    }
}
