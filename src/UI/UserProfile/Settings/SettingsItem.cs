/*
 * Draws one row of the personal settings list: a right-aligned title column, an optional icon and
 * a value label. Rows made editable also get an inline numeric field, a save button and an error
 * label. Clicking an editable row opens the field; SaveChanges parses and range-checks the typed
 * value, hands it to the callback given in SetEditable and then shows the label again. A static
 * reference tracks the one row being edited across all instances, so opening one row closes
 * another, and a per-frame check ends editing when focus moves elsewhere. Hover, selection and
 * deselection switch the row between normal and highlighted styling.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsItem : UIButton
    {
        #region CONSTANTS

        /// <summary>
        /// Row size applied in Initialize. SettingsView adds up row heights to size itself, so
        /// changing this changes the height of the whole list.
        /// </summary>
        private const float ReferenceWidth = 976f;
        private const float ReferenceHeight = 88f;
        
        /// <summary>
        /// Column width used until a parent calls SetTitleColumnWidth with a measured value.
        /// </summary>
        private const float DefaultTitleColumnWidth = 194f;
        
        /// <summary>
        /// The title's right edge sits at the column width minus the right inset, and the value
        /// starts at the column width plus the right inset, so 40 units separate them. Both insets
        /// are also added into the preferred column width.
        /// </summary>
        private const float TitleColumnLeftInset = 40f;
        private const float TitleColumnRightInset = 20f;
        
        private const string PencilIconPath = "Images/Workouts/Icons/icon-pencil";

        #endregion

        #region PUBLIC

        public UIInputField EditField { get; private set; }
        public UIButton SaveButton { get; private set; }
        
        #endregion
        
        #region PRIVATE

        private UIImage titleIcon;
        private UILabel titleLabel;
        private UILabel valueLabel;
        private UILabel wrongValueLabel;
        private UIImage editIcon;
        private UIView topSeparatorView;
        private UIView bottomSeparatorView;

        private float titleColumnWidth;
        
        private bool isEditable;
        /// <summary>
        /// Shared by every row, so at most one row is recorded as being edited. StartEdit replaces
        /// it, and OnDeselect clears it only if it still points at that row.
        /// </summary>
        private static SettingsItem currentlyEditedSettingsItem = null;
        
        /// <summary>
        /// Holds Time.time plus 0.05 s from the last activation. OnDeselect calls before that
        /// moment are ignored, and ActivateClick does nothing again until the moment has passed.
        /// </summary>
        private float deselectTimeProtection = 0f; // FIX: value for this item is changed when item is deselected by click on save

        /// <summary>
        /// These bounds and the callback keep their defaults until SetEditable runs; SaveChanges
        /// depends on them.
        /// </summary>
        private int minimalValue = 0;
        private int maximalValue = 0;
        private System.Action<double> changeValueAction = null;

        #endregion
        
        #region INITIALIZATION
        
        protected override void Initialize()
        {
            base.Initialize();
            
            titleColumnWidth = DefaultTitleColumnWidth;
            
            Size = new Vector2(ReferenceWidth, ReferenceHeight);

            titleIcon = Create<UIImage>(transform);
            titleIcon.name = "titleIcon";
            titleIcon.Size = new Vector2(32, 32);
            titleIcon.Hidden = true;
            
            titleLabel = Factories.LabelFactory.Create(transform);
            titleLabel.name = "titleLabel";
            titleLabel.Alignment = TextAnchor.MiddleRight;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            titleLabel.Font = Fonts.Workouts.Roboto400;
            titleLabel.FontSize = 24.0f;
            titleLabel.Color = Colors.Workouts.White40;
            
            valueLabel = Factories.LabelFactory.Create(transform);
            valueLabel.name = "valueLabel";
            valueLabel.Alignment = TextAnchor.MiddleLeft;
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            valueLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            valueLabel.Font = Fonts.Workouts.Roboto700;
            valueLabel.FontSize = 24.0f;
            valueLabel.Color = Colors.Workouts.White;
            
            wrongValueLabel = Factories.LabelFactory.Create(transform);
            wrongValueLabel.name = "wrongValueLabel";
            wrongValueLabel.Alignment = TextAnchor.MiddleRight;
            wrongValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            wrongValueLabel.Font = Fonts.Workouts.Roboto400;
            wrongValueLabel.FontSize = 16.0f;
            wrongValueLabel.Color = Colors.Workouts.ImperialRed;
            wrongValueLabel.Hidden = true;
            
            editIcon = Create<UIImage>(transform);
            editIcon.Sprite = Resources.Load<Sprite>(PencilIconPath);
            editIcon.name = "editIcon";
            editIcon.Size = new Vector2(32, 32);
            
            SaveButton = ButtonFactory.Workouts.CreateJonquil(transform, I18n.Other.Get("save"), null, ButtonSize.Small, Factories.ButtonFactory.Workouts.ButtonStyle.Plain);
            SaveButton.Label.FontSize = 16.0f;
            // A save click and Enter in the field both go through SaveChanges, so mouse and
            // keyboard input get the same validation.
            SaveButton.OnClick.AddListener(SaveChanges);
            SaveButton.Hidden = true;

            topSeparatorView = Create<UIView>(transform);
            topSeparatorView.name = "topSeparatorView";
            topSeparatorView.Height = 1;
            
            bottomSeparatorView = Create<UIView>(transform);
            bottomSeparatorView.name = "bottomSeparatorView";
            bottomSeparatorView.Height = 1;
            
            EditField = Create<UIInputField>(transform);
            EditField.name = "EditField";
            EditField.BackgroundColor = Colors.Clear;
            // Limits typing to decimal numbers; on save the text is still checked with
            // double.TryParse.
            EditField.ContentType = TMP_InputField.ContentType.DecimalNumber;
            EditField.KeyboardType = TouchScreenKeyboardType.DecimalPad;
            EditField.Label.Font = Fonts.Workouts.Roboto700;
            EditField.Label.FontSize = 24.0f;
            EditField.Insets = new PeldaRia.UI.Insets(0, 0, 0, 0);
            EditField.Label.Color = Colors.White;
            EditField.Hidden = true;
            EditField.OnEnterPressed.AddListener((_) => { SaveChanges(); });
            
            OnClick.AddListener(ActivateClick);

            // Applies the resting look, so the edit icon and the top separator start hidden.
            SetNormalState();
        }
        
        #endregion
        
        #region EDIT CONFIGURATION
        
        /// <summary>
        /// Called every frame by SettingsViewController on desktop and tvOS; it does nothing unless
        /// some row is being edited.
        /// </summary>
        public static void UpdateNavigationForTvOS()
        {
            if (!!currentlyEditedSettingsItem)
            {
                currentlyEditedSettingsItem.CheckForDeselectOnTvOS();
            }
        }
        
        private void CheckForDeselectOnTvOS()
        {
            // Focus on the edit field, the save button or the row itself counts as still editing.
            // Anything else, including no selection at all, runs the deselect path with null event
            // data, which still respects the activation time guard.
            if (!(
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == EditField.gameObject ||
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == SaveButton.gameObject ||
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == gameObject
            )
            )
            {
                OnDeselect(null);
            }
        }
        
        /// <summary>
        /// Marks the row editable and stores the bounds, the error text and the callback. The error
        /// text is sized now so layout can place it left of the save button. Each call adds another
        /// MouseOverPointer component.
        /// </summary>
        public void SetEditable(int minValue, int maxValue, string wrongValueText, System.Action<double> changeValueAction)
        {
            isEditable = true;
            AddComponent<Sydenor.UI.Common.MouseOverPointer>();
            
            minimalValue = minValue;
            maximalValue = maxValue;
            wrongValueLabel.Text = wrongValueText;
            wrongValueLabel.TrimSize();
            this.changeValueAction = changeValueAction;
            
            NeedsLayoutChildren = true;
        }

        public void SetEditDisabledWithError(string errorText)
        {
            isEditable = false;
            wrongValueLabel.Text = errorText;
            wrongValueLabel.TrimSize();
            // Edit stays disabled and the error label shows at once.
            wrongValueLabel.Active = true;
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Opens the inline editor by swapping the value label for a focused field. Any other row
        /// that is still open is closed first, and then this row becomes the shared current one.
        /// </summary>
        private void StartEdit()
        {
            EditField.Hidden = false;
            valueLabel.Hidden = true;
            SaveButton.Hidden = false;
            if (!!currentlyEditedSettingsItem && currentlyEditedSettingsItem != this)
            {
                currentlyEditedSettingsItem.EndEdit();
            }
            currentlyEditedSettingsItem = this;
            
            // The field starts empty rather than filled with the current value.
            EditField.Text = "";
            EditField.ActivateInputField();
        }
        
        /// <summary>
        /// Parses with double.TryParse under the current culture and checks the range with
        /// VTMath.InBounds. Example with bounds 50 and 600: "250" goes to the callback and editing
        /// ends, while "700" or "abc" shows the error label, empties the field and focuses it again
        /// so the editor stays open.
        /// </summary>
        public void SaveChanges()
        {
            if (double.TryParse(EditField.Text, out double newValue) && VTMath.InBounds(newValue, minimalValue, maximalValue))
            {
                changeValueAction.Invoke(newValue);
                EndEdit();
            }
            else
            {
                wrongValueLabel.Hidden = false;
                EditField.Text = "";
                EditField.ActivateInputField();
            }
        }

        /// <summary>
        /// Only restores which children are visible. It does not reset currentlyEditedSettingsItem;
        /// OnDeselect or the next StartEdit takes care of that.
        /// </summary>
        public void EndEdit()
        {
            EditField.Hidden = true;
            SaveButton.Hidden = true;
            wrongValueLabel.Hidden = true;
            valueLabel.Hidden = false;
        }

        #endregion
        
        #region SETTERS

        public void SetIcon(Sprite icon)
        {
            titleIcon.Sprite = icon;
            // A null sprite hides the icon, which also leaves it out of the preferred width and
            // out of layout.
            titleIcon.Hidden = (icon == null);

            NeedsLayoutChildren = true;
        }
        
        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            titleLabel.TrimSize();
            
            NeedsLayoutChildren = true;
        }

        public void SetValue(string value)
        {
            valueLabel.Text = value;
            
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Returns early when the width is unchanged. SettingsView calls this on every layout pass,
        /// so without the check every row would be marked for re-layout each time.
        /// </summary>
        public void SetTitleColumnWidth(float width)
        {
            if (titleColumnWidth == width)
            {
                return;
            }

            titleColumnWidth = width;
            
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Width the title column needs for this row. Example: with no icon, a 120-wide title gives
        /// 120 + 40 + 20 = 180; with a 32-wide icon, the same title gives 32 + 16 + 120 + 60 = 228.
        /// A visible icon with an empty title leaves out the 16 gap.
        /// </summary>
        public float GetPreferredTitleColumnWidth()
        {
            float w = 0.0f;

            if (titleIcon.Hidden)
            {
                w += titleLabel.Width;
            }
            else
            {
                w += titleIcon.Width;
                if (titleLabel.Width > 0)
                {
                    w += 16;
                    w += titleLabel.Width;
                }
            }
            
            w += TitleColumnLeftInset;
            w += TitleColumnRightInset;
            
            return w;
        }
        
        #endregion
        
        #region INTERACTION
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            
            SetHighlightedState();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            
            SetNormalState();
        }
        
        private void ActivateClick()
        {
            // Only editable rows react, and only after the previous 0.05 s window has passed. The
            // new window stops a deselect that fires together with this click from closing the
            // editor that was just opened.
            if (isEditable && deselectTimeProtection < Time.time)
            {
                deselectTimeProtection = Time.time + 0.05f;
                SetHighlightedState();
                StartEdit();
            }
        }
        
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            
            SetHighlightedState();
        }
        
        /// <summary>
        /// Deselects inside the protection window are dropped completely, so neither the styling
        /// nor the editor changes. Otherwise the row returns to normal styling, closes its editor
        /// and releases the shared current-row reference if it holds it.
        /// </summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            if (Time.time < deselectTimeProtection) {
                return;
            }

            base.OnDeselect(eventData);
            
            SetNormalState();
            
            EndEdit();
            if (currentlyEditedSettingsItem == this)
            {
                currentlyEditedSettingsItem = null;
            }
        }
        
        /// <summary>
        /// In the resting look the top separator is hidden, so only the bottom separators draw the
        /// lines between neighbouring rows.
        /// </summary>
        private void SetNormalState()
        {
            BackgroundColor = Colors.Clear;

            topSeparatorView.Hidden = true;
            topSeparatorView.BackgroundColor = Colors.Workouts.Surface;
            bottomSeparatorView.BackgroundColor = Colors.Workouts.Surface;
            
            editIcon.Hidden = true;
        }
        
        private void SetHighlightedState()
        {
            BackgroundColor = Colors.Workouts.White8;
            
            topSeparatorView.Hidden = false;
            topSeparatorView.BackgroundColor = Colors.Workouts.White24;
            bottomSeparatorView.BackgroundColor = Colors.Workouts.White24;
            
            // The pencil shows only on rows that accept edits.
            editIcon.Hidden = !isEditable;
        }

        #endregion
        
        #region LAYOUT
        
        /// <summary>
        /// Example with the default column of 194 and a row of 976 x 88: the title's right edge is
        /// at 174, the value starts at 214, and the edit icon spans 916 to 948. The value width is
        /// then 916 - 214 - 16 = 686 and the edit field width is 916 - 214 - 64 = 638. Mathf.Max
        /// keeps both widths at zero or more on narrow rows.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Right = titleColumnWidth - TitleColumnRightInset;
            titleLabel.CenterY = Height / 2;

            if (!titleIcon.Hidden)
            {
                // The icon sits 16 left of the title, which matches the 16 counted in
                // GetPreferredTitleColumnWidth.
                titleIcon.Right = titleLabel.Left - 16;
                titleIcon.CenterY = Height / 2;
            }

            editIcon.Right = Width - 28;
            editIcon.CenterY = Height / 2;
            
            valueLabel.Left = titleColumnWidth + TitleColumnRightInset;
            valueLabel.CenterY = Height / 2;
            valueLabel.Width = Mathf.Max(0, editIcon.Left - valueLabel.Left - 16);
            valueLabel.Height = titleLabel.Height;
            
            EditField.Width = Mathf.Max(0, editIcon.Left - valueLabel.Left - 64f);
            EditField.Height = valueLabel.Height;
            EditField.Left = titleColumnWidth + TitleColumnRightInset;
            EditField.CenterY = Height / 2;
            EditField.Label.Height = valueLabel.Height;

            topSeparatorView.Width = Width;
            topSeparatorView.Left = 0;
            topSeparatorView.Top = 0;
            
            bottomSeparatorView.Width = Width;
            bottomSeparatorView.Left = 0;
            bottomSeparatorView.Bottom = Height;
            
            SaveButton.CenterY = Height / 2;
            SaveButton.Right = Width - 24;
            
            wrongValueLabel.Height = titleLabel.Height;
            wrongValueLabel.CenterY = Height / 2;
            // The error text is right-aligned 24 to the left of the save button.
            wrongValueLabel.Right = SaveButton.Left - 24;
        }
        
        #endregion
    }
}
