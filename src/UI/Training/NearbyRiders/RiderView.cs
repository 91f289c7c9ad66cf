/*
 * One row of a nearby-riders list. The row shows an avatar (or a rank number), the rider's short
 * name, a distance or time gap, and a power or speed value with units, plus a group-ride leader
 * marker and a career level badge. SetRiderItems sets the rider's identity: avatar source by rider
 * type, name and leader marker. UpdateValues then refreshes the numbers at most every 0.5 seconds
 * and picks the row background from Order. UpdateOrder eases Order toward the integer slot it is
 * given. LayoutChildren uses the rider stored by SetRiderItems to choose a compact layout for
 * Strava riders or the standard one, while RiderId comes from the rider passed to UpdateValues.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile.Career;
using AvatarView = Sydenor.UI.Common.Avatar.AvatarView;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Training.NearbyRiders
{
public class RiderView : UIView
{
    /// <summary>
    /// Rows alternate between these two backgrounds according to Order in UpdateValues.
    /// </summary>
    private static readonly Color LightBackground = Colors.Black25;
    private static readonly Color DarkBackground = Colors.Black50;

    private const int DefaultWidth = 200;
    private const int DefaultHeight = 44;
    private const float AvatarBorderWidth = 2.0f;
    private const string IconGroupRideLeaderPath = "Images/Icons/icon-leader-star";
    private const float RiderNameLabelWidth = 122.0f;

    private UIView groupRideLeaderBackground;
    private UIView groupRideLeaderIconBackground;
    private UIImage groupRideLeaderIcon;
    private UILabel riderNameLabel;
    private UILabel riderValueLabel;
    private UILabel riderValueUnitsLabel;
    private UILabel riderDistanceDifferenceLabel;
    private UILabel riderDistanceDifferenceUnitsLabel;

    private CurrentCareerLevelImage currentCareerLevelImage;

    /// <summary>
    /// Time of the last text refresh in UpdateValues, used to throttle refreshes to one per half
    /// second.
    /// </summary>
    private TimeSpan updateValuesTimestamp;

    public AvatarView AvatarView { get; private set; }
    public UILabel RiderRankLabel { get; private set; }
    public int RiderId { get; private set; }

    /// <summary>
    /// float.MinValue acts as a "not yet placed" marker, so the first UpdateOrder snaps straight to
    /// its slot instead of easing toward it.
    /// </summary>
    public float Order { get; set; } = float.MinValue;

    private float scaleFactor;

    private IRouteRider shownRider;

    protected override void Start()
    {
        base.Start();

        // GetComponentsInParent lists this object first and then its ancestors upward, so the last
        // entry is the outermost Canvas. At least one Canvas must exist above the row, otherwise
        // indexing Length - 1 fails.
        var canvases = GetComponentsInParent<Canvas>();
        scaleFactor = canvases[canvases.Length - 1].scaleFactor;
    }

    protected override void Initialize()
    {
        base.Initialize();

        Size = new Vector2(DefaultWidth, DefaultHeight);

        riderNameLabel = LabelFactory.Create(transform, Fonts.Size16, FontTypeFace.Proportional);
        riderNameLabel.name = "riderNameLabel";
        riderNameLabel.Color = Colors.White;
        riderNameLabel.Alignment = TextAnchor.MiddleLeft;
        riderNameLabel.EnableWordWrapping = false;
        riderNameLabel.OverflowMode = TextOverflowModes.Truncate;
        // The name width is fixed, and with wrapping off and truncation on, long names are cut off
        // instead of growing the row.
        riderNameLabel.Size = new Vector2(RiderNameLabelWidth, 22);

        groupRideLeaderBackground = UIRect.Create<UIView>(transform, "groupRideLeaderBackground");
        groupRideLeaderBackground.Size = new Vector2(38.0f, 38.0f);
        groupRideLeaderBackground.BackgroundColor = Colors.Black;
        groupRideLeaderBackground.SetCornerRadius(19.0f);

        AvatarView = UIRect.Create<AvatarView>(transform, "AvatarView");
        AvatarView.BorderWidth = AvatarBorderWidth;
        AvatarView.Size = new Vector2(34.0f, 34.0f);

        // The leader badge is parented to the avatar, so it follows the avatar's position and
        // anchors to its edges in LayoutChildren.
        groupRideLeaderIconBackground = UIRect.Create<UIView>(AvatarView.transform, "groupRideLeaderIconBackground");
        groupRideLeaderIconBackground.Size = new Vector2(16.0f, 16.0f);
        groupRideLeaderIconBackground.SetCornerRadius(8.0f);
        groupRideLeaderIconBackground.BackgroundColor = Colors.Black;

        groupRideLeaderIcon = UIRect.Create<UIImage>(groupRideLeaderIconBackground.transform, "groupRideLeaderIcon");
        groupRideLeaderIcon.Sprite = Resources.Load<Sprite>(IconGroupRideLeaderPath);
        groupRideLeaderIcon.Size = new Vector2(12.0f, 12.0f);
        
        RiderRankLabel = LabelFactory.Create(transform, Fonts.Size14, FontTypeFace.Proportional);
        RiderRankLabel.name = "RiderRankLabel";
        RiderRankLabel.Size = new Vector2(34.0f, 44.0f);
        RiderRankLabel.FontSizeMax = Fonts.Size14;
        RiderRankLabel.EnableWordWrapping = false;
        RiderRankLabel.EnableAutoSizing = true;
        RiderRankLabel.Color = Colors.White;
        // The rank label starts hidden, and UpdateRank swaps it in place of the avatar.
        RiderRankLabel.Active = false;

        riderDistanceDifferenceLabel = LabelFactory.Create(transform, null, Fonts.Size14, FontTypeFace.Monospaced);
        riderDistanceDifferenceLabel.name = "riderDistanceDifferenceLabel";
        riderDistanceDifferenceLabel.Color = Colors.White;
        riderDistanceDifferenceLabel.EnableWordWrapping = false;
        riderDistanceDifferenceLabel.Alignment = TextAnchor.MiddleRight;

        riderDistanceDifferenceUnitsLabel = LabelFactory.Create(transform, Fonts.Size12, FontTypeFace.Proportional);
        riderDistanceDifferenceUnitsLabel.name = "riderDistanceDifferenceUnitsLabel";
        riderDistanceDifferenceUnitsLabel.Color = Colors.White70;
        riderDistanceDifferenceUnitsLabel.EnableWordWrapping = false;
        riderDistanceDifferenceUnitsLabel.Alignment = TextAnchor.MiddleLeft;

        riderValueLabel = LabelFactory.Create(transform, null, Fonts.Size14, FontTypeFace.Monospaced);
        riderValueLabel.name = "riderValueLabel";
        riderValueLabel.Color = Colors.White;
        riderValueLabel.EnableWordWrapping = false;
        riderValueLabel.Alignment = TextAnchor.MiddleLeft;

        riderValueUnitsLabel = LabelFactory.Create(transform, Fonts.Size12, FontTypeFace.Proportional);
        riderValueUnitsLabel.name = "riderValueUnitsLabel";
        // The value units start as the FTP unit. SetRiderValueUnitsLabel replaces this text once
        // values arrive.
        riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.PercentFtp);
        riderValueUnitsLabel.EnableWordWrapping = false;
        riderValueUnitsLabel.Alignment = TextAnchor.MiddleLeft;
        riderValueUnitsLabel.Color = Colors.White70;
        riderValueUnitsLabel.FontSize = Fonts.Size12;

        currentCareerLevelImage = UIRect.Create<CurrentCareerLevelImage>(transform, "currentCareerLevelImage");
        currentCareerLevelImage.Size = new Vector2(36.0f, 36.0f);
    }

    public void SetRiderItems(IRouteRider rider, bool groupRideLeader)
    {
        shownRider = rider;
        
        // Ghost riders get the ghost icon with the user's colour border. Strava riders get an
        // effort icon with no border. Every other rider loads the avatar from its URL with a
        // coloured border.
        if (rider is GhostRider)
        {
            AvatarView.SetResourceIcon(AvatarView.IconType.Ghost);
            AvatarView.BorderColor = rider.UserColor;
            AvatarView.BorderWidth = AvatarBorderWidth;
        }
        else if (rider is StravaRider stravaRider)
        {
            // An effort type other than Kom, Qom or Pr leaves the avatar icon as it was.
            switch (stravaRider.EffortType)
            {
                case EffortType.Kom:
                    AvatarView.SetResourceIcon(AvatarView.IconType.StravaKom);
                    break;
                case EffortType.Qom:
                    AvatarView.SetResourceIcon(AvatarView.IconType.StravaQom);
                    break;
                case EffortType.Pr:
                    AvatarView.SetResourceIcon(AvatarView.IconType.StravaPr);
                    break;
            }
            
            AvatarView.BorderColor = Color.clear;
            AvatarView.BorderWidth = 0;
        }
        else
        {
            AvatarView.Url = rider.AvatarUrl;
            AvatarView.BorderColor = rider.UserColor;
            AvatarView.BorderWidth = AvatarBorderWidth;
        }
        
        riderNameLabel.Text = rider.NameShort;

        // The three leader-marker pieces are toggled together. UpdateValues later hides the black
        // circle for the followed rider.
        groupRideLeaderBackground.Active = groupRideLeader;
        groupRideLeaderIconBackground.Active = groupRideLeader;
        groupRideLeaderIcon.Active = groupRideLeader;
    }

    /// <summary>
    /// The first call snaps Order to the slot. After that, gaps of 3 or more snap, and smaller gaps
    /// ease. Example: Order 2 and order 3 give diff = max(1, 1) = 1. At Time.deltaTime 0.016, the
    /// result is Clamp(3, 1.92, 2.08) = 2.08, so Order moves 5*diff slots per second. When order
    /// equals Order, diff is raised to 1 and the clamp simply returns order.
    /// </summary>
    public void UpdateOrder(int order)
    {
        if (Order == float.MinValue)
        {
            Order = order;
        }
        else
        {
            var diff = Mathf.Max(1, Mathf.Abs(order - Order));
            if (diff < 3)
            {
                Order = Mathf.Clamp(order, Order - Time.deltaTime * 5f * diff, Order + Time.deltaTime * 5f * diff);
            }
            else
            {
                Order = order;
            }
        }
    }

    public void UpdateRank(int rank)
    {
        // The rank replaces the avatar in the same spot. Nothing in this class switches the avatar
        // back on.
        AvatarView.Active = false;
        RiderRankLabel.Active = true;
        RiderRankLabel.Text = $"{rank}.";
    }

    public void UpdateValues(IRouteRider rider, double distanceDifference, double value,
        SydenorAttribute valueAttribute, UnitSystem unitSystem, PowerUnit powerUnit,
        bool followedRider, bool groupRideLeader)
    {
        // RiderId and the visibility flags below are updated on every call, even when the text
        // refresh is throttled.
        RiderId = rider.Id;

        var stravaRider = rider is StravaRider;
        
        riderDistanceDifferenceLabel.Active = !followedRider;
        // Strava riders show a signed time gap with no unit, so the units label is hidden for them
        // as well as for the followed rider.
        riderDistanceDifferenceUnitsLabel.Active = !followedRider && !stravaRider;
        
        // For the followed rider only the black circle behind the avatar is hidden, while the
        // small leader icon on the avatar still follows groupRideLeader.
        groupRideLeaderBackground.Active = groupRideLeader && !followedRider;
        groupRideLeaderIconBackground.Active = groupRideLeader;
        groupRideLeaderIcon.Active = groupRideLeader;

        // Strava rows show no power or speed value at all.
        riderValueLabel.Active = !stravaRider;
        riderValueUnitsLabel.Active = !stravaRider;

        // Text is refreshed only when more than 0.5 seconds have passed since the last refresh,
        // and the background below is still set on every call.
        if (Clock.SecondsSince(updateValuesTimestamp) > 0.5f)
        {
            if (rider is StravaRider stravaRiderForTimeGap)
            {
                // The gap is computed from the distance difference and always shown with a sign.
                // For example, -3.2 gives "-" plus the formatted 3.2, and 0 gives "+".
                var timeGap = stravaRiderForTimeGap.GetTimeGap(distanceDifference);
                var formattedTime = TimeFormatter.Format(Math.Abs(timeGap), TimeFormat.Style3);
                riderDistanceDifferenceLabel.Text = timeGap < 0 ? "-" + formattedTime : "+" + formattedTime;
                riderDistanceDifferenceLabel.TrimSize();
            }
            else
            {
                if (!followedRider)
                {
                    // The formatter returns two entries: the number at index 0 and its unit at
                    // index 1, which go to separate labels.
                    var distanceParts = Units.FormatDistanceParts(distanceDifference, unitSystem);
                    riderDistanceDifferenceLabel.Text = distanceParts[0];
                    riderDistanceDifferenceLabel.TrimSize();
                    riderDistanceDifferenceUnitsLabel.Text = distanceParts[1];
                    riderDistanceDifferenceUnitsLabel.TrimSize();
                }

                // The unit text is set before the value text. For any attribute other than Power
                // or Speed, this call throws before the switch below is reached.
                SetRiderValueUnitsLabel(valueAttribute, powerUnit, unitSystem);

                switch (valueAttribute)
                {
                    case SydenorAttribute.Power:
                        // FTP is shown as a whole number and W/kg with one decimal, so 3.456 in
                        // W/kg becomes "3.5". NaN is shown as "-". The label is only rewritten and
                        // re-trimmed when the text changes.
                        var formattedPowerValue = double.IsNaN(value) ? "-" : value.ToString(powerUnit == PowerUnit.Ftp ? "0" : "0.0");
                        if (!riderValueLabel.Text.Equals(formattedPowerValue))
                        {
                            riderValueLabel.Text = formattedPowerValue;
                            riderValueLabel.TrimSize();
                        }

                        break;
                    case SydenorAttribute.Speed:
                        // Speed text is reassigned and trimmed on every refresh, even when it has
                        // not changed.
                        riderValueLabel.Text = double.IsNaN(value) ? "-" : Units.FormatSpeedValue(value, unitSystem);
                        riderValueLabel.TrimSize();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(valueAttribute));
                }
            }

            updateValuesTimestamp = Clock.Now;
            // The label sizes may have changed, so the row is relaid out.
            NeedsLayoutChildren = true;
        }

        // The parity test needs an exactly even Order. While UpdateOrder is easing, Order is
        // fractional (for example 2.08), 2.08 % 2 is not 0, and the row is dark until it settles.
        BackgroundColor = (Order % 2.0f == 0.0f) ? LightBackground : DarkBackground;
    }

    /// <summary>
    /// A null badge hides the image. Otherwise SetLevel is called only when the URL differs from
    /// the one already shown, so repeated calls with the same badge leave the image alone.
    /// </summary>
    public void SetLevelBadge(CareerBadgeData badgeData)
    {
        if (badgeData == null)
        {
            currentCareerLevelImage.Hidden = true;
        }
        else
        {
            currentCareerLevelImage.Hidden = false;

            if (currentCareerLevelImage.Url == null || !currentCareerLevelImage.Url.Equals(badgeData.Url))
            {
                currentCareerLevelImage.SetLevel(badgeData.Url);
            }
        }
    }

    /// <summary>
    /// Each branch compares the text before assigning, so the text is written only when the unit
    /// changes. Unit systems or power units not listed leave the text unchanged. The label is
    /// trimmed in every case.
    /// </summary>
    private void SetRiderValueUnitsLabel(SydenorAttribute attribute, PowerUnit powerUnit, UnitSystem unitSystem)
    {
        switch (attribute)
        {
            case SydenorAttribute.Speed:
                switch (unitSystem)
                {
                    case UnitSystem.Metric:
                        if (riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.KilometersPerHour))
                        {
                            riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.KilometersPerHour);
                        }

                        break;
                    case UnitSystem.English:
                        if (riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.MilesPerHour))
                        {
                            riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.MilesPerHour);
                        }

                        break;
                }

                break;
            case SydenorAttribute.Power:
                switch (powerUnit)
                {
                    case PowerUnit.Ftp:
                        if (riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.PercentFtp))
                        {
                            riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.PercentFtp);
                        }

                        break;
                    case PowerUnit.WattPerKg:
                        if (riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.WattPerKg))
                        {
                            riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.WattPerKg);
                        }

                        break;
                }

                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(attribute));
        }

        riderValueUnitsLabel.TrimSize();
    }

    protected override void LayoutChildren()
    {
        base.LayoutChildren();

        // The layout choice depends on the rider stored by SetRiderItems, not on the one last
        // passed to UpdateValues.
        if (shownRider != null && shownRider is StravaRider)
        {
            LayoutChildrenStravaRider();
            return;
        }

        riderNameLabel.Layout(0.0f, 0.0f, 0.0f, 0.0f, 46.0f, 5.0f, 0.0f, 0.0f);

        groupRideLeaderBackground.Layout(0, 0, 0, 0, 4, 2, 0, 0);
        AvatarView.Layout(0.0f, 0.0f, 0.0f, 0.0f, 6.0f, 4.0f, 0.0f, 0.0f);
        // The badge is placed relative to its parent AvatarView, not to the row.
        groupRideLeaderIconBackground.Layout(1, 0, .5f, .5f, 0, 5, 5, 0);
        groupRideLeaderIcon.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);

        // The units label sits 0.6 units higher than the value label it follows, in both the
        // distance group and the value group.
        var valueBottom = Height - 5.0f;
        var unitsBottom = Height - 5.6f;

        // The distance group is right-aligned to the name label's right edge. The number is placed
        // left of the units, so the units label must be positioned first.
        riderDistanceDifferenceUnitsLabel.Bottom = unitsBottom;
        riderDistanceDifferenceUnitsLabel.Right = riderNameLabel.Right;
        riderDistanceDifferenceLabel.Right = riderDistanceDifferenceUnitsLabel.Left - 3.0f;
        riderDistanceDifferenceLabel.Bottom = valueBottom;

        riderValueLabel.Bottom = valueBottom;
        riderValueLabel.Left = 46.0f;
        riderValueUnitsLabel.Bottom = unitsBottom;
        riderValueUnitsLabel.Left = riderValueLabel.Right + 3.0f;
        
        // The anchored Layout is followed by explicit Right and CenterY, which pin the badge to
        // the row's right edge and vertical middle.
        currentCareerLevelImage.Layout(1.0f, 0.5f, 1.0f, 0.5f, 0.0f, 0.0f, 10.0f, 0.0f);
        currentCareerLevelImage.Right = Right;
        currentCareerLevelImage.CenterY = Height * 0.5f;
    }

    /// <summary>
    /// Only the avatar, name and gap are positioned here. UpdateValues deactivates the value and
    /// units labels for Strava riders.
    /// </summary>
    private void LayoutChildrenStravaRider()
    {
        AvatarView.Top = 4;
        AvatarView.Left = 6;
        
        riderNameLabel.CenterY = AvatarView.CenterY;
        riderNameLabel.Left = AvatarView.Right + 6;
        
        riderDistanceDifferenceLabel.CenterY = AvatarView.CenterY;
        riderDistanceDifferenceLabel.Right = Right - 10;
    }
}
}
