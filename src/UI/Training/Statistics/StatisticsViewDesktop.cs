/*
 * Adds the desktop look to StatisticsViewBase: titles in the base's title fields, wide cells, and
 * three extra tiles (cadence, W/kg, FTP) in the base's activityStats grid. Each grid passed to
 * SetGridLayout gets its cell size and spacing and is remembered, so that SetSize can later switch
 * every remembered grid between normal and compact cells. The Set methods for the extra tiles
 * format an average and a maximum and hand them to StatisticView.Set with the shared avg/max
 * labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI;
using Sydenor.Utils;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Training.Statistics
{
    /// <summary>
    /// Desktop statistics panel: titled grids of wide tiles, with cadence, W/kg and FTP tiles
    /// besides the common ones.
    /// </summary>
    public class StatisticsViewDesktop : StatisticsViewBase
    {
        private const string cadenceBackgroundImage = "Images/Statistics/statsBackgroundCadence";
        private const string wpkgBackgroundImage = "Images/Statistics/statsBackgroundWpkg";
        private const string ftpBackgroundImage = "Images/Statistics/statsBackgroundFtp";

        /// <summary>
        /// Normal cells are 254×127 and compact ones 190×95; both keep a 2:1 width to height ratio.
        /// </summary>
        private static readonly Vector2 CellSize = new Vector2(254, 127);
        private static readonly Vector2 CompactCellSize = new Vector2(190, 95);

        /// <summary>
        /// Only grids passed to SetGridLayout are listed here, so SetSize affects no other grid.
        /// </summary>
        private readonly List<GridLayoutGroup> grids = new List<GridLayoutGroup>();

        private StatisticView cadenceStatistic;
        private StatisticView wpkgStatistic;
        private StatisticView ftpStatistic;

        protected override void Initialize()
        {
            base.Initialize();

            routeStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsRouteStatisticsTitle"), 19);
            activityStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsActivityStatisticsTitle"), 19);

            // Created after base.Initialize, so these tiles come after the base's tiles in
            // activityStats' child order and so in its grid.
            cadenceStatistic = Create<StatisticView>(activityStats.transform);
            wpkgStatistic = Create<StatisticView>(activityStats.transform);
            ftpStatistic = Create<StatisticView>(activityStats.transform);
        }

        protected override void SetGridLayout(GridLayoutGroup grid)
        {
            grid.cellSize = CellSize;
            grid.spacing = new Vector2(8, 8);
            grids.Add(grid);
        }

        public override void SetSize(bool compact)
        {
            foreach (var grid in grids)
            {
                // Only the cell size changes; the 8-unit spacing stays the same in both modes.
                grid.cellSize = compact ? CompactCellSize : CellSize;
            }
        }

        public void SetCadenceStatistic(double averageCadence, double maxCadence)
        {
            // The parts are built even for NaN: the unit part [1] is still shown, and only the
            // value is replaced by Units.NA; the maximum uses just its value part [0], so a NaN
            // average with a max of 110 shows NA with the unit and 110.
            var avgParts = Units.FormatCadenceParts(averageCadence);
            cadenceStatistic.Set(cadenceBackgroundImage, I18n.Training.Get("statisticsCadenceTitle"),
                double.IsNaN(averageCadence) ? Units.NA : avgParts[0], avgParts[1], StatisticView.BadgeSize.Wide,
                double.IsNaN(maxCadence) ? Units.NA : Units.FormatCadenceParts(maxCadence)[0],
                I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetWpkgStatistic(double averageWpkg, double maxWpkg)
        {
            // Same pattern as cadence: NaN values show Units.NA and the unit comes from the
            // average's parts.
            var avgParts = Units.FormatWkgParts(averageWpkg);
            wpkgStatistic.Set(wpkgBackgroundImage, I18n.Training.Get("statisticsWpkgTitle"),
                double.IsNaN(averageWpkg) ? Units.NA : avgParts[0], avgParts[1], StatisticView.BadgeSize.Wide,
                double.IsNaN(maxWpkg) ? Units.NA : Units.FormatWkgParts(maxWpkg)[0],
                I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetFtpStatistic(double averageFtp, double maxFtp)
        {
            // Same pattern for FTP, with its own background image and title.
            var avgParts = Units.FormatFtpParts(averageFtp);
            ftpStatistic.Set(ftpBackgroundImage, I18n.Training.Get("statisticsFtpTitle"),
                double.IsNaN(averageFtp) ? Units.NA : avgParts[0], avgParts[1], StatisticView.BadgeSize.Wide,
                double.IsNaN(maxFtp) ? Units.NA : Units.FormatFtpParts(maxFtp)[0],
                I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }
    }
}
