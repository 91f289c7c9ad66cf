/*
 * Shows one route's name, length and climb in the user's units, or, for a null route, an empty
 * tile whose opacity falls with its index. Set switches between the two looks and the hover
 * response; LayoutChildren puts the name at the top and length and climb side by side at the
 * bottom. RoutesListView reuses cards across rows, so Set runs again with each new route.
 */
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    /// <summary>
    /// Small card of one route: its name, length and climb. A null route turns the card into an
    /// empty placeholder tile that fades with its index.
    /// </summary>
    public class RouteCard : UICard
    {
        public const float CardWidth = 364;
        public const float CardHeight = 176;

        public override Color BackgroundBorderColor => Colors.Workouts.White24;
        public override Color ForegroundBorderColor => Colors.Workouts.White16;
        public override float BorderThickness => 1f;

        private UILabel nameLabel;
        private UILabel lengthLabel;
        private UILabel climbLabel;

        public bool IsPlaceholder { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            // A default size; RoutesListView later sets Width to fit its column count.
            Size = new Vector2(CardWidth, CardHeight);

            nameLabel = LabelFactory.Create(foreground.transform, fontSize: 24, font: Fonts.Workouts.BarlowCondensed500);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            // The name wraps inside its 60 high box and is cut off past that rather than growing
            // the card.
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            nameLabel.Color = Colors.Workouts.White;

            lengthLabel = LabelFactory.Create(foreground.transform, fontSize: 16, font: Fonts.Workouts.Roboto700);
            lengthLabel.name = nameof(lengthLabel);
            lengthLabel.Color = Colors.Workouts.White;

            climbLabel = LabelFactory.Create(foreground.transform, fontSize: 16, font: Fonts.Workouts.Roboto700);
            climbLabel.name = nameof(climbLabel);
            climbLabel.Color = Colors.Workouts.White;
        }

        public void Set(RouteInfoData route, int index, UnitSystem unitSystem)
        {
            IsPlaceholder = route == null;
            if (IsPlaceholder)
            {
                var c = Colors.Workouts.Surface;
                // Fades by position: index 0 is fully opaque, 3 gives alpha 0.55, and from 7 on it
                // clamps to 0.
                c.a = Mathf.Clamp01(1f - index * 0.15f);
                BackgroundColor = c;
                BorderWidth = 0f;
                // Hiding the foreground hides the labels, whose previous text is left in place.
                foreground.Hidden = true;
            }
            else
            {
                BackgroundColor = Colors.Workouts.Black;
                BorderWidth = BorderThickness;
                foreground.Hidden = false;

                nameLabel.Text = route.Name;
                lengthLabel.Text = Units.FormatDistance(route.Length, unitSystem);
                climbLabel.Text = Units.FormatClimb(route.Upclimb, unitSystem);
                // Only a real route changes the label text, so only it asks for a new layout.
                NeedsLayoutChildren = true;
            }

            if (mouseOverPointer != null)
            {
                // Placeholders get no hover response; the pointer component may be absent, hence
                // the check.
                mouseOverPointer.enabled = !IsPlaceholder;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            nameLabel.Size = new Vector2(Width - 48, 60);
            nameLabel.Position = new Vector2(24, 24);

            lengthLabel.TrimSize();
            // Length sits bottom left with a 24 margin, and the climb 24 to its right on the same
            // top line.
            lengthLabel.Position = new Vector2(24, Height - 24 - lengthLabel.Height);

            climbLabel.TrimSize();
            climbLabel.Position = new Vector2(lengthLabel.Right + 24, lengthLabel.Top);
        }
    }
}
