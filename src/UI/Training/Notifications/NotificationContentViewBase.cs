using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Notifications
{
    /// <summary>
    /// Content of a training notification: an image on the left and texts beside it, within
    /// MaxWidth; TrainingNotificationView sizes itself by GetParentPreferredSize.
    /// </summary>
    public abstract class NotificationContentViewBase : UIView
    {
        protected const float Inset = 12f;

        protected const float MaxImageSize = 48f;

        /// <summary>
        /// Height of the view with one line of text; the image is full size from it on.
        /// </summary>
        protected float MinHeight { get; set; } = 72f;

        public virtual float MaxWidth { get; set; } = 400f;

        /// <summary>
        /// Widest a text may be: the width left beside the image.
        /// </summary>
        protected virtual float MaxTextWidth => MaxWidth - MaxImageSize - 3 * Inset;

        public abstract void Set(INotificationData data);

        /// <summary>
        /// Sizes the texts to their content.
        /// </summary>
        public abstract void SetPreferredSizes();

        public abstract Vector2 GetParentPreferredSize();

        /// <summary>
        /// Sizes the label to its text, wrapped at the text width left after usedWidth.
        /// </summary>
        protected void SetPreferredSize(UILabel label, float usedWidth)
        {
            label.TrimSize(MaxTextWidth - usedWidth);
        }
    }
}
