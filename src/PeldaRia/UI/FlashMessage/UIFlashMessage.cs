using UnityEngine;

namespace PeldaRia.UI.FlashMessage
{
    /// <summary>
    /// A short message shown over the screens at an edge of the UI (Location) by
    /// <see cref="FlashMessagesController"/>: a text and a button that hides it. Show puts it on;
    /// it hides itself Timeout seconds (of real time) after it was shown, or never when Timeout is
    /// not positive. A hidden message is destroyed. Its width is the controller's; its height fits
    /// the text within MessageLabelInsets (the right inset leaves room for the hide button).
    /// </summary>
    public class UIFlashMessage : UIView
    {
        private const float ButtonSize = 32f;

        private const float MinHeight = 48f;

        private float shownFor;

        public UILabel MessageLabel { get; private set; }

        public UIButton HideButton { get; private set; }

        public Insets MessageLabelInsets { get; set; } = new Insets(16f, 12f, 16f + ButtonSize + 8f, 12f);

        public string Text
        {
            get => MessageLabel.Text;
            set
            {
                MessageLabel.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public FlashMessageType Type { get; set; }

        /// <summary>
        /// The controller that shows and hides it; null means FlashMessagesController.Instance.
        /// </summary>
        public FlashMessagesController Controller { get; set; }

        public FlashMessageLocation Location { get; set; }

        /// <summary>
        /// Seconds the message stays shown; 0 keeps it until it is hidden.
        /// </summary>
        public float Timeout { get; set; }

        /// <summary>
        /// True from Show until Hide.
        /// </summary>
        public bool Shown { get; private set; }

        public void Show()
        {
            FlashMessagesController controller = Controller != null ? Controller : FlashMessagesController.Instance;
            if (controller == null)
            {
                log.Warn("No flash messages controller to show the message: " + Text);
                return;
            }
            shownFor = 0f;
            Shown = true;
            controller.Show(this);
        }

        public void Hide()
        {
            Shown = false;
            FlashMessagesController controller = Controller != null ? Controller : FlashMessagesController.Instance;
            if (controller != null)
            {
                controller.Hide(this);
            }
            else if (!IsDestroyed())
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Sets the height that fits the text in width.
        /// </summary>
        public void SetPreferredHeight()
        {
            Insets insets = MessageLabelInsets;
            MessageLabel.TrimSize(Mathf.Max(0f, Width - insets.leftRight));
            Height = Mathf.Max(MinHeight, MessageLabel.Height + insets.topBottom);
        }

        protected override void Initialize()
        {
            base.Initialize();
            MessageLabel = Create<UILabel>(transform, "MessageLabel");
            MessageLabel.EnableWordWrapping = true;
            HideButton = Create<UIButton>(transform, "HideButton");
            HideButton.Size = new Vector2(ButtonSize, ButtonSize);
            HideButton.OnClick.AddListener(Hide);
        }

        protected override void Update()
        {
            base.Update();
            if (!Shown || Timeout <= 0f)
            {
                return;
            }
            shownFor += Time.unscaledDeltaTime;
            if (shownFor >= Timeout)
            {
                Hide();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Insets insets = MessageLabelInsets;
            MessageLabel.Position = new Vector2(insets.left, insets.top);
            HideButton.Right = Width - 16f;
            HideButton.CenterY = Height / 2f;
        }
    }
}
