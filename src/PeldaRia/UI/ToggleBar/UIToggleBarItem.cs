using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// One segment of a UIToggleBar: a Background that fills it and a Foreground over it that shows
    /// while the segment is the selected one. A click (a Button on its own object) raises
    /// OnItemClicked.
    /// </summary>
    public class UIToggleBarItem : UIView
    {
        private bool selected;

        public new UIView Background { get; private set; }

        public UIView Foreground { get; private set; }

        public Button ButtonComponent { get; private set; }

        public UnityEvent<UIToggleBarItem> OnItemClicked { get; } = new UnityEvent<UIToggleBarItem>();

        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                Foreground.Hidden = !value;
            }
        }

        /// <summary>
        /// The width the item's content asks for, without the bar's insets.
        /// </summary>
        public virtual float PreferredContentWidth => 0f;

        protected override void Awake()
        {
            base.Awake();
            ButtonComponent = gameObject.AddComponent<Button>();
            ButtonComponent.onClick.AddListener(() => OnItemClicked.Invoke(this));
        }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Color.clear;
            Background = Create<UIView>(transform, "background");
            Background.RaycastTarget = false;
            Foreground = Create<UIView>(transform, "foreground");
            Foreground.RaycastTarget = false;
            Foreground.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Background.Size = Size;
            Background.Position = Vector2.zero;
            Foreground.Size = Size;
            Foreground.Position = Vector2.zero;
        }
    }
}
