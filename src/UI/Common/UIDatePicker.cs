/*
 * Lets the user enter a date through three dropdowns for day, month and year. Each has a
 * placeholder item at index 0 with the real choices after it. Because of that placeholder, the
 * selected day and month indices equal the day and month numbers, while the year is read back from
 * the dropdown's label text. Every selection change recolors its dropdown, and after Start it also
 * revalidates the date. Validation shows or hides the error label and border, and raises
 * ErrorMessageVisibilityChanged only when that visibility flips. Date gives DateTime.MinValue
 * while the selection is incomplete or not a real calendar date.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common
{
    public class UIDatePicker : UIView
    {
        /// <summary>
        /// UpdateDropdownColors applies the NotSelected pair while a dropdown shows its placeholder
        /// and the Selected pair otherwise.
        /// </summary>
        public Color NotSelectedBackgroundColor { get; set; } = Color.gray;
        public Color SelectedBackgroundColor { get; set; } = Color.white;
        public Color NotSelectedForegroundColor { get; set; } = Color.black;
        public Color SelectedForegroundColor { get; set; } = Color.black;
        public UILabel Label { get; private set; }
        public UILabel ErrorLabel { get; private set; }
        public UIDropdown DayDropdown { get; private set; }
        public UIDropdown MonthDropdown { get; private set; }
        public UIDropdown YearDropdown { get; private set; }
        public Action OnClick { get; set; }
        public Action OnSelect { get; set; }
        public Action ErrorMessageVisibilityChanged { get; set; }

        /// <summary>
        /// Width handed to ErrorLabel.TrimSize whenever the error text changes; zero means none was
        /// set, and the label then trims to its text alone.
        /// </summary>
        private float errorLabelWidth;

        private const int MaxItemsHeight = 200;
        private const int MinDay = 1;
        private const int MaxDay = 31;
        /// <summary>
        /// Static readonly values are computed once, when the type is first used, giving a 101-year
        /// range that ends at that year.
        /// </summary>
        private static readonly int MinYear = DateTime.Now.Year - 100;
        private static readonly int MaxYear = DateTime.Now.Year;
        /// <summary>
        /// Month names are translated once at type initialization; the dropdown shows only their
        /// first three characters.
        /// </summary>
        private static readonly string[] months = {
            I18n.General.Get("january"),
            I18n.General.Get("february"),
            I18n.General.Get("march"),
            I18n.General.Get("april"),
            I18n.General.Get("may"),
            I18n.General.Get("june"),
            I18n.General.Get("july"),
            I18n.General.Get("august"),
            I18n.General.Get("september"),
            I18n.General.Get("october"),
            I18n.General.Get("november"),
            I18n.General.Get("december")
        };

        public float ErrorLabelTextSize
        {
            get => ErrorLabel.FontSize;
            set => ErrorLabel.FontSize = value;
        }

        public float ErrorLabelLineSpacing
        {
            get => ErrorLabel.TextComponent.lineSpacing;
            set => ErrorLabel.TextComponent.lineSpacing = value;
        }

        public string LabelText
        {
            get => Label.Text;
            set
            {
                Label.Text = value;
                Label.TrimSize();
            }
        }

        public string ErrorMessageText
        {
            get => ErrorLabel.Text;
            set
            {
                ErrorLabel.Text = value;
                if (errorLabelWidth.Equals(0))
                {
                    ErrorLabel.TrimSize();
                }
                else
                {
                    ErrorLabel.TrimSize(errorLabelWidth);
                }
            } 
        }

        public DateTime Date
        {
            get
            {
                if (!ValidateInputDate())
                {
                    // MinValue stands for "no valid date", so callers have to check for it.
                    return DateTime.MinValue;
                }
                
                // Indices are used directly as numbers because index 0 is the placeholder: index 3
                // in the month dropdown is March.
                var day = DayDropdown.SelectedIndex;
                var month = MonthDropdown.SelectedIndex;
                // The year is parsed from the visible label rather than the index, since the years
                // are listed newest first.
                return new DateTime(int.Parse(YearDropdown.Label.Text), month, day);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Color.white;
            Label = UIRect.Create<UILabel>(transform, "Label");
            Label.TrimSize();
            Label.Alignment = TextAnchor.MiddleLeft;
            Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;
            Label.Color = Color.black;
            
            ErrorLabel = UIRect.Create<UILabel>(transform, "ErrorLabel");
            ErrorLabel.TrimSize();
            ErrorLabel.Alignment = TextAnchor.MiddleCenter;
            ErrorLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            ErrorLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            // Hidden until validation first fails.
            ErrorLabel.Active = false;

            DayDropdown = DropdownFactory.Create(transform, "DayDropdown", ButtonSize.Plain);
            DayDropdown.MaxHeight = MaxItemsHeight;
            DayDropdown.Width = 45;
            DayDropdown.OnItemAdded.AddListener(i => { i.Label.FontSize = 14; });
            DayDropdown.OnValueChanged.AddListener(_ => UpdateDropdownColors(DayDropdown));

            MonthDropdown = DropdownFactory.Create(transform, "MonthDropdown", ButtonSize.Plain);
            MonthDropdown.MaxHeight = MaxItemsHeight;
            MonthDropdown.Width = 45;
            MonthDropdown.OnItemAdded.AddListener(i => { i.Label.FontSize = 14; });
            MonthDropdown.OnValueChanged.AddListener(_ => UpdateDropdownColors(MonthDropdown));

            YearDropdown = DropdownFactory.Create(transform, "YearDropdown", ButtonSize.Plain);
            YearDropdown.MaxHeight = MaxItemsHeight;
            YearDropdown.Width = 80;
            YearDropdown.OnItemAdded.AddListener(i => { i.Label.FontSize = 14;});
            YearDropdown.OnValueChanged.AddListener(_ => UpdateDropdownColors(YearDropdown));
            Size = new Vector2(200, 40);

            // Days 1 to 31 are listed for every month, so index i is always day i; combinations
            // such as 31 April are left for validation to reject.
            DayDropdown.AddItem(I18n.General.Get("dayShortcut"));
            for (var i = MinDay; i <= MaxDay; i++)
            {
                DayDropdown.AddItem(i.ToString());
            }

            MonthDropdown.AddItem(I18n.General.Get("monthShortcut"));
            foreach (var part in months)
            {
                MonthDropdown.AddItem(part.Substring(0, 3));
            }

            YearDropdown.AddItem(I18n.General.Get("yearShortcut"));
            // Newest first, so index 1 is the current year and index 101 is MinYear.
            for (var i = MaxYear; i >= MinYear; i--)
            {
                YearDropdown.AddItem(i.ToString());
            }

        }

        protected override void Start()
        {
            // The placeholders are selected before the validation listeners are attached, so any
            // change event these resets raise does not run validation. Validation starts with the
            // user's first change.
            DayDropdown.SelectedIndex = 0;
            MonthDropdown.SelectedIndex = 0;
            YearDropdown.SelectedIndex = 0;
            
            DayDropdown.OnValueChanged.AddListener(_ => ValidateAndShowError());
            DayDropdown.OnClick.AddListener(() => OnClick?.Invoke());
            DayDropdown.OnSelected.AddListener(_ => OnSelect?.Invoke());
            MonthDropdown.OnValueChanged.AddListener(_ => ValidateAndShowError());
            MonthDropdown.OnClick.AddListener(() => OnClick?.Invoke());
            MonthDropdown.OnSelected.AddListener(_ => OnSelect?.Invoke());
            YearDropdown.OnValueChanged.AddListener(_ => ValidateAndShowError());
            YearDropdown.OnClick.AddListener(() => OnClick?.Invoke());
            YearDropdown.OnSelected.AddListener(_ => OnSelect?.Invoke());
        }

        private void UpdateDropdownColors(UIDropdown dropdown)
        {
            // Index 0 means the placeholder is still showing.
            dropdown.BackgroundColor = dropdown.SelectedIndex == 0 ? NotSelectedBackgroundColor : SelectedBackgroundColor;
            dropdown.Label.Color = dropdown.SelectedIndex == 0 ? NotSelectedForegroundColor : SelectedForegroundColor;
        }

        public void ValidateAndShowError()
        {
            var isValidDate = ValidateInputDate();
            // When Hidden already equals the validity, the label already shows the right state, so
            // repeated valid or invalid selections change nothing and raise no event.
            if(ErrorLabel.Hidden == isValidDate)
                return;
            
            ErrorLabel.Hidden = isValidDate;
            // A 2-unit border marks an invalid date.
            BorderWidth = isValidDate ? 0 : 2;
            ErrorMessageVisibilityChanged?.Invoke();
        }

        private bool ValidateInputDate()
        {
            var day = DayDropdown.SelectedIndex;
            if (day == 0)
                return false;
            
            var month = MonthDropdown.SelectedIndex;
            if (month == 0)
                return false;
            
            if (YearDropdown.SelectedIndex == 0)
                return false;
            
            // The year comes from the label text, and an unparsable label counts as invalid.
            if (!int.TryParse(YearDropdown.Label.Text, out var year))
                return false;

            try
            {
                // The constructor rejects combinations such as day 31 of month 4, or day 29 of
                // month 2 in a non-leap year, by throwing ArgumentOutOfRangeException, which is
                // turned into false.
                _ = new DateTime(year, month, day);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            return true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Label.TrimSize();
            Label.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
            // The year dropdown is placed first because month and day are positioned from its left
            // edge, 10 units apart, sharing its vertical center.
            YearDropdown.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10, 0);
            MonthDropdown.Right = YearDropdown.Left - 10;
            MonthDropdown.CenterY = YearDropdown.CenterY;
            DayDropdown.Right = MonthDropdown.Left - 10;
            DayDropdown.CenterY = MonthDropdown.CenterY;
            ErrorLabel.Layout(0.50f, 1, 0.50f, 0, 0f, 0f, 0f, 0f);
        }

        public void SetErrorLabelTrimWidthLayout(float width)
        {
            // Stored so that later ErrorMessageText changes trim to the same width.
            errorLabelWidth = width;

            ErrorLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            // Vertical overflow lets wrapped error text extend below the label's bounds.
            ErrorLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            ErrorLabel.TrimSize(width);
        }
    }
}
