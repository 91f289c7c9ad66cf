/*
 * Lays out a headline label with a vertical stack of buttons under it, 48 units below the headline
 * and 16 units between buttons. CreateButton adds each button to the list, SetHeadline sizes the
 * label and flags a relayout, and SetPreferredSize derives the group size from those same
 * spacings, so LayoutChildren and SetPreferredSize must stay in step.
 */
namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenButtonGroupView : PeldaRia.UI.UIView
    {
        private const float HeadlineSpacing = 48f;
        private const float ButtonSpacing = 16f;

        public System.Collections.Generic.IReadOnlyList<AvatarSetupMainScreenButton> Buttons
        {
            get
            {
                return buttons;
            }
        }

        private PeldaRia.UI.UILabel headline;
        private System.Collections.Generic.List<AvatarSetupMainScreenButton> buttons = new System.Collections.Generic.List<AvatarSetupMainScreenButton>();

        protected override void Initialize()
        {
            base.Initialize();
            // The headline exists only after Initialize, so SetHeadline and the size methods need
            // Initialize to have run first.
            headline = Sydenor.UI.Factories.LabelFactory.Create(base.transform, 56, Fonts.Workouts.BarlowCondensed500);
            headline.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;
            headline.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;
            headline.Alignment = UnityEngine.TextAnchor.UpperLeft;
        }

        public void SetHeadline(string headlineText)
        {
            headline.Text = headlineText;
            headline.TrimSize();
            // The label height may have changed, so the buttons below it must be moved on the next
            // layout pass.
            NeedsLayoutChildren = true;
        }

        public AvatarSetupMainScreenButton CreateButton(System.Action<AvatarSetupMainScreenController.SelectorType, AvatarSetupMainScreenButton> action, AvatarSetupMainScreenController.SelectorType selectorType, string partTypeName)
        {
            AvatarSetupMainScreenButton button = PeldaRia.UI.UIRect.Create<AvatarSetupMainScreenButton>(base.transform, "button " + partTypeName);
            button.SetType(action, selectorType, partTypeName);
            buttons.Add(button);
            return button;
        }

        public void SetPreferredSize()
        {
            // The size assumes every button is as wide and tall as the first one.
            if (buttons.Count > 0)
            {
                // For example, a 60-high headline and three 100-high buttons give 60 + 48 + 3 *
                // 116 - 16 = 440; the last gap is taken off because nothing follows the last
                // button.
                Size = new UnityEngine.Vector2((float) buttons[0].Width, headline.Height + 48f + (float) buttons.Count * (buttons[0].Height + 16f) - 16f);
                return;
            }
            // With no buttons, the group is just the headline plus the gap below it.
            Size = new UnityEngine.Vector2(headline.Width, headline.Height + 48f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            headline.Position = UnityEngine.Vector2.zero;
            for (int i = 0; i < buttons.Count; i++)
            {
                AvatarSetupMainScreenButton button = buttons[i];
                // For button 2 of height 100 under a 60-high headline, Top = 60 + 48 + 2 * 116 =
                // 340. Each button is stretched to the group width.
                button.Top = headline.Height + 48f + i * (button.Height + 16f);
                button.Width = Width;
            }
        }
    }
}
