/*
 * Builds the workout search header, stacked top to bottom: a title, a close button to its left, a
 * rounded search box holding the input field, and a label with the result count. Value changes and
 * Enter presses in the input are passed to the settable SearchTextChanged and SearchEnterPressed
 * callbacks, which WorkoutListView connects to its controller. Layout places everything from the
 * 160-unit side inset downward, with fixed gaps between the elements.
 */
using System;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutSearchHeaderView : UIView
    {
        private const float SideInset = 160f;
        private const string CloseButtonIconPath = "Images/Workouts/Icons/icon-close";

        public UIIconButton CloseButton { get; private set; }
        public UIInputField SearchInput { get; private set; }

        public Action<string> SearchTextChanged { get; set; }
        public Action<bool> SearchEnterPressed { get; set; }

        private UILabel titleLabel;

        private UIView searchInputBackground;

        private UILabel resultsLabel;

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Text = I18n.Workout.Get("searchWorkout").ToUpper();
            titleLabel.Color = Colors.Workouts.White;

            CloseButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(CloseButtonIconPath));
            CloseButton.name = nameof(CloseButton);

            searchInputBackground = Create<UIView>(transform);
            searchInputBackground.name = nameof(searchInputBackground);
            searchInputBackground.BackgroundColor = Colors.Workouts.Surface;
            searchInputBackground.SetCornerRadius(16);

            SearchInput = InputFieldFactory.Workouts.Create(searchInputBackground.transform);
            SearchInput.name = nameof(SearchInput);
            SearchInput.PlaceholderText = I18n.Workout.Get("workoutNamePlaceholder");
            SearchInput.SetCornerRadius(8);
            // The lambdas read the callback properties when an event fires, so callbacks assigned
            // after Initialize still receive it.
            SearchInput.OnValueChanged.AddListener(s => { SearchTextChanged?.Invoke(s); });
            SearchInput.OnEnterPressed.AddListener(b => { SearchEnterPressed?.Invoke(b); });

            resultsLabel = LabelFactory.Create(transform, 56, Fonts.Workouts.BarlowCondensed500);
            resultsLabel.name = nameof(resultsLabel);
            resultsLabel.Color = Colors.Workouts.White;
            // Sets initial text so the label has a trimmed size before the first layout.
            SetResultsLabel(0);
        }

        public void SetResultsLabel(int results)
        {
            // Fills the count into the localized format, uppercases the result, and trims the
            // label to fit the new text.
            resultsLabel.Text = string.Format(I18n.Workout.Get("searchResultsFormat"), results).ToUpper();
            resultsLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize();
            // Left edge at the side inset, 80 units from the top.
            titleLabel.Layout(0, 0, 0, 0, SideInset, 80, 0, 0);

            // Centred 80 units from the left edge, vertically level with the title.
            CloseButton.CenterX = 80;
            CloseButton.CenterY = titleLabel.CenterY;

            // Fills the width between the insets and sits 48 below the title; Width 1920 gives a
            // 1600 by 120 box.
            searchInputBackground.Size = new Vector2(Width - SideInset * 2, 120);
            searchInputBackground.Position = new Vector2(titleLabel.Left, titleLabel.Bottom + 48);

            // Inset by 32 on every side inside the box: a 1600 by 120 box holds a 1536 by 56
            // input.
            SearchInput.Size = new Vector2(searchInputBackground.Width - 64,
                searchInputBackground.Height - 64);
            SearchInput.Position = new Vector2(32, 32);

            resultsLabel.Left = SideInset;
            resultsLabel.Top = searchInputBackground.Bottom + 80;
        }
    }
}
