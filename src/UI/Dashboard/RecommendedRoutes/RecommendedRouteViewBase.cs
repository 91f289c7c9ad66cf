/*
 * Builds a dashboard card for one recommended route: a title and a reason line above a rounded,
 * clickable route tile. The tile shows a preview image, an altitude profile with progress, a
 * country flag, the route name, its length and its climb. Initialize creates every child view
 * once. SetRoute and SetRecommendationReason fill them and set NeedsLayoutChildren, so
 * LayoutChildren re-trims and repositions the labels for the new text, while RefreshProgress
 * changes only the profile progress. Clicks are reported through RouteClickedAction with the
 * current RouteId, and subclasses extend Initialize and LayoutChildren after calling the base
 * versions.
 */
using System;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
public abstract class RecommendedRouteViewBase : UIView
{
    /// <summary>
    /// Resource paths for Resources.Load, which returns null when no asset exists at the path.
    /// </summary>
    private const string RouteLengthIcon = "Images/Icons/icon-dist";
    private const string RouteClimbIcon = "Images/Icons/icon-asc";
    private const string RoutePlaceholder = "Images/RoutePlaceholder";
    private const string RouteOverlayTop = "Images/Icons/shadow-change-route-box";
    private const string RouteOverlayBottom = "Images/Icons/shadow-bottom-change-route-box";

    public Button RouteButton { get; private set; }
    /// <summary>
    /// Public field set by SetRoute and read by the click listener at the moment of the click.
    /// </summary>
    public int RouteId;
    /// <summary>
    /// Optional handler; a click does nothing while it is null.
    /// </summary>
    public Action<int> RouteClickedAction { get; set; }
    
    private UILabel titleLabel;
    private UIView routeView;
    private UILabel routeNameLabel;
    private UIImageLabel routeLengthLabel;
    private UIImageLabel routeClimbLabel;
    private UICachedRawImageView routeVideoImage;
    private UIImage overlayTop;
    private UIImage overlayBottom;
    private CountryFlagImage flagImage;
    private RouteProfileRawImageView routeAltitudeProfileImage;
    private UILabel recommendationReasonLabel;

    protected override void Initialize()
    {
        base.Initialize();
        BackgroundColor = Colors.Black80;
        
        titleLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
        titleLabel.name = "titleLabel";
        titleLabel.Color = Colors.White;
        titleLabel.Size = new Vector2(260, 45);
        titleLabel.Alignment = TextAnchor.MiddleLeft;
        
        recommendationReasonLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
        recommendationReasonLabel.name = "recommendationReasonLabel";
        recommendationReasonLabel.Color = Colors.White;
        recommendationReasonLabel.Alignment = TextAnchor.MiddleLeft;
        recommendationReasonLabel.Size = new Vector2(260, 20);

        routeView = UIRect.Create<UIView>(transform, "routeView");
        routeView.Size = new Vector2(220, 98);
        // Masking clips the preview image and everything on it to the 16-unit rounded corners.
        routeView.MaskChildren = true;
        routeView.SetCornerRadius(16);
        RouteButton = routeView.AddComponent<Button>();
        // Reads RouteId when clicked, so SetRoute can change the route.
        RouteButton.onClick.AddListener(() => RouteClickedAction?.Invoke(RouteId));
        routeView.AddComponent<MouseOverPointer>();
        
        routeVideoImage = UIRect.Create<UICachedRawImageView>(routeView.transform, "routeVideoImage");
        // The image copies the tile's 220x98 size at creation.
        routeVideoImage.Size = routeView.Size;
        routeVideoImage.Texture = Resources.Load<Texture2D>(RoutePlaceholder);

        // Overlays, profile, flag and text are children of the preview image, so they are
        // positioned under it and clipped by routeView's mask.
        overlayTop = UIRect.Create<UIImage>(routeVideoImage.transform, "overlayTop");
        overlayTop.Sprite = Resources.Load<Sprite>(RouteOverlayTop);
        overlayBottom = UIRect.Create<UIImage>(routeVideoImage.transform, "overlayBottom");
        overlayBottom.Sprite = Resources.Load<Sprite>(RouteOverlayBottom);

        routeAltitudeProfileImage = UIRect.Create<RouteProfileRawImageView>(routeVideoImage.transform, "routeAltitudeProfileImage");
        routeAltitudeProfileImage.BackgroundColor = Colors.Clear;
        
        flagImage = UIRect.Create<CountryFlagImage>(routeVideoImage.transform, "flagImage");
        flagImage.Size = new Vector2(24, 16);
        
        routeNameLabel = LabelFactory.Create(routeVideoImage.transform, 16, FontTypeFace.Proportional);
        routeNameLabel.name = "routeNameLabel";
        routeNameLabel.Color = Colors.White;
        routeNameLabel.Alignment = TextAnchor.MiddleLeft;
        // Auto-sizing lets long names shrink from 16 to 12 points, wrapping onto further lines and
        // truncating whatever still exceeds the 38-unit height set in LayoutChildren.
        routeNameLabel.EnableAutoSizing = true;
        routeNameLabel.FontSizeMax = 16;
        routeNameLabel.FontSizeMin = 12;
        routeNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
        routeNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

        routeLengthLabel = ImageLabelFactory.Create(routeVideoImage.transform, 16, FontTypeFace.Proportional);
        routeLengthLabel.name = "routeLengthLabel";
        routeLengthLabel.Sprite = Resources.Load<Sprite>(RouteLengthIcon);
        // Icons are shown at half their native pixel size.
        routeLengthLabel.Image.Size = routeLengthLabel.Image.NativeSize / 2;
        routeLengthLabel.Image.Color = Colors.White;
        routeLengthLabel.Label.Color = Colors.White;
        routeLengthLabel.Space = 5;
        routeLengthLabel.Label.FontSize = 16;

        routeClimbLabel = ImageLabelFactory.Create(routeVideoImage.transform, 16, FontTypeFace.Proportional);
        routeClimbLabel.name = "routeClimbLabel";
        routeClimbLabel.Sprite = Resources.Load<Sprite>(RouteClimbIcon);
        routeClimbLabel.Image.Size = routeClimbLabel.Image.NativeSize / 2;
        routeClimbLabel.Image.Width = routeClimbLabel.Image.Width;
        routeClimbLabel.Image.PreserveAspect = false;
        routeClimbLabel.Image.Color = Colors.White;
        routeClimbLabel.Label.Color = Colors.White;
        routeClimbLabel.Space = 5;
        routeClimbLabel.Label.FontSize = 16;
    }

    /// <summary>
    /// Fills every per-route field in one call. Length and climb are raw numbers formatted for the
    /// given unit system, and the layout flag makes the labels re-trim to their new text.
    /// </summary>
    public void SetRoute(int routeId, string videoImageUrl, string altitudeProfileUrl, float progress, 
        string routeName, string countryCode, double length, double climb, UnitSystem unitSystem)
    {
        RouteId = routeId;
        routeVideoImage.Url = videoImageUrl;
        routeAltitudeProfileImage.Url = altitudeProfileUrl;
        routeAltitudeProfileImage.Progress = progress;

        flagImage.CountryCode = countryCode;

        routeNameLabel.Text = routeName;
        routeLengthLabel.Text = Sydenor.Utils.Units.FormatDistance(length, unitSystem);
        routeClimbLabel.Text = Sydenor.Utils.Units.FormatClimb(climb, unitSystem);

        NeedsLayoutChildren = true;
    }
    
    /// <summary>
    /// Touches only the profile progress, so no relayout is requested.
    /// </summary>
    public void RefreshProgress(float progress)
    {
        routeAltitudeProfileImage.Progress = progress;
    }
    
    /// <summary>
    /// Unknown throws from GetTitleLabelString before either label is assigned, so callers must
    /// pass a known type.
    /// </summary>
    public void SetRecommendationReason(RecommendationType reason)
    {
        titleLabel.Text = GetTitleLabelString(reason);
        recommendationReasonLabel.Text = GetRecommendationReasonString(reason);
        NeedsLayoutChildren = true;
    }
    
    private string GetRecommendationReasonString(RecommendationType reason)
    {
        switch (reason)
        {
            case RecommendationType.Challenge:
                return I18n.Dashboard.Get("recommendedRouteReasonChallengeLabel");
            case RecommendationType.Online:
                return I18n.Dashboard.Get("recommendedRouteReasonOnlineLabel");
            // Unknown and any unlisted value give an empty reason line.
            case RecommendationType.Unknown:
                return string.Empty;
            default:
                return string.Empty;
        }
    }
    
    private string GetTitleLabelString(RecommendationType reason)
    {
        switch (reason)
        {
            case RecommendationType.Challenge:
                return I18n.Dashboard.Get("recommendedRouteTitleRoutes");
            case RecommendationType.Online:
                return I18n.Dashboard.Get("recommendedRouteTitleRecommended");
            case RecommendationType.Unknown:
                // Unlike the reason text, Unknown is rejected here, while any other unlisted value
                // gets an empty title.
                throw new ArgumentException(nameof(reason));
            default:
                return string.Empty;
        }
    }
    
    protected override void LayoutChildren()
    {
        base.LayoutChildren();
        
        titleLabel.Layout(0, 0, 0, 0, 167, 20);
        routeView.Layout(0, 0, 0, 0, 167, 90);
        
        // Each overlay spans the full image width and half its height, e.g. 220x49 for a 220x98
        // image.
        overlayTop.Width = routeVideoImage.Width;
        overlayTop.Height = routeVideoImage.Height / 2;
        overlayTop.Layout(0.5f, 0, 0.5f, 0);

        overlayBottom.Width = routeVideoImage.Width;
        overlayBottom.Height = routeVideoImage.Height / 2;
        overlayBottom.Layout(0.5f, 1, 0.5f, 1);
        
        // The profile takes the same size and Layout arguments as the bottom overlay, so the two
        // cover the same area.
        routeAltitudeProfileImage.Width = routeVideoImage.Width;
        routeAltitudeProfileImage.Height = routeVideoImage.Height / 2;
        routeAltitudeProfileImage.Layout(0.5f, 1, 0.5f, 1);
        
        flagImage.Layout(0f, 1, 0f, 1, 16, 0, 0, 16);

        // The name gets what is left after the flag, two 16-unit gaps and a 10-unit margin: with a
        // 220-wide image and the 24-wide flag, 220 − 24 − 32 − 10 = 154.
        routeNameLabel.TrimSize(routeVideoImage.Width - flagImage.Width - 16 * 2 - 10);
        routeNameLabel.Height = 38;
        // The name starts 16 units right of the flag and shares its vertical centre.
        routeNameLabel.Left = flagImage.Right + 16;
        routeNameLabel.CenterY = flagImage.CenterY;
        
        // Both labels are trimmed before positioning because the climb label's placement reads the
        // length label's Right and CenterY.
        routeLengthLabel.TrimSize();
        routeClimbLabel.TrimSize();
        routeLengthLabel.Layout(0, 0, 0, 0, 16, 16);

        // Climb sits 10 units after the length label on the same centre line.
        routeClimbLabel.CenterY = routeLengthLabel.CenterY;
        routeClimbLabel.Left = routeLengthLabel.Right + 10;
        
        recommendationReasonLabel.TrimSize();
        recommendationReasonLabel.Left = titleLabel.Left;
        // The reason line starts 5 units above the title's bottom edge, tucking it under the title
        // text.
        recommendationReasonLabel.Top = titleLabel.Bottom - 5;
    }
}
}
