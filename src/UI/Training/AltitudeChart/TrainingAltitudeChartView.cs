/*
 * Draws a training route's altitude profile with rider pins, cluster spans, live segment overlays
 * and time-trial split markers, plus a header row showing the route name and the followed rider's
 * covered and remaining distance and climb. SetRoute fills the header from the route totals and,
 * for time trials, schedules the split markers. The per-update methods then turn route distances
 * into chart coordinates, using distance divided by routeLength for x and the normalized altitude
 * at that distance for y. Cluster pins and span images are pooled and reused across UpdatePins
 * calls. LayoutChildren resizes the layers, places the header row and repositions segments and
 * split markers whenever the size changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class TrainingAltitudeChartView : AltitudeChartView
    {
        private const string AltitudeChartMaterialPath = "Materials/AltitudeChart/TrainingAltitudeChart";
        private const string ClusterSegmentMaterialPath = "Materials/AltitudeChart/TrainingAltitudeClusterSegment";
        private const string StravaSegmentMaterialPath = "Materials/AltitudeChart/TrainingAltitudeStravaSegment";
        private const string ClimbIcon = "Images/Icons/icon-climb-new";
        private const string LengthIcon = "Images/Icons/icon-dist-new";

        /// <summary>
        /// Stays null until a time-trial route's coroutine stores it, so UpdateSplits does nothing
        /// for other routes.
        /// </summary>
        private List<RouteDetailSplitData> routeSplits;

        private UIRect splitsRect;
        private UIRect pinsRect;
        private UIRect clustersRect;
        private UILabel routeNameLabel;
        private Material clusterSegmentMat;
        private Material stravaSegmentMat;
        private UILabel gainedDistanceLabel;
        private UILabel gainedClimbLabel;
        private UIImageLabel remainingDistanceLabel;
        private UIImageLabel remainingClimbLabel;

        private double mainRiderDistance;
        private double gainedClimb;
        private double remainingDistance;
        private double remainingClimb;

        /// <summary>
        /// Holds the latest UpdatePins argument; groupPins is kept index-aligned with it, one pin
        /// per cluster.
        /// </summary>
        private IReadOnlyList<RidersCluster> clusters;
        private List<RiderPinViewBase> groupPins = new List<RiderPinViewBase>();
        private Stack<RiderPinViewBase> groupPinsPool = new Stack<RiderPinViewBase>();
        /// <summary>
        /// Holds span images only for clusters with more than one rider, so its count follows the
        /// number of such clusters rather than the cluster count.
        /// </summary>
        private List<UIRawImage> groupSegment = new List<UIRawImage>();
        private Stack<UIRawImage> groupSegmentPool = new Stack<UIRawImage>();
        /// <summary>
        /// Overlay images are not pooled; each CreateStravaLiveSegments call adds one that is kept
        /// and resized by every layout pass.
        /// </summary>
        private List<UIRawImage> stravaSegments = new List<UIRawImage>();

        /// <summary>
        /// While true, UpdateGroupLeaderPin leaves the leader pin where it is.
        /// </summary>
        public bool MainRiderDragging { get; set; }
        public MainRiderPinTrainingView MainRiderPin { get; private set; }
        public GroupRideLeaderPinView GroupLeaderPin { get; private set; }
        public Action MainRiderPinCreated { get; set; }
        public bool MainRiderAtFinish { get; set; }

        /// <summary>
        /// Builds the three overlay layers and the header labels, and loads the two segment
        /// materials once so every pooled or new segment shares them.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Height = 100f;

            // Creation order sets sibling order under this transform, so cluster spans render
            // below pins and pins below split markers.
            clustersRect = UIRect.Create<UIRect>(transform, "clustersRect");
            pinsRect = UIRect.Create<UIRect>(transform, "pinsRect");
            splitsRect = UIRect.Create<UIRect>(transform, "splitsRect");

            routeNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            routeNameLabel.name = "routeNameLabel";
            routeNameLabel.Color = Colors.White;
            routeNameLabel.EnableWordWrapping = false;

            gainedDistanceLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            gainedDistanceLabel.name = "gainedDistanceLabel";
            gainedDistanceLabel.Color = Colors.White;
            gainedDistanceLabel.EnableWordWrapping = false;

            gainedClimbLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            gainedClimbLabel.name = "gainedClimbLabel";
            gainedClimbLabel.Color = Colors.White;
            gainedClimbLabel.EnableWordWrapping = false;

            // The remaining-value labels carry an icon and use the dimmer White50, unlike the
            // plain white gained-value labels.
            remainingDistanceLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(LengthIcon), string.Empty, 16, FontTypeFace.Monospaced);
            remainingDistanceLabel.name = "remainingDistanceLabel";
            remainingDistanceLabel.Image.Size = new Vector2(18f, 10f);
            remainingDistanceLabel.Label.Color = Colors.White50;
            remainingDistanceLabel.Image.Color = Colors.White50;
            remainingDistanceLabel.Label.EnableWordWrapping = false;

            remainingClimbLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(ClimbIcon), string.Empty, 16, FontTypeFace.Monospaced);
            remainingClimbLabel.name = "remainingClimbLabel";
            remainingClimbLabel.Image.Size = new Vector2(17f, 10f);
            remainingClimbLabel.Label.Color = Colors.White50;
            remainingClimbLabel.Image.Color = Colors.White50;
            remainingClimbLabel.Label.EnableWordWrapping = false;

            clusterSegmentMat = Resources.Load<Material>(ClusterSegmentMaterialPath);
            stravaSegmentMat = Resources.Load<Material>(StravaSegmentMaterialPath);
        }

        protected override IAltitudeChartController CreateController() => this.AddComponent<TrainingAltitudeChartController>();
        protected override Material GetAltitudeChartMaterial() => Resources.Load<Material>(AltitudeChartMaterialPath);

        /// <summary>
        /// Stretches each layer to the full chart, centres the header row, then recomputes segment
        /// and split positions from the new Size.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            clustersRect.Size = Size;
            pinsRect.Size = Size;
            splitsRect.Size = Size;

            // Sums the four value labels plus three 15-unit gaps (15 + 30). The 45 added below is
            // the gap after the route name, so the row width matches the Left assignments further
            // down.
            float labelsWidth = gainedDistanceLabel.Width + remainingDistanceLabel.Width + gainedClimbLabel.Width + remainingClimbLabel.Width + 15 + 30f;
            float totalWidth = routeNameLabel.Width + 45f + labelsWidth;

            // Centres the row horizontally. For example, with CenterX 400 and totalWidth 300 the
            // name starts at 250 and the row ends at 550.
            routeNameLabel.Left = CenterX - totalWidth * 0.5f;
            routeNameLabel.Bottom = Height - 10f;

            gainedDistanceLabel.CenterY = routeNameLabel.CenterY;
            gainedClimbLabel.CenterY = routeNameLabel.CenterY;
            remainingDistanceLabel.CenterY = routeNameLabel.CenterY;
            remainingClimbLabel.CenterY = routeNameLabel.CenterY;

            gainedDistanceLabel.Left = routeNameLabel.Right + 45f;
            remainingDistanceLabel.Left = gainedDistanceLabel.Right + 15f;
            gainedClimbLabel.Left = remainingDistanceLabel.Right + 15f;
            remainingClimbLabel.Left = gainedClimbLabel.Right + 15f;

            foreach (var segment in stravaSegments)
            {
                // Width is the segment's UV fraction of the chart and its x is the centre of that
                // fraction, because the pivot is (0.5, 1). For example, UV x 0.1 and width 0.05 on
                // an 800-wide chart give width 40 centred at 100.
                segment.Size = new Vector2(segment.UvRect.width * Size.x, Size.y);
                segment.Position = new Vector2((segment.UvRect.x + segment.UvRect.width * 0.5f) * Size.x, 0);
            }

            UpdateSplits();
        }

        /// <summary>
        /// Sets the header from the route totals and marks the view for layout, so LayoutChildren
        /// places the freshly trimmed labels.
        /// </summary>
        public override void SetRoute(RouteDetailData route, bool timeTrial = false)
        {
            base.SetRoute(route, timeTrial);

            SetRouteLabel(route);
            SetValueLabels(route);

            if (timeTrial)
            {
                StartCoroutine(ShowSplitMarkers(route.Splits));
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Shows the route's full length and climb in both gained and remaining labels. Each label
        /// is then trimmed to its text and widened by 5 so LayoutChildren measures the final
        /// widths. Gained labels align right and remaining labels align left.
        /// </summary>
        private void SetValueLabels(RouteDetailData route)
        {
            gainedClimbLabel.Text = Units.FormatClimb(route.RouteInfo.Upclimb, Controller.UnitSystem);
            gainedDistanceLabel.Text = Units.FormatDistance(route.RouteInfo.Length, Controller.UnitSystem);

            remainingClimbLabel.Text = Units.FormatClimb(route.RouteInfo.Upclimb, Controller.UnitSystem);
            remainingDistanceLabel.Text = Units.FormatDistance(route.RouteInfo.Length, Controller.UnitSystem);

            gainedDistanceLabel.TrimSize();
            gainedClimbLabel.TrimSize();
            remainingDistanceLabel.TrimSize();
            remainingClimbLabel.TrimSize();

            remainingDistanceLabel.Label.Width += 5f;
            remainingClimbLabel.Label.Width += 5f;

            gainedDistanceLabel.Width += 5f;
            gainedClimbLabel.Width += 5f;

            remainingClimbLabel.Label.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            remainingDistanceLabel.Label.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            gainedClimbLabel.HorizontalAlignment = HorizontalAlignmentOptions.Right;
            gainedDistanceLabel.HorizontalAlignment = HorizontalAlignmentOptions.Right;
        }

        /// <summary>
        /// The extra 5 width and 2 height leave a margin around the trimmed text; the width feeds
        /// the header-row total in LayoutChildren.
        /// </summary>
        private void SetRouteLabel(RouteDetailData route)
        {
            routeNameLabel.Text = route.RouteInfo.Name;
            routeNameLabel.TrimSize();
            routeNameLabel.Width += 5;
            routeNameLabel.Height += 2;
        }

        /// <summary>
        /// Reformats the four values stored by UpdateFollowedRiderPin, so calling it after the
        /// controller's unit system changes refreshes the text without new rider data.
        /// </summary>
        public void UpdateUnits()
        {
            gainedClimbLabel.Text = Units.FormatClimb(gainedClimb, Controller.UnitSystem);
            gainedDistanceLabel.Text = Units.FormatDistance(mainRiderDistance, Controller.UnitSystem);

            remainingClimbLabel.Text = Units.FormatClimb(remainingClimb, Controller.UnitSystem);
            remainingDistanceLabel.Text = Units.FormatDistance(remainingDistance, Controller.UnitSystem);
        }

        protected override double GetChartOffset() => 0.5;

        /// <summary>
        /// Reuses a pooled pin when one exists and reactivates it. Otherwise it creates one under
        /// pinsRect, named with the current groupPins count.
        /// </summary>
        private RiderPinViewBase RequestPin()
        {
            if (groupPinsPool.Count > 0)
            {
                var pin = groupPinsPool.Pop();
                pin.Active = true;
                return pin;
            }

            var newPin = UIRect.Create<RiderPinView>(pinsRect.transform, $"{nameof(RiderPinView)} #{groupPins.Count}");
            newPin.Color = UnityEngine.Color.white;
            return newPin;
        }

        /// <summary>
        /// Deactivates the pin rather than destroying it, so a later RequestPin can pop it.
        /// </summary>
        private void StorePin(RiderPinViewBase pin)
        {
            pin.Active = false;
            groupPinsPool.Push(pin);
        }

        /// <summary>
        /// Converts route distances into a UV slice of the shared chart texture. For example, start
        /// 1000 and distance 500 on a 10000 route give uvFrom 0.1 and width 0.05. Size and position
        /// are left to LayoutChildren.
        /// </summary>
        public void CreateStravaLiveSegments(double segmentStart, double distance, string name)
        {
            float uvFrom = (float)(segmentStart / routeLength);
            float uvWidth = (float)(distance / routeLength);

            var segment = UIRect.Create<UIRawImage>(clustersRect.transform, $"Strava Segment {name}");
            segment.RawImageComponent.material = stravaSegmentMat;
            segment.RectTransform.pivot = new Vector2(0.5f, 1);
            segment.UvRect = new Rect(uvFrom, segment.UvRect.y, uvWidth, segment.UvRect.height);
            segment.Texture = Texture;
            stravaSegments.Add(segment);
        }

        /// <summary>
        /// Works like RequestPin: a pooled segment is unhidden, and a new one gets the cluster
        /// material, a top-centre pivot and the chart texture.
        /// </summary>
        private UIRawImage RequestSegment()
        {
            if (groupSegmentPool.Count > 0)
            {
                var segment = groupSegmentPool.Pop();
                segment.Hidden = false;
                return segment;
            }

            var newSegment = UIRect.Create<UIRawImage>(clustersRect.transform, $"Cluster Segment #{groupSegment.Count}");
            newSegment.RawImageComponent.material = clusterSegmentMat;
            newSegment.RectTransform.pivot = new Vector2(0.5f, 1);
            newSegment.Texture = Texture;
            return newSegment;
        }

        private void StoreSegment(UIRawImage segment)
        {
            segment.Hidden = true;
            groupSegmentPool.Push(segment);
        }

        /// <summary>
        /// Creates the followed rider's pin on first use, places it at the rider's route distance
        /// and stores the covered and remaining values. For example, distance 2500 on a 10000 route
        /// on an 800-wide chart gives x 200 minus half the pin width.
        /// </summary>
        public void UpdateFollowedRiderPin(IRouteRider rider)
        {
            if (MainRiderPin == null)
            {
                CreateMainRiderPin(Colors.Blue);
            }

            var distance = rider.RouteDistance;
            var uv = (float)(distance / routeLength);
            var altitude = NormalizedAltitudeFast(distance);

            // The pin's bottom sits on the profile line: with Size.y 100 and normalized altitude
            // 0.4, y is 60 minus the pin height, so higher altitude moves the pin up.
            MainRiderPin.Position = new Vector2(uv * Size.x - MainRiderPin.Size.x / 2f, Size.y * (1f - altitude) - MainRiderPin.Size.y);

            MainRiderAtFinish = rider.IsAtFinish;
            mainRiderDistance = rider.RouteDistance;
            gainedClimb = rider.Route.GetClimb(mainRiderDistance);
            remainingDistance = routeLength - mainRiderDistance;
            // The remaining climb is the route total minus the climb already covered at the
            // rider's distance.
            remainingClimb = routeClimb - rider.Route.GetClimb(mainRiderDistance);

            UpdateUnits();

            if (Controller.SpectatorMode)
            {
                MainRiderPin.PinColor = rider.UserColor;
            }
            // Makes it the last child of pinsRect, so it draws above the group pins.
            MainRiderPin.SetAsLastSibling();
        }

        /// <summary>
        /// The leader pin is created even while the main pin is being dragged; only its update is
        /// skipped then.
        /// </summary>
        public void UpdateGroupLeaderPin(IRouteRider rider)
        {
            if (GroupLeaderPin == null)
            {
                GroupLeaderPin = UIRect.Create<GroupRideLeaderPinView>(pinsRect.transform);
            }

            if (MainRiderDragging)
            {
                return;
            }

            if (Controller.SpectatorMode)
            {
                var button = GroupLeaderPin.GetComponent<Button>();
                if (button == null)
                {
                    button = GroupLeaderPin.AddComponent<Button>();
                }
                // Clearing listeners before adding keeps exactly one click handler, bound to the
                // rider from the most recent call.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => { Controller.RiderPinClickedAction?.Invoke(rider.Id); });
            }

            var distance = rider.RouteDistance;
            var uv = (float)(distance / routeLength);
            var altitude = NormalizedAltitudeFast(distance);

            GroupLeaderPin.Position = new Vector2(uv * Size.x - GroupLeaderPin.Size.x / 2f, Size.y * (1f - altitude) - GroupLeaderPin.Size.y);
            GroupLeaderPin.SetColor(rider.UserColor);

            GroupLeaderPin.SetAsLastSibling();
        }

        public void CleanGroupLeader()
        {
            if (GroupLeaderPin != null)
            {
                Destroy(GroupLeaderPin.gameObject);
            }
        }

        /// <summary>
        /// Matches pins to clusters by index, growing groupPins as needed. A lone rider gets a
        /// type-specific icon at its distance. A group gets a rider count and a span image from
        /// MinDistance to MaxDistance. Surplus pins and spans are returned to the pools afterwards.
        /// </summary>
        public void UpdatePins(IReadOnlyList<RidersCluster> clustersUpdate)
        {
            clusters = clustersUpdate;

            var size = Size;
            int segmentsUsed = 0;

            for (int i = 0, c = clusters.Count; i < c; ++i)
            {
                var cluster = clusters[i];

                var uv = (float)(cluster.MaxDistance / routeLength);

                if (groupPins.Count <= i)
                {
                    groupPins.Add(RequestPin());
                }

                var pin = groupPins[i];

                if (Controller.SpectatorMode)
                {
                    var button = pin.GetComponent<Button>();
                    if (button == null)
                    {
                        button = pin.AddComponent<Button>();
                    }
                    button.onClick.RemoveAllListeners();
                    // The lambda captures this iteration's cluster, so each pin reports its own
                    // cluster's first rider.
                    button.onClick.AddListener(() => { Controller.RiderPinClickedAction?.Invoke(cluster.FirstRider.Id); });
                }

                if (cluster.RidersCount == 1)
                {
                    var rider = cluster.FirstRider;

                    switch (rider)
                    {
                        case GhostRider _:
                            pin.SetIcon(RiderPinViewBase.IconType.Ghost);
                            pin.SetIconContent(rider.UserColor);
                            break;

                        case StravaRider stravaRider:
                            // Effort types other than the three listed leave the icon from the
                            // pin's previous use unchanged.
                            switch (stravaRider.EffortType)
                            {
                                case EffortType.Kom:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaKom);
                                    break;
                                case EffortType.Qom:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaQom);
                                    break;
                                case EffortType.Pr:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaPr);
                                    break;
                            }
                            pin.SetIconContent(Colors.Strava);
                            break;

                        default:
                            pin.SetIcon(RiderPinViewBase.IconType.Default);
                            pin.SetIconContent(rider.UserColor);
                            break;
                    }

                    var altitude = NormalizedAltitudeFast(cluster.MaxDistance);
                    pin.Position = new Vector2(uv * size.x - pin.Size.x / 2f, size.y * (1 - altitude) - pin.Size.y);
                }
                else
                {
                    pin.SetIcon(RiderPinViewBase.IconType.Default);
                    pin.SetTextContent(cluster.RidersCount);

                    if (groupSegment.Count == segmentsUsed)
                    {
                        groupSegment.Add(RequestSegment());
                    }

                    var segment = groupSegment[segmentsUsed];
                    var u = (float)(cluster.MinDistance / routeLength);

                    // For MinDistance 2000 and MaxDistance 3000 on a 10000 route with width 800: u
                    // is 0.2 and uv is 0.3. The span is 80 wide, centred at 200 (covering 160 to
                    // 240), and samples the same 0.2 to 0.3 slice of the texture.
                    segment.Size = new Vector2((uv - u) * size.x, size.y);
                    segment.Position = new Vector2((u + uv) * size.x * 0.5f, 0);
                    segment.UvRect = new Rect(u, segment.UvRect.y, uv - u, segment.UvRect.height);

                    // A group pin sits at the span's midpoint, 3 units higher than a single-rider
                    // pin.
                    var altitude = NormalizedAltitudeFast((cluster.MaxDistance + cluster.MinDistance) / 2.0);
                    pin.Position = new Vector2((uv + u) / 2 * size.x - pin.Size.x / 2f, size.y * (1f - altitude) - pin.Size.y - 3f);
                    segmentsUsed += 1;
                }
            }

            // Removing at clusters.Count each time trims from the first surplus index until
            // groupPins matches the cluster count.
            while (clusters.Count < groupPins.Count)
            {
                StorePin(groupPins[clusters.Count]);
                groupPins.RemoveAt(clusters.Count);
            }

            // Same trimming for spans: everything past the number used this call goes back to the
            // pool.
            while (segmentsUsed < groupSegment.Count)
            {
                StoreSegment(groupSegment[segmentsUsed]);
                groupSegment.RemoveAt(segmentsUsed);
            }
        }

        /// <summary>
        /// Inverse of the distance-to-x mapping. With Width 800 and routeLength 10000, position 200
        /// gives 2500.
        /// </summary>
        public double PositionToDistance(double position)
        {
            return routeLength * position / Width;
        }

        /// <summary>
        /// Waits one frame before storing the splits and placing the markers; until then, layout
        /// passes find routeSplits null and skip them.
        /// </summary>
        private IEnumerator ShowSplitMarkers(List<RouteDetailSplitData> splits)
        {
            yield return null;
            routeSplits = splits;

            UpdateSplits();
        }

        /// <summary>
        /// Reuses existing child markers by index and creates a new one only when there are more
        /// splits than children.
        /// </summary>
        private void UpdateSplits()
        {
            if (routeSplits == null)
            {
                return;
            }

            for (int i = 0, c = routeSplits.Count; i < c; ++i)
            {
                var transform = splitsRect.transform;
                var splitMarker = i < transform.childCount
                    ? transform.GetChild(i).GetComponent<AltitudeChartSplitMarker>()
                    : UIRect.Create<AltitudeChartSplitMarker>(transform);
                var t = splitMarker.transform;
                // x is the split's share of the route times Width. y is Height times the
                // normalized altitude minus Height plus 5, which is 5 above the bottom at altitude
                // 0.
                t.localPosition = new Vector3((float)(routeSplits[i].Distance / routeLength * Width),
                    (float)(Height * NormalizedAltitudeFast(routeSplits[i].Distance) - Height + 5),
                    0);
            }
        }

        /// <summary>
        /// Wires the pin's distance-change callback. It also adds a dragger only when the training
        /// controller allows dragging, and raises MainRiderPinCreated last so listeners see a
        /// configured pin.
        /// </summary>
        private void CreateMainRiderPin(Color mainRiderColor)
        {
            MainRiderPin = UIRect.Create<MainRiderPinTrainingView>(pinsRect.transform);
            MainRiderPin.PinColor = mainRiderColor;
            MainRiderPin.GetComponent<MainRiderPinController>().PerformDistanceChangeAction = MainRiderPinDistanceChangeAction;

            MainRiderPin.SetRiderPositionBarHeight(Height);

            // A cast failure here yields null, which throws on the AllowPinDrag access, unlike the
            // null check in MainRiderPinDistanceChangeAction.
            if ((Controller as TrainingAltitudeChartController).AllowPinDrag)
            {
                MainRiderPin.AddComponent<MainRiderPositionDragger>().AltitudeChart = this;
            }

            MainRiderPinCreated?.Invoke();
        }

        /// <summary>
        /// Turns a drag delta, given as a fraction of the route, into an absolute target distance.
        /// For example, 0.05 on a 10000 route moved from 2500 requests 3000. It is ignored when
        /// dragging is disallowed or the rider is at the finish.
        /// </summary>
        private void MainRiderPinDistanceChangeAction(float routeDistanceDelta)
        {
            var controller = Controller as TrainingAltitudeChartController;
            if (controller == null)
            {
                return;
            }

            if (controller.AllowPinDrag && !MainRiderAtFinish)
            {
                controller.MainRiderPositionChangedAction?.Invoke(mainRiderDistance + controller.RouteLength * routeDistanceDelta);
            }
        }
    }
}
