using UnityEngine;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// A toggle bar segment showing a text, centred over its background and foreground.
    /// </summary>
    public class UIToggleBarTextItem : UIToggleBarItem
    {
        public UILabel Label { get; private set; }

        public override float PreferredContentWidth => Label.GetTrimmedSize().x;

        protected override void Initialize()
        {
            base.Initialize();
            Label = Create<UILabel>(transform, "label");
            Label.RaycastTarget = false;
            Label.Alignment = TextAnchor.MiddleCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Label.Size = Size;
            Label.Position = Vector2.zero;
        }
    }
}
