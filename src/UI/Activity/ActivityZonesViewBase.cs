/*
 * Initialize sizes the card from the subclass's ViewSize and creates the paging buttons, whose
 * clicks call ShowPage one page back or forward. AddZoneValues builds up to two chart pages
 * through CreateChartView, then shows the first. ShowPage hides all pages but the current one and
 * refreshes the buttons. LayoutChildren stacks every page centred at the top and pins the buttons
 * to the top corners.
 */
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.UI.Activity.Zones;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Zones card of the activity summary: one chart page for power zones and one for heart-rate
    /// zones, shown one at a time; the previous/next buttons page between them and are shown only
    /// when there is more than one page. Subclasses give the size and the chart variant.
    /// </summary>
    public abstract class ActivityZonesViewBase : UIView
    {
        private const string PrevIcon = "Images/Icons/icon-arrow-left";
        private const string NextIcon = "Images/Icons/icon-arrow-right";

        private readonly List<ZonesChartViewBase> pages = new List<ZonesChartViewBase>();
        /// <summary>
        /// Index into pages; it stays 0 until a valid ShowPage changes it.
        /// </summary>
        private int currentPage;

        public UIButton PrevButton { get; private set; }
        public UIButton NextButton { get; private set; }

        protected abstract Vector2 ViewSize { get; }

        protected abstract ZonesChartViewBase CreateChartView();

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            BackgroundColor = Colors.Black;
            SetCornerRadius(16f);

            PrevButton = ButtonFactory.Create(transform, null, Resources.Load<Sprite>(PrevIcon), ButtonSize.Plain, ButtonStyle.Round);
            PrevButton.name = nameof(PrevButton);
            PrevButton.Size = new Vector2(44, 44);
            // ShowPage rejects out-of-range targets, so a click past either end only refreshes the
            // buttons.
            PrevButton.OnClick.AddListener(() => ShowPage(currentPage - 1));

            NextButton = ButtonFactory.Create(transform, null, Resources.Load<Sprite>(NextIcon), ButtonSize.Plain, ButtonStyle.Round);
            NextButton.name = nameof(NextButton);
            NextButton.Size = new Vector2(44, 44);
            NextButton.OnClick.AddListener(() => ShowPage(currentPage + 1));

            // No pages exist yet, so both buttons start inactive.
            UpdateButtons();
        }

        /// <summary>
        /// Adds a power page and a heart-rate page; a pair that is null or empty adds no page.
        /// </summary>
        public void AddZoneValues(List<double> powerZonesTime, List<double> powerZonesPercent, List<double> hrZonesTime, List<double> hrZonesPercent)
        {
            AddPage(SydenorAttribute.Power, powerZonesTime, powerZonesPercent);
            AddPage(SydenorAttribute.HeartRate, hrZonesTime, hrZonesPercent);
            // With no pages added, ShowPage(0) is out of range and only leaves both buttons
            // inactive.
            ShowPage(0);
        }

        private void AddPage(SydenorAttribute zoneType, List<double> timeInZones, List<double> percentInZones)
        {
            if (timeInZones == null || percentInZones == null || percentInZones.Count == 0)
            {
                return;
            }

            var chart = CreateChartView();
            // The name is built from the attribute, for example "PowerZonesChart".
            chart.name = $"{zoneType}ZonesChart";
            chart.SetZones(zoneType, timeInZones, percentInZones);
            // Pages are appended in call order, power before heart rate, so page 0 is power when
            // both exist. A second AddZoneValues call appends further pages.
            pages.Add(chart);
        }

        private void ShowPage(int page)
        {
            if (page < 0 || page >= pages.Count)
            {
                UpdateButtons();
                return;
            }

            currentPage = page;
            for (var i = 0; i < pages.Count; i++)
            {
                // Only the current page stays visible; the others are hidden.
                pages[i].Hidden = i != currentPage;
            }

            UpdateButtons();
            NeedsLayoutChildren = true;
        }

        private void UpdateButtons()
        {
            // With two pages, on page 0 Prev is off and Next is on, and on page 1 the reverse.
            // With one page, both are off.
            PrevButton.Active = pages.Count > 1 && currentPage > 0;
            NextButton.Active = pages.Count > 1 && currentPage < pages.Count - 1;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            foreach (var page in pages)
            {
                // All pages share one spot, so only the visible one shows there.
                page.CenterX = Width * 0.5f;
                page.Top = 0f;
            }

            PrevButton.Left = 16f;
            PrevButton.Top = 16f;
            // Mirrors PrevButton: 16 in from the right edge.
            NextButton.Right = Width - 16f;
            NextButton.Top = 16f;
        }
    }
}
