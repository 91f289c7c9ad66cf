/*
 * Holds the sort field and direction for the event lists plus a name search, and raises
 * FilterChanged whenever a sort or search button is pressed. Each sort button changes one setting
 * and keeps the other. Typing in the search field does not notify on its own; the text is read
 * only when Apply runs. Apply filters by name, sorts by the chosen key and returns a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Event;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Sort (start time or length, ascending or descending) and name search of the event lists;
    /// every change is reported through FilterChanged and Apply gives a list in the chosen form.
    /// </summary>
    public class EventsFilterView : UIView
    {
        /// <summary>
        /// Set by the owning view and may stay null; every call goes through ?.Invoke.
        /// </summary>
        public Action FilterChanged;

        public UIButton StartSortButton { get; private set; }
        public UIButton LengthSortButton { get; private set; }
        public UIButton AscendingButton { get; private set; }
        public UIButton DescendingButton { get; private set; }
        public UIButton SearchButton { get; private set; }
        public UIInputField SearchInput { get; private set; }

        /// <summary>
        /// Sorting starts by start time, ascending, until a button changes it.
        /// </summary>
        public bool SortByLength { get; private set; }
        public bool Ascending { get; private set; } = true;

        protected override void Initialize()
        {
            base.Initialize();

            StartSortButton = ButtonFactory.CreateTransparent(transform, I18n.Dashboard.Get("eventsSortStart"));
            StartSortButton.name = nameof(StartSortButton);
            // The two field buttons keep the current direction, and the two direction buttons keep
            // the current field.
            StartSortButton.OnClick.AddListener(() => SetSort(false, Ascending));
            LengthSortButton = ButtonFactory.CreateTransparent(transform, I18n.Dashboard.Get("eventsSortLength"));
            LengthSortButton.name = nameof(LengthSortButton);
            LengthSortButton.OnClick.AddListener(() => SetSort(true, Ascending));
            AscendingButton = ButtonFactory.CreateTransparent(transform, I18n.Dashboard.Get("eventsSortAscending"));
            AscendingButton.name = nameof(AscendingButton);
            AscendingButton.OnClick.AddListener(() => SetSort(SortByLength, true));
            DescendingButton = ButtonFactory.CreateTransparent(transform, I18n.Dashboard.Get("eventsSortDescending"));
            DescendingButton.name = nameof(DescendingButton);
            DescendingButton.OnClick.AddListener(() => SetSort(SortByLength, false));

            SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            SearchInput.name = nameof(SearchInput);
            SearchButton = ButtonFactory.CreateTransparent(transform, I18n.Dashboard.Get("eventsSearch"));
            SearchButton.name = nameof(SearchButton);
            // The search is applied only when this button is pressed.
            SearchButton.OnClick.AddListener(() => FilterChanged?.Invoke());
        }

        private void SetSort(bool byLength, bool ascending)
        {
            SortByLength = byLength;
            Ascending = ascending;
            // Raised even when nothing changed, for example when the active sort button is pressed
            // again.
            FilterChanged?.Invoke();
        }

        /// <summary>
        /// Events whose name contains the search text (case-insensitive), in the chosen order.
        /// </summary>
        public List<EventData> Apply(IEnumerable<EventData> events)
        {
            // Null text stays null and whitespace-only text becomes empty, and either one skips
            // the name filter.
            string search = SearchInput.Text?.Trim();
            IEnumerable<EventData> found = string.IsNullOrEmpty(search)
                ? events
                : events.Where(e => e.Name != null && e.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
            // Both keys are doubles so one Func can serve both: the distance as it is, and the
            // start time as UTC ticks.
            Func<EventData, double> key = SortByLength ? e => e.Distance : e => e.StartTimeUtc.Ticks;
            // LINQ ordering is stable, so events with equal keys keep their input order; ToList
            // returns a new list rather than the input.
            return (Ascending ? found.OrderBy(key) : found.OrderByDescending(key)).ToList();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float left = 0f;
            // The four sort buttons sit in a row 8 units apart, and afterwards left is 8 units
            // past the last one.
            foreach (UIButton button in new[] { StartSortButton, LengthSortButton, AscendingButton, DescendingButton })
            {
                button.SetPreferredWidth();
                button.Left = left;
                button.CenterY = Height / 2f;
                left = button.Right + 8f;
            }

            SearchButton.SetPreferredWidth();
            SearchButton.Right = Width;
            SearchButton.CenterY = Height / 2f;
            // The search field fills the gap between the last sort button and the search button,
            // with the width clamped at zero. If left is 308 and the button starts at 500, the
            // field is 500 - 8 - 308 = 184 wide.
            SearchInput.Size = new Vector2(Mathf.Max(0f, SearchButton.Left - 8f - left), SearchButton.Height);
            SearchInput.Left = left;
            SearchInput.CenterY = Height / 2f;
        }
    }
}
