/*
 * Builds flash message views of a given type, place and timeout, all through the private generic
 * Create. That method parents each message under the flash messages controller, keeps it inactive
 * and styles it with SetStyle, which reads the message's Type. Error, warning and action messages
 * reuse the plain Create. The update message comes from the generic Create with no text and gets
 * its content from its own Set.
 */
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.Backend.Updater;
using Sydenor.UI.Update;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes flash messages, coloured by their type (info blue, warning yellow, error orange), under
    /// the flash messages controller and not shown until Show.
    /// </summary>
    public static class FlashMessageFactory
    {
        /// <summary>
        /// Timeout used when a caller passes none; action and update messages pass 0 instead.
        /// </summary>
        private const float DefaultTimeout = 6f;

        public static UIFlashMessage Create(string text, FlashMessageType type = FlashMessageType.Info, FlashMessageLocation location = FlashMessageLocation.Top, float timeout = DefaultTimeout)
        {
            return Create<UIFlashMessage>(text, type, location, timeout);
        }

        public static UIFlashMessage CreateError(string text, FlashMessageLocation location = FlashMessageLocation.Top, float timeout = DefaultTimeout)
        {
            return Create(text, FlashMessageType.Error, location, timeout);
        }

        public static UIFlashMessage CreateWarning(string text, FlashMessageLocation location = FlashMessageLocation.Top, float timeout = DefaultTimeout)
        {
            return Create(text, FlashMessageType.Warning, location, timeout);
        }

        /// <summary>
        /// A message whose button shows buttonText and runs action before hiding it; with no timeout
        /// it stays until then.
        /// </summary>
        public static UIFlashMessage CreateActionMessage(string text, string buttonText, UnityAction action, FlashMessageLocation location = FlashMessageLocation.Top, float timeout = 0f)
        {
            // The message's hide button is reused as the action button, so the action runs through
            // the same button that hides the message.
            UIFlashMessage message = Create(text, FlashMessageType.Info, location, timeout);
            UIButton button = message.HideButton;
            button.Text = buttonText;
            button.OnClick.AddListener(action);
            button.LeftInset = 12f;
            button.RightInset = 12f;
            button.SetPreferredWidth();
            // The label's right inset reserves room for the button: with a 96-wide button it
            // becomes 16 + 96 + 8 = 120, so the text never runs under the button.
            Insets insets = message.MessageLabelInsets;
            insets.right = 16f + button.Width + 8f;
            message.MessageLabelInsets = insets;
            return message;
        }

        /// <summary>
        /// The message that offers the update to info's version; its update button runs
        /// showUpdateScreen.
        /// </summary>
        public static UpdaterFlashMessage CreateUpdateAvailableMessage(UnityAction showUpdateScreen, VersionUpdateInfo info)
        {
            // Text is null so Create leaves the text untouched; Set then fills the message from
            // the callback and the latest version.
            UpdaterFlashMessage message = Create<UpdaterFlashMessage>(null, FlashMessageType.Info, FlashMessageLocation.Top, 0f);
            message.Set(showUpdateScreen, info.LatestVersion);
            return message;
        }

        /// <summary>
        /// Colours the message and its texts for its Type.
        /// </summary>
        public static void SetStyle(UIFlashMessage message)
        {
            switch (message.Type)
            {
                case FlashMessageType.Error:
                    message.BackgroundColor = Colors.Orange;
                    break;
                case FlashMessageType.Warning:
                    message.BackgroundColor = Colors.Yellow;
                    break;
                default:
                    message.BackgroundColor = Colors.Blue;
                    break;
            }
            // Black text only on the yellow warning background; white on orange and blue.
            Color textColor = message.Type == FlashMessageType.Warning ? Colors.Black : Colors.White;
            message.MessageLabel.Font = Fonts.GetFont(Fonts.RegularSize);
            message.MessageLabel.FontSize = Fonts.RegularSize;
            message.MessageLabel.Color = textColor;
            message.HideButton.Label.Font = Fonts.GetFont(Fonts.SmallSize);
            message.HideButton.Label.FontSize = Fonts.SmallSize;
            message.HideButton.Label.Color = textColor;
            message.HideButton.Image.Color = textColor;
            // The largest radius rounds the button's ends fully, while the message body keeps an
            // 8-unit radius.
            message.HideButton.SetCornerRadius(float.MaxValue);
            message.SetCornerRadius(8f);
        }

        private static T Create<T>(string text, FlashMessageType type, FlashMessageLocation location, float timeout) where T : UIFlashMessage
        {
            FlashMessagesController controller = FlashMessagesController.Instance;
            // With no controller instance the message is made with a null parent.
            T message = UIRect.Create<T>(controller != null ? controller.transform : null);
            // Kept inactive so the message only appears when it is shown.
            message.Active = false;
            message.Type = type;
            message.Location = location;
            message.Timeout = timeout;
            // A null text leaves the view's own text as it is.
            if (text != null)
            {
                message.Text = text;
            }
            // Styling comes last because SetStyle reads the Type set just above.
            SetStyle(message);
            return message;
        }
    }
}
