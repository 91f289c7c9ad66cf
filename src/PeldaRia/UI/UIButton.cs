using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A clickable view: a Button on its own object (OnClick is its onClick), an icon image and a
    /// label placed side by side (the icon on the IconPosition side, Space apart) between LeftInset
    /// and RightInset, centred on the view. SetPreferredWidth sizes the button to its content
    /// within MinWidth and MaxWidth. The icon is shown only while it has a sprite.
    /// </summary>
    public class UIButton : UIView, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        private IconPosition iconPosition = IconPosition.Left;

        private float space;

        public Button ButtonComponent { get; private set; }

        public Button.ButtonClickedEvent OnClick => ButtonComponent.onClick;

        /// <summary>
        /// Raised when the button is selected (pointer press or navigation).
        /// </summary>
        public UnityEvent<BaseEventData> OnSelected { get; } = new UnityEvent<BaseEventData>();

        /// <summary>
        /// The button's background image.
        /// </summary>
        public Image ImageComponent => Background();

        public UIImage Image { get; private set; }

        public UILabel Label { get; private set; }

        public string Text
        {
            get => Label.Text;
            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public Sprite Icon
        {
            get => Image.Sprite;
            set
            {
                Image.Sprite = value;
                Image.Active = value != null;
                NeedsLayoutChildren = true;
            }
        }

        public IconPosition IconPosition
        {
            get => iconPosition;
            set
            {
                iconPosition = value;
                NeedsLayoutChildren = true;
            }
        }

        public bool Interactable
        {
            get => ButtonComponent.interactable;
            set => ButtonComponent.interactable = value;
        }

        public float LeftInset { get; set; }

        public float RightInset { get; set; }

        /// <summary>
        /// The gap between the icon and the label.
        /// </summary>
        public float Space
        {
            get => space;
            set
            {
                space = value;
                NeedsLayoutChildren = true;
            }
        }

        public float MinWidth { get; set; }

        public float MaxWidth { get; set; } = float.MaxValue;

        /// <summary>
        /// Sizes the label to its text and sets the width to the insets, icon, space and label,
        /// kept within MinWidth and MaxWidth.
        /// </summary>
        public virtual void SetPreferredWidth()
        {
            float content = LeftInset + IconWidth() + RightInset;
            Label.TrimSize(Mathf.Max(0f, MaxWidth - content));
            Width = Mathf.Max(MinWidth, Mathf.Min(MaxWidth, content + Label.Width));
            LayoutChildren();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            OnSelected.Invoke(eventData);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        protected override void Awake()
        {
            base.Awake();
            ButtonComponent = gameObject.AddComponent<Button>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Image = Create<UIImage>(transform, "icon");
            Image.RaycastTarget = false;
            Image.Active = false;
            Label = Create<UILabel>(transform, "label");
            Label.RaycastTarget = false;
            Label.Alignment = TextAnchor.MiddleCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float labelWidth = string.IsNullOrEmpty(Label.Text) ? 0f : Label.Width;
            float content = IconWidth() + labelWidth;
            float left = LeftInset + (Width - LeftInset - RightInset - content) / 2f;
            if (iconPosition == IconPosition.Left)
            {
                Image.Left = left;
                Label.Left = left + IconWidth();
            }
            else
            {
                Label.Left = left;
                Image.Left = left + labelWidth + (labelWidth > 0f ? space : 0f);
            }
            Image.CenterY = Height / 2f;
            Label.CenterY = Height / 2f;
        }

        // The icon's width and the space next to it, or nothing when no icon is shown.
        private float IconWidth()
        {
            return Image.Active ? Image.Width + (string.IsNullOrEmpty(Label.Text) ? 0f : space) : 0f;
        }
    }
}
