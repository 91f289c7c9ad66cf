using System.Collections.Generic;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.UI.FlashMessage
{
    /// <summary>
    /// Shows the flash messages: a component on a full-size object of the canvas above the screens.
    /// The first one made is <see cref="Instance"/>, where UIFlashMessage.Show puts messages. Shown
    /// messages are as wide as this object; at each Location they stack from that edge inwards, in
    /// the order shown. Hide fades a message out, then destroys it.
    /// </summary>
    public class FlashMessagesController : MonoBehaviourWithLog
    {
        private const float HideDuration = 0.3f;

        private readonly List<UIFlashMessage> messages = new List<UIFlashMessage>();

        public static FlashMessagesController Instance { get; private set; }

        public void Show(UIFlashMessage message)
        {
            if (!messages.Contains(message))
            {
                messages.Add(message);
            }
            message.StopAlphaAnimation();
            message.Alpha = 1f;
            message.Parent = transform;
            message.SetAsLastSibling();
            message.Active = true;
            LayoutMessages();
        }

        public void Hide(UIFlashMessage message)
        {
            if (!messages.Remove(message))
            {
                Destroy(message.gameObject);
                return;
            }
            LayoutMessages();
            message.SetAlphaAnimated(0f, HideDuration, () => Destroy(message.gameObject));
        }

        public void HideAllMessagesWithoutDelay()
        {
            foreach (UIFlashMessage message in messages)
            {
                message.Active = false;
                Destroy(message.gameObject);
            }
            messages.Clear();
        }

        protected virtual void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        protected virtual void LateUpdate()
        {
            LayoutMessages();
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Sizes the shown messages to this object's width and stacks them at their edges.
        /// </summary>
        protected virtual void LayoutMessages()
        {
            RectTransform rect = transform as RectTransform;
            Vector2 size = rect != null ? rect.rect.size : Vector2.zero;
            float top = 0f;
            float bottom = size.y;
            foreach (UIFlashMessage message in messages)
            {
                message.Width = size.x;
                message.SetPreferredHeight();
                message.Left = 0f;
                if (message.Location == FlashMessageLocation.Top)
                {
                    message.Top = top;
                    top = message.Bottom;
                }
                else
                {
                    message.Bottom = bottom;
                    bottom = message.Top;
                }
            }
        }
    }
}
