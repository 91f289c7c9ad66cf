/*
 * Shows a section title inside a rounded, transparent holder view. The holder carries a
 * Selectable, so the title can take navigation focus. Set fills the label, sizes the holder to it
 * and places the holder at the given offsets.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsListSectionHeaderView : UIRect
    {
        public Selectable SelectableComponent { get; private set; }
        public UIView NavigationHolderView { get; private set; }
        public UILabel Label { get; private set; }
        
        private const int Spacing = 48;

        protected override void Initialize()
        {
            base.Initialize();
            
            NavigationHolderView = UIRect.Create<UIView>(transform);
            
            Label = LabelFactory.Create(NavigationHolderView.transform, null, 56, Fonts.Workouts.BarlowCondensed500);
            Label.Color = Colors.Workouts.White;
            
            NavigationHolderView.BackgroundColor = Colors.Clear;
            NavigationHolderView.SetCornerRadius(16f);
            SelectableComponent = NavigationHolderView.AddComponent<Selectable>();
        }

        public void Set(string title, float titleVerticalOffset, float titleHorizontalOffset)
        {
            Label.Text = title;
            Label.TrimSize();
            // The label gets 10 extra units of width after trimming to its text.
            Label.Width += 10;
            // The height is the label height plus 48 above and below. For example, a label 60 high
            // gives 156.
            Height = Label.Height + Spacing * 2;

            NavigationHolderView.Size = Label.Size;
            // The offsets position the holder only; they are not added to the Height computed
            // above.
            NavigationHolderView.Left = titleHorizontalOffset;
            NavigationHolderView.Top = titleVerticalOffset;
        }
    }
}
