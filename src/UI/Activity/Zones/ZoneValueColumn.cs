using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Activity.Zones
{
    /// <summary>
    /// One column of a zones chart: the share of time above a bar in the zone's colour, the zone
    /// name and the time spent in it below. The bar's height follows the share between the chart's
    /// smallest and largest share.
    /// </summary>
    public class ZoneValueColumn : UIView
    {
        private const float ColumnWidth = 60f;
        private const float ColumnHeight = 120f;
        private const float MinBarHeight = 4f;
        private const float MaxBarHeight = 60f;

        private UILabel percentLabel;
        private UIView bar;
        private UILabel zoneLabel;
        private UILabel timeLabel;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ColumnWidth, ColumnHeight);

            percentLabel = LabelFactory.Create(transform, 14, FontTypeFace.Monospaced);
            percentLabel.name = nameof(percentLabel);
            percentLabel.Color = Colors.White;
            percentLabel.Alignment = TextAnchor.MiddleCenter;

            bar = UIRect.Create<UIView>(transform, nameof(bar));

            zoneLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            zoneLabel.name = nameof(zoneLabel);
            zoneLabel.Color = Colors.White;
            zoneLabel.Alignment = TextAnchor.MiddleCenter;

            timeLabel = LabelFactory.Create(transform, 12, FontTypeFace.Monospaced);
            timeLabel.name = nameof(timeLabel);
            timeLabel.Color = Colors.White;
            timeLabel.Alignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// When every zone has the same share, each bar gets the full height.
        /// </summary>
        public void Set(double percent, double seconds, string zoneName, Color color, double minimumPercent, double maximumPercent)
        {
            percentLabel.Text = $"{Mathf.RoundToInt((float)percent)}%";
            zoneLabel.Text = zoneName;
            timeLabel.Text = TimeFormatter.Format(seconds, TimeFormat.Style1);
            bar.BackgroundColor = color;

            var range = maximumPercent - minimumPercent;
            var share = range > 0 ? (float)((percent - minimumPercent) / range) : 1f;
            bar.Size = new Vector2(ColumnWidth - 8f, Mathf.Lerp(MinBarHeight, MaxBarHeight, share));

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Stacked from the bottom: time, zone name, bar, share.
            timeLabel.Size = new Vector2(Width, 16f);
            timeLabel.Bottom = Height;
            timeLabel.Left = 0f;

            zoneLabel.Size = new Vector2(Width, 18f);
            zoneLabel.Bottom = timeLabel.Top;
            zoneLabel.Left = 0f;

            bar.CenterX = Width * 0.5f;
            bar.Bottom = zoneLabel.Top - 2f;

            percentLabel.Size = new Vector2(Width, 16f);
            percentLabel.Bottom = bar.Top - 2f;
            percentLabel.Left = 0f;
        }
    }
}
