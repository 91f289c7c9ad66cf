/*
 * Base for the training statistics panel. It builds two grids of StatisticView tiles, one for
 * route figures and one for activity figures, and turns raw numbers into display text through the
 * Units formatters and localized titles. Awake attaches the StatisticsController that calls the
 * public setters, and sends an analytics display event. Initialize creates the grids, whose cell
 * layout each subclass supplies through SetGridLayout, then adds the tiles in display order. Every
 * setter formats first, then shows N/A in place of the value when the input is NaN while still
 * passing on the formatter's unit text.
 */
using System.Diagnostics.CodeAnalysis;
using I18n = Sydenor.I18n;
using UnityEngine.UI;

using Sydenor.UI.Factories;
using PeldaRia.UI;
using Sydenor.Utils;
using Sydenor.UI.RemoteAnalytics;

namespace Sydenor.UI.Training.Statistics
{
    public abstract class StatisticsViewBase : UIView
    {
        /// <summary>
        /// Resources paths of the tile images, passed to StatisticView.Set, which loads them with
        /// Resources.Load.
        /// </summary>
        private const string distanceBackgroundImage = "Images/Statistics/statsBackgroundDistance";
        private const string distanceToFinishBackgroundImage = "Images/Statistics/statsBackgroundFinish";
        private const string elevationBackgroundImage = "Images/Statistics/statsBackgroundElevation";
        private const string slopeBackgroundImage = "Images/Statistics/statsBackgroundSlope";
        private const string powerBackgroundImage = "Images/Statistics/statsBackgroundPower";
        private const string tssIfBackgroundImage = "Images/Statistics/statsBackgroundTssIf";
        private const string speedBackgroundImage = "Images/Statistics/statsBackgroundSpeed";
        private const string energyBackgroundImage = "Images/Statistics/statsBackgroundEnergy";
        private const string heartRateBackgroundImage = "Images/Statistics/statsBackgroundHeart";

        protected UILabel routeStatsTitleLabel;
        protected UILabel activityStatsTitleLabel;

        protected UIRect routeStats;
        protected UIRect activityStats;

        private StatisticView distanceStatistic;
        private StatisticView distanceToFinishStatistic;
        private StatisticView elevationStatistic;
        private StatisticView slopeStatistic;
        /// <summary>
        /// Protected, unlike the other tiles, so subclasses can reach it directly.
        /// </summary>
        protected StatisticView tssIfStatistic;
        private StatisticView powerStatistic;
        private StatisticView speedStatistic;
        private StatisticView energyStatistic;
        private StatisticView heartRateStatistic;

        protected abstract void SetGridLayout(GridLayoutGroup grid);

        public abstract void SetSize(bool compact);

        public StatisticsController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            
            // The controller's Awake looks this view up with GetComponent, so it relies on being
            // added to this same GameObject.
            Controller = AddComponent<StatisticsController>();
            this.GetAnalytics().GetElementDisplayEvent("StatisticsView").SendAsync();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black70;
            RaycastTarget = false;
            
            // route stats
            routeStats = Create<UIRect>(transform);
            // Each grid gets its cell layout from the subclass before any tile is added. Each
            // StatisticView reads this grid's cell size when it lays itself out.
            SetGridLayout(routeStats.AddComponent<GridLayoutGroup>());

            // A GridLayoutGroup places children in sibling order, so creation order sets tile
            // order: distance, to finish, elevation, slope.
            distanceStatistic = Create<StatisticView>(routeStats.transform);
            distanceToFinishStatistic = Create<StatisticView>(routeStats.transform);
            elevationStatistic = Create<StatisticView>(routeStats.transform);
            slopeStatistic = Create<StatisticView>(routeStats.transform);

            // activity stats
            activityStats = Create<UIRect>(transform);
            SetGridLayout(activityStats.AddComponent<GridLayoutGroup>());
            
            // Activity tiles in display order: power, TSS and IF, speed, energy, heart rate.
            powerStatistic = Create<StatisticView>(activityStats.transform);
            tssIfStatistic = Create<StatisticView>(activityStats.transform);
            speedStatistic = Create<StatisticView>(activityStats.transform);
            energyStatistic = Create<StatisticView>(activityStats.transform);
            heartRateStatistic = Create<StatisticView>(activityStats.transform);
        }

        /// <summary>
        /// Helper for subclasses: builds a white bold title label parented to this view.
        /// Positioning it is left to the caller.
        /// </summary>
        protected UILabel CreateStatisticsTitle(string title, int fontSize)
        {
            var label = LabelFactory.Create(transform, fontSize, Fonts.WorkSansBlack);

            label.Text = title;
            label.Color = Colors.White;

            return label;
        }

        public void SetDistanceStatistic(double distance, PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            // The formatter returns the value text at index 0 and the unit text at index 1. The
            // unit text is still shown when the value is NaN.
            var distanceParts = Units.FormatDistanceParts(distance, unitSystem);
            
            distanceStatistic.Set(
                distanceBackgroundImage, I18n.Training.Get("statisticsDistanceTitle"),
                double.IsNaN(distance) ? "N/A" : distanceParts[0],
                distanceParts[1]);
        }

        public void SetDistanceToFinishStatistic(double distanceToFinish, PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            var distanceParts = Units.FormatDistanceParts(distanceToFinish, unitSystem);

            distanceToFinishStatistic.Set(
                distanceToFinishBackgroundImage, I18n.Training.Get("statisticsToFinishTitle"),
                double.IsNaN(distanceToFinish) ? "N/A" : distanceParts[0],
                distanceParts[1]);
        }

        public void SetElevationStatistic(double elevation, PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            var elevationParts = Units.FormatClimbParts(elevation, unitSystem);
            
            elevationStatistic.Set(
                elevationBackgroundImage, I18n.Training.Get("statisticsElevationTitle"),
                double.IsNaN(elevation) ? "N/A" : elevationParts[0],
                elevationParts[1]);
        }

        /// <summary>
        /// The average becomes the main value and the maximum the secondary one. Each is checked
        /// for NaN on its own, so one can read N/A while the other shows a number.
        /// </summary>
        public void SetSlopeStatistic(double averageSlope, double maxSlope)
        {
            var averageSlopeParts = Units.FormatSlopeParts(averageSlope);
            var maxSlopeParts = Units.FormatSlopeParts(maxSlope);
            
            slopeStatistic.Set(
                slopeBackgroundImage, I18n.Training.Get("statisticsSlopeTitle"),
                double.IsNaN(averageSlope) ? "N/A" : averageSlopeParts[0],
                averageSlopeParts[1],
                secondaryValue: double.IsNaN(maxSlope) ? "N/A" : maxSlopeParts[0],
                mainValueTitle: I18n.Training.Get("statisticsAvgLabel"),
                secondaryValueTitle: I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetPowerStatistics(double averagePower, double maxPower)
        {
            var avgPowerParts = Units.FormatPowerParts(averagePower);
            var maxPowerParts = Units.FormatPowerParts(maxPower);
            
            powerStatistic.Set(
                powerBackgroundImage, I18n.Training.Get("statisticsPowerTitle"),
                double.IsNaN(averagePower) ? "N/A" : avgPowerParts[0],
                avgPowerParts[1],
                secondaryValue: double.IsNaN(maxPower) ? "N/A" : maxPowerParts[0],
                mainValueTitle: I18n.Training.Get("statisticsAvgLabel"),
                secondaryValueTitle: I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetTssIfStatistic(double tss, double intensity)
        {
            // Null units hides the badge for this tile. Both numbers use two decimals, so 0.8512
            // shows as 0.85.
            tssIfStatistic.Set(
                tssIfBackgroundImage, I18n.Training.Get("statisticsTssIfTitle"),
                double.IsNaN(tss) ? "N/A" : tss.ToString("0.00"),
                null,
                secondaryValue: double.IsNaN(intensity) ? "N/A" : intensity.ToString("0.00"),
                mainValueTitle: I18n.Training.Get("statisticsTssLabel"),
                secondaryValueTitle: I18n.Training.Get("statisticsIfLabel"));
        }

        public void SetSpeedStatistic(double averageSpeed, double maxSpeed, PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            var avgSpeedParts = Units.FormatSpeedParts(averageSpeed, unitSystem);
            var maxSpeedParts = Units.FormatSpeedParts(maxSpeed, unitSystem);
            
            // Speed uses the wide badge; the positional arguments after it are secondary value,
            // main caption and secondary caption.
            speedStatistic.Set(
                speedBackgroundImage, I18n.Training.Get("statisticsSpeedTitle"),
                double.IsNaN(averageSpeed) ? "N/A" : avgSpeedParts[0],
                avgSpeedParts[1],
                StatisticView.BadgeSize.Wide,
                double.IsNaN(maxSpeed) ? "N/A" : maxSpeedParts[0],
                I18n.Training.Get("statisticsAvgLabel"),
                I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetEnergyStatistic(double joules)
        {
            var energyParts = Units.FormatEnergyParts(joules);
            
            energyStatistic.Set(
                energyBackgroundImage, I18n.Training.Get("statisticsEnergyTitle"),
                double.IsNaN(joules) ? "N/A" : energyParts[0],
                energyParts[1]);

        }

        public void SetHeartRateStatistic(double averageHeartRate, double maxHeartRate)
        {
            var averageHeartRateParts = Units.FormatHeartRateParts(averageHeartRate);
            var maxHeartRateParts = Units.FormatHeartRateParts(maxHeartRate);
            
            // The heart rate unit text is upper-cased before it goes into the wide badge.
            heartRateStatistic.Set(
                heartRateBackgroundImage, I18n.Training.Get("statisticsHeartRateTitle"),
                double.IsNaN(averageHeartRate) ? "N/A" : averageHeartRateParts[0],
                averageHeartRateParts[1].ToUpper(),
                StatisticView.BadgeSize.Wide,
                double.IsNaN(maxHeartRate) ? "N/A" : maxHeartRateParts[0],
                I18n.Training.Get("statisticsAvgLabel"),
                I18n.Training.Get("statisticsMaxLabel"));
        }

        [ExcludeFromCodeCoverage]
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Resizes to fill the parent rectangle on every layout pass.
            Size = ParentRect.Size;
        }
    }
}
