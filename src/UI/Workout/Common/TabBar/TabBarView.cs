/*
 * Builds a row of clickable tab titles, colors the selected one and draws an underline beneath it.
 * SetTabs destroys the old buttons, makes new ones and clears the selection; SelectTab recolors
 * and flags a relayout; LayoutChildren then places the tabs left to right with TabSpacing between,
 * sets the bar's width to their total and moves the underline. A click selects the tab first and
 * then reports its index.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TabBar
{
    /// <summary>
    /// A row of tab titles, the selected one in white over an underline, the others in the light
    /// color. SetTabs replaces the tabs and sizes the bar to them; a click on a tab selects it and
    /// tells TabSelectedAction its index.
    /// </summary>
    public class TabBarView : UIView
    {
        private const int TabHeight = 48;
        private const int TabSpacing = 32;

        private readonly List<UIButton> tabs = new List<UIButton>();

        private UIView underline;

        public Action<int> TabSelectedAction { get; set; }

        public int SelectedIndex { get; private set; } = -1;

        protected override void Initialize()
        {
            base.Initialize();

            // The height is fixed here; the width follows the tabs in LayoutChildren.
            Height = TabHeight;

            underline = Create<UIView>(transform, nameof(underline));
            underline.BackgroundColor = Colors.Workouts.Jonquil;
            underline.Height = 2;
            underline.Hidden = true;
        }

        public void SetTabs(string[] titles)
        {
            foreach (var tab in tabs)
            {
                Destroy(tab.gameObject);
            }
            tabs.Clear();
            // Reset because the old index could point past the new tabs; callers that want a
            // selection call SelectTab after this.
            SelectedIndex = -1;

            for (int i = 0; i < titles.Length; i++)
            {
                // A fresh copy each pass, so every click handler keeps its own tab's index rather
                // than the loop's final value.
                int index = i;
                var tab = Create<UIButton>(transform, "tab" + i);
                tab.BackgroundColor = Colors.Clear;
                tab.Label.Font = Fonts.Workouts.Roboto700;
                tab.Label.FontSize = 18;
                tab.Label.Color = Colors.Workouts.Light;
                tab.Text = titles[i];
                tab.SetPreferredWidth();
                tab.Height = TabHeight;
                tab.OnClick.AddListener(() =>
                {
                    // Selects before notifying, so SelectedIndex is already current inside
                    // TabSelectedAction.
                    SelectTab(index);
                    TabSelectedAction?.Invoke(index);
                });
                tabs.Add(tab);
            }
            underline.Hidden = true;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// An index out of the tabs selects none.
        /// </summary>
        public void SelectTab(int index)
        {
            // Example: with three tabs, 3 or -5 both give -1, leaving every tab in the light color
            // and the underline hidden.
            SelectedIndex = index >= 0 && index < tabs.Count ? index : -1;
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].Label.Color = i == SelectedIndex ? Colors.Workouts.White : Colors.Workouts.Light;
            }
            underline.Hidden = SelectedIndex == -1;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float left = 0;
            foreach (var tab in tabs)
            {
                tab.Position = new Vector2(left, 0);
                left = tab.Right + TabSpacing;
            }
            // Takes off the spacing added after the last tab; with no tabs left stays 0 and this
            // gives 0, not -32.
            Width = Mathf.Max(0, left - TabSpacing);

            if (SelectedIndex != -1)
            {
                underline.Width = tabs[SelectedIndex].Width;
                underline.Left = tabs[SelectedIndex].Left;
                // The underline lies along the bar's bottom edge, as wide as the selected tab.
                underline.Bottom = Height;
            }
        }
    }
}
