/*
 * Flash message that announces an available update, with an update button placed to the left of
 * the close button. Set supplies the message text and the action the update button runs.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using UnityEngine;
using UnityEngine.Events;

//vim: tabstop=4 noexpandtab

namespace Sydenor.UI.Update
{
	public class UpdaterFlashMessage : UIFlashMessage
	{
        private const float ButtonSpace = 10f;
        public UIButton ActionButton { get; private set; }
        private UnityAction updateButtonAction;

        protected override void Initialize()
        {
            base.Initialize();

            HideButton.Text = I18n.General.Get("closeButton");

            // Clicking the action button always hides the message; Set adds the actual update
            // action as a second listener.
            ActionButton = UIRect.Create<UIButton>(transform, "ActionButton");
            ActionButton.Label.Text = I18n.General.Get("updateButton");
            ActionButton.SetPreferredWidth();
            ActionButton.Height = HideButton.Height;
            ActionButton.OnClick.AddListener(Hide);
            ActionButton.AddComponent<MouseOverPointer>();

            // Widens the message label's right inset by the button width plus the 10-unit gap, so
            // the text does not run under the action button.
            var insets = MessageLabelInsets;
            insets.right += ActionButton.Width + ButtonSpace;

            MessageLabelInsets = insets;
        }

        /// <summary>
        /// The text is the localized message followed by the version in parentheses. The previous
        /// action listener is removed before the new one is added, so a second Set replaces the
        /// action instead of stacking it, and the Hide listener stays.
        /// </summary>
        public void Set(UnityAction action, string version)
        {
            Text = I18n.General.Get("updateAvailableMessage") + $" ({version})";

            if (updateButtonAction != null)
            {
                ActionButton.OnClick.RemoveListener(updateButtonAction);
            }
            
            ActionButton.OnClick.AddListener(action);

            updateButtonAction = action;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Puts the action button 10 units left of the hide button, centred vertically on it.
            ActionButton.Right = HideButton.Left - ButtonSpace;
            ActionButton.CenterY = HideButton.CenterY;
        }
	}
}
