/*
 * Builds a red error flash message at the top of the screen, parented to the workouts flash
 * message controller when one exists and left inactive for the caller to show.
 */
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;

namespace Sydenor.UI.Workout.FlashMessage
{
    /// <summary>
    /// Makes flash messages in the workouts style, shown by the WorkoutFlashMessagesController and
    /// not shown until Show.
    /// </summary>
    public static class WorkoutFlashMessageFactory
    {
        private const float DefaultTimeout = 6f;

        public static UIFlashMessage CreateError(string text)
        {
            var controller = WorkoutFlashMessagesController.Instance;
            // With no controller instance, null is passed both as the parent and as the message's
            // Controller.
            var message = UIRect.Create<UIFlashMessage>(controller != null ? controller.transform : null);
            message.Active = false;
            message.Controller = controller;
            message.Type = FlashMessageType.Error;
            message.Location = FlashMessageLocation.Top;
            message.Timeout = DefaultTimeout;
            message.Text = text;

            message.BackgroundColor = Colors.Workouts.ImperialRed;
            message.MessageLabel.Color = Colors.White;
            message.HideButton.Label.Color = Colors.White;
            message.HideButton.Image.Color = Colors.White;
            // float.MaxValue asks for the largest corner radius there is on the hide button, while
            // the message itself keeps 16.
            message.HideButton.SetCornerRadius(float.MaxValue);
            message.SetCornerRadius(16f);
            return message;
        }
    }
}
