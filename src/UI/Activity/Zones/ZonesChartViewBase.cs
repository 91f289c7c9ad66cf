/*
 * Shows a time-in-zone bar chart for power or heart rate, under a title with an icon. SetZones
 * sets the title and adds one ZoneValueColumn per zone. The columns go into a horizontal layout
 * group that keeps them bottom-aligned and spaced. LayoutChildren fixes the view at 447 wide and
 * the chart at 120 high, and subclasses decide where the title sits.
 */
using Sydenor.Backend;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.Zones
{
    public class ZonesChartViewBase : UIView
    {
        private const int ChartSpacing = 3;
        private const int ChartHeight = 120;

        private const string PowerIcon = "Images/Icons/icon-power";
        private const string HeartRateIcon = "Images/Icons/icon-heart";

        protected UIImageLabel title;

        private UIRect chart;
        private HorizontalLayoutGroup barChartLayout;

        protected override void Initialize()
        {
            base.Initialize();

            chart = UIRect.Create<UIRect>(transform);

            // Spacing of 3 with lower-left alignment, and because the group does not control or
            // expand heights, each column keeps its own height and they share a common baseline.
            barChartLayout = chart.AddComponent<HorizontalLayoutGroup>();
            barChartLayout.spacing = ChartSpacing;
            barChartLayout.childAlignment = TextAnchor.LowerLeft;
            barChartLayout.childForceExpandHeight = false;
            barChartLayout.childControlHeight = false;

            title = ImageLabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            title.Image.Size = new Vector2(22f, 22f);
            title.Label.Color = Colors.White;
        }

        public void SetZones(SydenorAttribute zoneType, List<double> timeInZones, List<double> percentInZones)
        {
            SetTitle(zoneType);

            // Min and Max throw InvalidOperationException on an empty list. The range they give is
            // handed to every column.
            var minimumPercent = percentInZones.Min();
            var maximumPercent = percentInZones.Max();

            // timeInZones needs at least as many entries as percentInZones, or indexing throws.
            // Labels run Z1, Z2 and so on, and colours cycle by modulo: with 5 zone colours the
            // seventh zone (i = 6) takes colour 1.
            for (var i = 0; i < percentInZones.Count; ++i)
            {
                var zoneView = UIRect.Create<ZoneValueColumn>(chart.transform);
                zoneView.Set(percentInZones[i], timeInZones[i], $"Z{i + 1}", Colors.ZoneColors[i % Colors.ZoneColors.Length],
                    minimumPercent, maximumPercent);
            }
        }

        /// <summary>
        /// Picks the icon, its tint and the localized text for power or heart rate, and throws
        /// NotImplementedException for any other attribute. It then lays out at once so the title
        /// is trimmed to its new text.
        /// </summary>
        private void SetTitle(SydenorAttribute zoneType)
        {
            if (zoneType == SydenorAttribute.Power)
            {
                title.Image.Sprite = Resources.Load<Sprite>(PowerIcon);
                title.Image.Color = Colors.Yellow;
                title.Label.Text = I18n.Other.Get("activityDetailPowerZonesLabel");
            }
            else if (zoneType == SydenorAttribute.HeartRate)
            {
                title.Image.Sprite = Resources.Load<Sprite>(HeartRateIcon);
                title.Image.Color = Colors.Pink;
                title.Label.Text = I18n.Other.Get("activityDetailHeartRateZonesLabel");
            }
            else
                throw new NotImplementedException($"Invalid zone type {zoneType}");

            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Width = 447f;

            title.TrimSize();

            // The height follows the parent, while the width is fixed.
            Height = ParentSize.y;

            chart.Width = Width;
            chart.Height = ChartHeight;
            chart.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 0f);
        }
    }
}
