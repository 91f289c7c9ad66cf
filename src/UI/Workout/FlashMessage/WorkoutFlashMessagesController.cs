using PeldaRia.UI.FlashMessage;
using UnityEngine;

namespace Sydenor.UI.Workout.FlashMessage
{
    /// <summary>
    /// Shows the workout screens' flash messages in a column at most MaxWidth wide, centred below
    /// the workout top bar. It never becomes FlashMessagesController.Instance: messages come to it
    /// through their Controller (see WorkoutFlashMessageFactory).
    /// </summary>
    public class WorkoutFlashMessagesController : FlashMessagesController
    {
        private const float MaxWidth = 640f;
        private const float TopOffset = 96f;
        private const float SideMargin = 16f;

        public new static WorkoutFlashMessagesController Instance { get; private set; }

        /// <summary>
        /// Places the column in the parent's present rectangle and lays the messages out in it.
        /// </summary>
        public void SetPositionAndLayout()
        {
            var rect = (RectTransform)transform;
            var parentWidth = rect.parent is RectTransform parent ? parent.rect.width : 0f;

            rect.anchorMin = new Vector2(0.5f, 0f);
            rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.sizeDelta = new Vector2(Mathf.Max(0f, Mathf.Min(MaxWidth, parentWidth - 2 * SideMargin)), -TopOffset);
            rect.anchoredPosition = new Vector2(0f, -TopOffset);

            LayoutMessages();
        }

        protected override void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
