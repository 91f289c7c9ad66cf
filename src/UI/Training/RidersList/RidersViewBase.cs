/*
 * Builds the find-rider panel's header (search field and gender dropdown) and the list view under
 * it, and feeds the list. ReloadRidersList stores the whole rider set in AllRiders and hands
 * RidersListView only the riders that match its current GenderFilter. A dropdown change writes the
 * new filter into RidersListView and then runs ReloadRidersList again on the stored AllRiders, so
 * the stored set is filtered again without asking for fresh data. Subclasses give VisibleRows,
 * which GetViewHeight turns into the panel's height.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    /// <summary>
    /// The find-rider panel: a search field (its text filters the riders the controller gives), a
    /// gender filter and the list of the riders (AllRiders, filtered by gender). The layouts differ
    /// in how many rows they show.
    /// </summary>
    public abstract class RidersViewBase : UIView
    {
        /// <summary>
        /// Margin around the header controls, also kept free below the list.
        /// </summary>
        private const float Inset = 10f;
        /// <summary>
        /// Height kept for the search field and dropdown; the list starts at this y.
        /// </summary>
        private const float HeaderHeight = 64f;

        public UIInputField SearchInputField { get; private set; }

        public UIDropdown GenderFilterSelectionDropdown { get; private set; }

        public RidersListView RidersListView { get; private set; }

        /// <summary>
        /// Every rider the list may show, before the gender filter.
        /// </summary>
        public List<RiderWrapper> AllRiders { get; set; } = new List<RiderWrapper>();

        protected abstract int VisibleRows { get; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black80;
            SetCornerRadius(16);
            MaskChildren = true;

            SearchInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            SearchInputField.name = nameof(SearchInputField);
            SearchInputField.PlaceholderText = I18n.Training.Get("findRiderSearchInputPlaceholderText");

            GenderFilterSelectionDropdown = DropdownFactory.Create(transform, nameof(GenderFilterSelectionDropdown), ButtonSize.Plain);
            GenderFilterSelectionDropdown.SetItems(new[] { I18n.General.Get("allLabel"), I18n.General.Get("menLabel"), I18n.General.Get("womenLabel") });
            // The index is cast to and from GenderFilter, so the item order (all, men, women) must
            // match the enum's numeric values.
            GenderFilterSelectionDropdown.SelectedIndex = (int)GenderFilter.All;
            // The listener is added after SelectedIndex is set, so the initial selection does not
            // call it while RidersListView, created below, is still null.
            GenderFilterSelectionDropdown.OnValueChanged.AddListener(index =>
            {
                // The filter must be set before the reload, because ReloadRidersList reads it from
                // RidersListView.
                RidersListView.GenderFilter = (GenderFilter)index;
                ReloadRidersList(AllRiders);
            });

            RidersListView = UIRect.Create<RidersListView>(transform, nameof(RidersListView));
        }

        public void ReloadRidersList(List<RiderWrapper> riders)
        {
            // A null list is stored as an empty one, so AllRiders is never null after a reload and
            // the list shows no rows.
            AllRiders = riders ?? new List<RiderWrapper>();
            IEnumerable<RiderWrapper> shown = AllRiders;
            // All, and any other value, leaves the set unfiltered; riders whose gender is neither
            // Male nor Female appear only then.
            switch (RidersListView.GenderFilter)
            {
                case GenderFilter.Men:
                    shown = shown.Where(r => r.Gender == UserGender.Male);
                    break;
                case GenderFilter.Women:
                    shown = shown.Where(r => r.Gender == UserGender.Female);
                    break;
            }
            RidersListView.SetRiders(shown.ToList());
        }

        /// <summary>
        /// Refreshes the rows shown (their ranks change as the riders move).
        /// </summary>
        public void UpdateVisibleRiders()
        {
            RidersListView.UpdateVisibleItems();
        }

        public float GetViewHeight()
        {
            // The header, one row height per visible row and a bottom inset: for desktop, 64 + 10
            // × RiderListViewItem.ViewHeight + 10.
            return HeaderHeight + VisibleRows * RiderListViewItem.ViewHeight + Inset;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            GenderFilterSelectionDropdown.Top = Inset;
            GenderFilterSelectionDropdown.Right = Width - Inset;
            // The dropdown is placed first because its Left is read here; the field fills from the
            // left inset to one inset before the dropdown, clamped to zero on narrow panels, and
            // takes the dropdown's height.
            SearchInputField.Size = new Vector2(Mathf.Max(0, GenderFilterSelectionDropdown.Left - 2 * Inset), GenderFilterSelectionDropdown.Height);
            SearchInputField.Left = Inset;
            SearchInputField.Top = Inset;
            // The list fills the rest below the header, less a bottom inset, and never gets a
            // negative height.
            RidersListView.Size = new Vector2(Width, Mathf.Max(0, Height - HeaderHeight - Inset));
            RidersListView.Top = HeaderHeight;
        }
    }
}
