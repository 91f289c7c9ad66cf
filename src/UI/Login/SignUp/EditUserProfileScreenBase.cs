/*
 * Profile form shown during sign-up, with a nickname field, gender and unit toggles, date of
 * birth, weight, a country picker and a continue button. The view builds and places the widgets.
 * An EditUserProfileScreenController, added as a component in Awake, supplies the IP country guess
 * and the weight unit, and validates and sends the profile. The public OnValidation and
 * UnavailableUsername push errors back into the form. Opening the country picker swaps the form
 * for a full list through HideCountries. Each interaction reports the active widget to the
 * abstract SelectedInputChanged.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;
using System.Linq;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using PeldaRia.UI.ToggleBar;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Action = System.Action;

namespace Sydenor.UI.Login.SignUp {
    public abstract class EditUserProfileScreenBase : BaseSignUpScreen {

        protected const int Inset = 72;

        private EditUserProfileScreenController Controller { get; set; }

        /// <summary>
        /// Each widget is added once in Initialize, so running Initialize a second time would throw
        /// on duplicate keys.
        /// </summary>
        protected readonly Dictionary<UIRect, string> inputHints = new Dictionary<UIRect, string>();

        protected UILabel detailsLabel;
        protected UIErrorHighlightedInputField userNameInput;
        protected UIInputField genderInputField;
        protected UIToggleBar genderToggleBar;
        protected UIInputField unitsInputField;
        protected UIToggleBar unitsToggleBar;
        protected UIDatePicker dateOfBirthPicker;
        protected UIErrorHighlightedInputField weightInput;
        protected UIButton countrySelectionButton;
        protected UIErrorHighlightedInputField countryInput;
        protected UIImage countryInputArrow;
        protected UIButton ContinueButton { get; private set; }

        protected UIView countriesListViewHeader;
        protected UILabel countriesListViewHeaderLabel;
        protected UIListView countriesListView;

        /// <summary>
        /// Row of the chosen country in the data source; ShowCountries scrolls back to it. It stays
        /// 0 until a country is chosen, so the list first opens at the top.
        /// </summary>
        private int selectedCountryIndex;

        #region BaseScreen
        protected override void Awake()
        {
            base.Awake();

            Controller = AddComponent<EditUserProfileScreenController>();
        }

        protected override void Update()
        {
            base.Update();

            // Checked every frame: once the user focuses the weight field again, its error is
            // cleared.
            RemoveErrorIfFocused(weightInput);
        }

        protected override void Initialize() {
            base.Initialize();
            
            userNameInput = InputFieldFactory.CreateErrorHighlighted(transform);
            userNameInput.Height = 44;
            userNameInput.PlaceholderText = I18n.Other.Get("signupNicknamePlaceholder");
            userNameInput.name = nameof(userNameInput);
            userNameInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            userNameInput.OnValueChanged.AddListener(OnUsernameValueChanged);

            userNameInput.OnSelected.AddListener(_ => SelectedInputChanged(userNameInput));

            inputHints.Add(userNameInput,I18n.Other.Get("editUserProfileUsernameHint"));


            detailsLabel = LabelFactory.Create(transform, 40);
            detailsLabel.name = nameof(detailsLabel);
            detailsLabel.Text = I18n.Other.Get("userProfileDetailsLabel");

            genderInputField = InputFieldFactory.Create(transform);
            genderInputField.name = nameof(genderInputField);
            genderInputField.PlaceholderText = I18n.Other.Get("userProfileGenderPlaceholder");
            // The gender and units fields are disabled, non-raycast input boxes that only frame
            // the toggle bar placed inside them, so clicks reach the toggle bar.
            genderInputField.RaycastTarget = false;
            genderInputField.InputFieldComponent.enabled = false;
            genderInputField.Height = 44;

            genderToggleBar = ToggleBarFactory.Create(genderInputField.transform);
            genderToggleBar.name = nameof(genderToggleBar);
            // This listener is registered before AddTextItems, so each item it adds also reports a
            // click as selecting the gender field.
            genderToggleBar.OnItemAdded.AddListener(i =>
                i.OnItemClicked.AddListener(_ => SelectedInputChanged(genderInputField)));
            genderToggleBar.AddTextItems(new[] {
                I18n.Other.Get("userProfileGenderMale"), 
                I18n.Other.Get("userProfileGenderFemale")});
            SetToggleBarStyle(genderToggleBar);
            // Index 0 is male; GetGender and Set rely on this item order.
            genderToggleBar.SelectedIndex = 0;
            genderToggleBar.OnValueChanged.AddListener(_ => SelectedInputChanged(genderInputField));
            genderToggleBar.OnSelected.AddListener(_ => SelectedInputChanged(genderInputField));

            inputHints.Add(genderInputField, I18n.Other.Get("editUserProfileGenderHint"));

            unitsInputField = InputFieldFactory.Create(transform);
            unitsInputField.name = nameof(unitsInputField);
            unitsInputField.PlaceholderText = I18n.Other.Get("userProfileUnitsPlaceholder");
            unitsInputField.RaycastTarget = false;
            unitsInputField.InputFieldComponent.enabled = false;
            unitsInputField.Height = 44;

            unitsToggleBar = ToggleBarFactory.Create(unitsInputField.transform);
            unitsToggleBar.OnItemAdded.AddListener(i =>
                i.OnItemClicked.AddListener(_ => SelectedInputChanged(unitsInputField)));
            unitsToggleBar.AddTextItems(new[] {
                I18n.Other.Get("userProfileUnitsMetric"), 
                I18n.Other.Get("userProfileUnitsImperial")});
            unitsToggleBar.name = nameof(unitsToggleBar);
            SetToggleBarStyle(unitsToggleBar);
            // Index 0 is metric, which matches GetUnits and SetWeightUnit.
            unitsToggleBar.SelectedIndex = 0;
            unitsToggleBar.OnValueChanged.AddListener(OnUnitsToggleBarValueChanged);
            unitsToggleBar.OnSelected.AddListener(_ => SelectedInputChanged(unitsInputField));

            inputHints.Add(unitsInputField, I18n.Other.Get("editUserProfileUnitsHint"));

            dateOfBirthPicker = DatePickerFactory.Create(
                transform, 
                I18n.General.Get("dateOfBirthLabel"), 
                string.Empty);
            dateOfBirthPicker.ErrorMessageText = I18n.General.Get("invalidDateErrorMessage");
            // Lays the form out again when the date error text appears or disappears, so the
            // spacing around it is recomputed.
            dateOfBirthPicker.ErrorMessageVisibilityChanged = LayoutChildren;
            dateOfBirthPicker.OnClick = () => SelectedInputChanged(dateOfBirthPicker);
            dateOfBirthPicker.OnSelect = () => SelectedInputChanged(dateOfBirthPicker);

            inputHints.Add(dateOfBirthPicker, I18n.Other.Get("editUserProfileDateOfBirthHint"));

            weightInput = InputFieldFactory.CreateErrorHighlighted(transform);
            weightInput.name = nameof(weightInput);
            weightInput.ContentType = TMP_InputField.ContentType.DecimalNumber;
            weightInput.KeyboardType = TouchScreenKeyboardType.DecimalPad;
            weightInput.PlaceholderText = I18n.Other.Get("userProfileWeightPlaceholder");
            weightInput.Height = 44;
            weightInput.OnSelected.AddListener(_ => SelectedInputChanged(weightInput));
            weightInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;

            inputHints.Add(weightInput, I18n.Other.Get("editUserProfileWeightHint"));

            countryInput = InputFieldFactory.CreateErrorHighlighted(transform);
            countryInput.name = nameof(countryInput);
            countryInput.PlaceholderText = I18n.Other.Get("countrySelectionPlaceholderText");
            countryInput.Height = 44;
            countryInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            // Read-only: the country can only be chosen through the transparent button placed over
            // the field, which opens the list.
            countryInput.InputFieldComponent.readOnly = true;

            inputHints.Add(countryInput, I18n.Other.Get("editUserProfileCountryHint"));

            countryInputArrow = UIRect.Create<UIImage>();
            countryInputArrow.Parent = countryInput.transform;
            countryInputArrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-down");
            countryInputArrow.Color = Colors.Black;
            countryInputArrow.Size = DropdownFactory.IconSize;
            
            countrySelectionButton = ButtonFactory.CreateTransparent(countryInput.transform);
            countrySelectionButton.Height = 44;
            countrySelectionButton.SetCornerRadius(float.MaxValue);
            countrySelectionButton.OnClick.AddListener(ShowCountries);
            countrySelectionButton.OnSelected.AddListener(_ => SelectedInputChanged(countryInput));

            ContinueButton = CreateContinueButton(transform);
            ContinueButton.OnClick.AddListener(OnContinueButtonClick);


            //Countries list selection:
            
            countriesListViewHeader = UIRect.Create<UIView>(transform, nameof(countriesListViewHeader));
            countriesListViewHeader.BackgroundColor = Colors.Black;
            countriesListViewHeader.CornerRadius = new Vector4(16, 16, 0, 0);
            countriesListViewHeader.Hidden = true;

            countriesListViewHeaderLabel = LabelFactory.Create(countriesListViewHeader.transform, 25);
            countriesListViewHeaderLabel.Color = Colors.White;
            countriesListViewHeaderLabel.Text = I18n.Other.Get("countrySelectionHeaderText");
            countriesListViewHeaderLabel.Hidden = true;

            countriesListView = UIRect.Create<UIListView>(transform, nameof(countriesListView));
            countriesListView.Hidden = true;
            countriesListView.CornerRadius = new Vector4(0, 0, 16, 16);
            countriesListView.BackgroundColor = Colors.Black80;
            countriesListView.DataSource = new CountriesListViewDataSource();
            countriesListView.OnItemSelected.AddListener(OnCountrySelected);
            countriesListView.SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(countriesListView);

            // Starts the IP lookup without awaiting it. Every widget must exist by now, because
            // the continuation touches the toggle bar, the weight field and the list.
            SetCountryAndUnitByIp();
        }
        #endregion
        
        /// <summary>
        /// The weight unit is applied even when the country code is null, using whatever the
        /// controller maps that to; only the country preselection is skipped. A code missing from
        /// the local list is logged and leaves the country field empty. Example: a code found at
        /// row 12 selects row 12 in the list and writes that country's name into the field.
        /// </summary>
        private async void SetCountryAndUnitByIp()
        {
            var dataSource = (CountriesListViewDataSource) countriesListView.DataSource;
            var countryCode = await  Controller.GetCountryCodeByIp();
            var weightUnit = Controller.GetWeightUnitByCountry(countryCode); 
            SetWeightUnit(weightUnit);
            UpdateWeightInputPlaceholder();
            if ( countryCode == null)
            {
                return;
            }
            
            var countryIndex = dataSource.Data.ToList().FindIndex(country => country.TwoLetterCode == countryCode);
            
            if (countryIndex == -1)
            {
                log.Error("GeoIp Mapping Error. Provided GeoIp Country name not found in app local country list.");
                return;
            }

            countriesListView.SelectItem(new ListViewPath(0, countryIndex));
            SelectCountry(countryIndex);
        }


        private void SetWeightUnit(Unit unit)
        {
            // Kilogram selects index 0 (metric); any other unit selects index 1.
            unitsToggleBar.SelectedIndex = unit == Unit.Kilogram ? 0 : 1;
        }

        public string GetUserName()
        {
            return userNameInput.Text;
        }

        public UserGender GetGender()
        {
            // Any index other than 0 counts as female.
            return  genderToggleBar.SelectedIndex == 0 ? UserGender.Male : UserGender.Female;
        }

        public UnitSystem GetUnits()
        {
            return unitsToggleBar.SelectedIndex == 0 ? UnitSystem.Metric : UnitSystem.English;
        }

        public string GetWeight()
        {
            return weightInput.Text;
        }

        public DateTime GetDateOfBirth()
        {
            return dateOfBirthPicker.Date;
        }

        public string CountrySelectionText
        {
            get => countryInput.Text ;
            set => countryInput.Text = value;
        }

        /// <summary>
        /// Also refreshes the weight placeholder and reports the username field as the current
        /// selection.
        /// </summary>
        public void Set(UserGender gender) {
            genderToggleBar.SelectedIndex = gender == UserGender.Male ? 0 : 1;
            UpdateWeightInputPlaceholder();
            SelectedInputChanged(userNameInput);
        }

        /// <summary>
        /// Passing false shows the list and hides the form. Reloading redraws the selection colours
        /// before the list scrolls to the chosen row.
        /// </summary>
        private void ShowCountries()
        {
            HideCountries(false);
            countriesListView.ReloadData();
            countriesListView.ScrollToPath(new ListViewPath(0, selectedCountryIndex));
        }

        /// <summary>
        /// Choosing a row also clears any earlier country error.
        /// </summary>
        private void OnCountrySelected(int section, int row)
        {
            SelectCountry(row);
            HideCountries();
            countryInput.SetError(false, null);
        }

        /// <summary>
        /// Writes the country name into the field and passes the two-letter code to the controller;
        /// index must be a valid row of Data.
        /// </summary>
        private void SelectCountry(int index)
        {
            selectedCountryIndex = index;
            var dataSource = (CountriesListViewDataSource)countriesListView.DataSource;
            var country = dataSource.Data[index];
            CountrySelectionText = country.Name;
            Controller.OnCountrySelected(country.TwoLetterCode);
        }

        /// <summary>
        /// hide = true shows the form and hides the list; false does the reverse. Each form widget
        /// is listed here by name, so a new form widget must be added to this list or it stays
        /// visible over the country list.
        /// </summary>
        public virtual void HideCountries(bool hide = true) {
            userNameInput.Hidden = !hide;
            detailsLabel.Hidden = !hide;
            genderInputField.Hidden = !hide;
            genderToggleBar.Hidden = !hide;
            weightInput.Hidden = !hide;
            unitsInputField.Hidden = !hide;
            dateOfBirthPicker.Hidden = !hide;
            countryInput.Hidden = !hide;
            countrySelectionButton.Hidden = !hide;
            countryInputArrow.Hidden = !hide;
            ContinueButton.Hidden = !hide;
            countriesListView.Hidden = hide;
            countriesListViewHeader.Hidden = hide;
            countriesListViewHeaderLabel.Hidden = hide;
        }
        
        /// <summary>
        /// If validation fails, the method returns before the button is disabled. The button stays
        /// disabled while the profile is sent, so it cannot be sent twice. API errors show the
        /// server's message and other exceptions their own message. The button is enabled again
        /// unless the screen was destroyed during the await.
        /// </summary>
        private async void OnContinueButtonClick()
        {
            if (!Controller.ValidateInputData())
            {
                return;
            }

            ContinueButton.Interactable = false;

            try
            {
                await Controller.SendAndActivateUserProfile();
                
            }
            catch (ApiErrorException ex)
            {
                FlashMessageFactory.CreateError(ex.Error.Message).Show();
            }
            catch (Exception ex)
            {
                FlashMessageFactory.CreateError(ex.Message).Show();
            }
            finally
            {
                if (!IsDestroyed())
                {
                    ContinueButton.Interactable = true;
                }
            }
        }

        /// <summary>
        /// Each field's error follows the validator's message for its key; a null message means
        /// valid and clears the error.
        /// </summary>
        public void OnValidation(EditProfileInputValidator validator) {
            var message = validator.GetErrorMessage(EditProfileInputValidator.InputWeight);
            weightInput.SetError(message != null, message);

            message = validator.GetErrorMessage(EditProfileInputValidator.InputNickname);
            userNameInput.SetError(message != null, message);

            message = validator.GetErrorMessage(EditProfileInputValidator.InputCountry);
            countryInput.SetError(message != null, message);

            dateOfBirthPicker.ValidateAndShowError();

            var dateOfBirth = dateOfBirthPicker.Date;
            // DateTime.MinValue means no date is set and is skipped. Example: for someone who
            // turns 15 next month, birth date plus 15 years is still later than now, so the
            // minimum-age message is shown.
            if (dateOfBirth > DateTime.MinValue && dateOfBirth.AddYears(15) > DateTime.Now )
            {
                FlashMessageFactory.CreateError(I18n.General.Get("minimumAgeErrorMessage")).Show();
            }

            // Lays out again once every error label is set, so the error spacing applies at once.
            LayoutChildren();
        }

        public void UnavailableUsername() {
            userNameInput.SetError(true, I18n.Other.Get("unavailableUsernameErrorMessage"));
            LayoutChildren();
        }

        /// <summary>
        /// Passes each text change to the controller, then clears any existing error while the
        /// field is focused.
        /// </summary>
        private void OnUsernameValueChanged(string change)
        {
            Controller.UsernameTextChanged(change);
            RemoveErrorIfFocused(userNameInput);
        }

        private void OnUnitsToggleBarValueChanged(int index)
        {
            SelectedInputChanged(unitsInputField);
            UpdateWeightInputPlaceholder();
        }

        /// <summary>
        /// The unit comes from Controller.WeightUnit, not from the toggle index. The placeholder is
        /// the localized weight text followed by the formatted unit in square brackets.
        /// </summary>
        private void UpdateWeightInputPlaceholder()
        {
            string weightUnitString = UnitFormatter.FormatUnit(Controller.WeightUnit);
            weightInput.PlaceholderText = $"{I18n.Other.Get("userProfileWeightPlaceholder")} [{weightUnitString}]";
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            genderToggleBar.SetPreferredWidth();
            unitsToggleBar.SetPreferredWidth();


            // Only the header size is set here; the method gives no other form widget a position.
            countriesListViewHeader.Size = new Vector2(Width, 73);
        }

        /// <summary>
        /// Receives the widget the user last clicked, selected or edited.
        /// </summary>
        protected abstract void SelectedInputChanged(UIRect selectedInput);
    }
}
