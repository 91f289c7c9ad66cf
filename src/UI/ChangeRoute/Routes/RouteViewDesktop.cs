/*
 * Draws one route card: a thumbnail that fills the card, the altitude profile across its bottom
 * third, a header row with the flag and the name, and a row with the length and climb. Initialize
 * builds the child views once and starts with a placeholder texture. Set fills them from the route
 * data in the given unit system and asks for layout. LayoutChildren positions everything relative
 * to the card's size, so Set can be called again with another route and only overwrites the
 * values.
 */
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.ChangeRoute.Routes
{
    /// <summary>
    /// Card of one route: its video thumbnail with the altitude profile (filled up to the rider's
    /// progress), the country flag, the name, the length and the climb. Clickable, with a hover
    /// pointer.
    /// </summary>
    public class RouteViewDesktop : UIView
    {
        private const string RouteLengthIcon = "Images/Icons/icon-dist";
        private const string RouteClimbIcon = "Images/Icons/icon-asc";
        private const string RoutePlaceholder = "Images/RoutePlaceholder";
        /// <summary>
        /// Padding from the card's edge; half of it separates the flag from the name and the header
        /// row from the stats row.
        /// </summary>
        private const float Inset = 12f;

        public Button RouteButton { get; private set; }

        private UICachedRawImageView routeVideoImage;
        private RouteProfileRawImageView routeAltitudeProfileImage;
        private CountryFlagImage flagImage;
        private UILabel routeNameLabel;
        private UIImageLabel routeLengthLabel;
        private UIImageLabel routeClimbLabel;

        protected override void Initialize()
        {
            base.Initialize();
            // Clips the thumbnail and the profile to the rounded corners set on the next line.
            MaskChildren = true;
            SetCornerRadius(16);
            RouteButton = AddComponent<Button>();
            AddComponent<MouseOverPointer>();

            routeVideoImage = UIRect.Create<UICachedRawImageView>(transform, "routeVideoImage");
            // The card begins with the bundled placeholder image, loaded synchronously from
            // Resources, before any route URL is set.
            routeVideoImage.Texture = Resources.Load<Texture2D>(RoutePlaceholder);

            routeAltitudeProfileImage = UIRect.Create<RouteProfileRawImageView>(transform, "routeAltitudeProfileImage");
            // A clear background lets the thumbnail show through behind the profile.
            routeAltitudeProfileImage.BackgroundColor = Colors.Clear;

            flagImage = UIRect.Create<CountryFlagImage>(transform, "flagImage");
            flagImage.Size = new Vector2(24, 16);

            routeNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            routeNameLabel.name = "routeNameLabel";
            routeNameLabel.Color = Colors.White;
            routeNameLabel.Alignment = TextAnchor.MiddleLeft;

            routeLengthLabel = CreateImageLabel("routeLengthLabel", RouteLengthIcon);
            routeClimbLabel = CreateImageLabel("routeClimbLabel", RouteClimbIcon);
        }

        public void Set(RouteInfoData route, float progress, UnitSystem unitSystem)
        {
            routeVideoImage.Url = route.VideoScreen;
            routeAltitudeProfileImage.Url = route.Profile;
            routeAltitudeProfileImage.Progress = progress;
            flagImage.CountryCode = route.CountryCode;
            routeNameLabel.Text = route.Name;
            // Length and climb are formatted when Set runs, so a change of unit system takes
            // effect only after another Set call.
            routeLengthLabel.Text = Units.FormatDistance(route.Length, unitSystem);
            routeClimbLabel.Text = Units.FormatClimb(route.Upclimb, unitSystem);
            // New label texts change the label widths, so the stats row must be laid out again.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            routeVideoImage.Size = Size;
            // The profile takes the bottom third of the card: a 300 by 180 card gets a 300 by 60
            // profile whose bottom edge is at 180.
            routeAltitudeProfileImage.Size = new Vector2(Width, Height / 3f);
            routeAltitudeProfileImage.Bottom = Height;

            flagImage.Left = Inset;
            flagImage.Top = Inset;
            // The name takes the rest of the header width. The flag spans 12 to 36, so the label
            // starts at 42 and is Width - 60 wide, which ends it 18 short of the right edge.
            routeNameLabel.Size = new Vector2(Width - flagImage.Right - 2 * Inset, flagImage.Height);
            routeNameLabel.Left = flagImage.Right + Inset / 2f;
            routeNameLabel.CenterY = flagImage.CenterY;

            // TrimSize shrinks each stat label to fit its content, so the climb stat starts right
            // after the length stat.
            routeLengthLabel.TrimSize();
            routeLengthLabel.Left = Inset;
            routeLengthLabel.Top = flagImage.Bottom + Inset / 2f;
            routeClimbLabel.TrimSize();
            routeClimbLabel.Left = routeLengthLabel.Right + Inset;
            routeClimbLabel.Top = routeLengthLabel.Top;
        }

        private UIImageLabel CreateImageLabel(string name, string icon)
        {
            UIImageLabel label = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.name = name;
            label.Sprite = Resources.Load<Sprite>(icon);
            // Icons are drawn at half their native size.
            label.Image.Size = label.Image.NativeSize / 2;
            label.Image.Color = Colors.White;
            label.Label.Color = Colors.White;
            label.Space = 5;
            return label;
        }
    }
}
