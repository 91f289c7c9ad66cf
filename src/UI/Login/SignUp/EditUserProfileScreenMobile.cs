/*
 * Portrait phone layout with a single centred column 40 px narrower than the screen. One hint
 * label appears under the selected input, and its height pushes the following fields down.
 * SelectedInputChanged records which input is selected and requests a relayout. LayoutChildren
 * then places the fields top to bottom, each one's Top taken from the previous Bottom plus a gap
 * plus the offset LayoutHint returns.
 */
using Sydenor.UI.Factories;
using TMPro;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenMobile : EditUserProfileScreenBase
    {
        private UILabel hintLabel;
        /// <summary>
        /// Compared with each input's name in LayoutHint; empty means no hint is shown.
        /// </summary>
        private string selectedInputName = string.Empty;

        public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

        protected override void Initialize()
        {
            base.Initialize();

            detailsLabel.FontSize = 25;

            hintLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            hintLabel.name = "hintLabel";
            hintLabel.Color = Colors.White;
            hintLabel.Alignment = TextAnchor.UpperLeft;
            hintLabel.FontStyle = FontStyles.Italic;
        }

        protected override void SelectedInputChanged(UIRect selectedInput)
        {
            // No hint for this input: clearing the text and name makes LayoutHint return 0 for
            // every field.
            if (!inputHints.ContainsKey(selectedInput))
            {
                hintLabel.Text = string.Empty;
                selectedInputName = string.Empty;
                return;
            }

            hintLabel.Text = inputHints[selectedInput];
            selectedInputName = selectedInput.name;

            // A relayout places the hint and shifts the fields below it.
            NeedsLayoutChildren = true;
        }

        public override void HideCountries(bool hide = true)
        {
            base.HideCountries(hide);

            // The hint hides while the country list is open.
            hintLabel.Hidden = !hide;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            SydenorLogoImage.Layout(0.5f, 0, 0.5f, 0, 0, 32, 0, 0);
            detailsLabel.Width = Width;
            detailsLabel.Layout(0.5f, 0, 0.5f, 0, 0, 96, 0, 0);

            // 20 px of margin on each side of the column.
            const float margin = 20 * 2;

            userNameInput.Width = Width - margin;
            userNameInput.SetErrorLabelTrimWidthLayout(userNameInput.Width, 14);
            userNameInput.CenterX = CenterX;
            userNameInput.Top = detailsLabel.Bottom + 16;
            // The username error height is passed so the hint sits below the error text rather
            // than over it.
            float offset = LayoutHint(userNameInput, userNameInput.HasError ? userNameInput.ErrorLabel.Height : 0);

            genderInputField.Width = Width - margin;
            genderInputField.CenterX = CenterX;
            // Example: error label 20 high and a 30 px hint under the username gives a gap of 20 +
            // 8 plus 30 + 8, that is 66.
            genderInputField.Top = userNameInput.Bottom + (userNameInput.ErrorLabel.Active ? userNameInput.ErrorLabel.Height + 8 : 16) + offset;
            offset = LayoutHint(genderInputField);

            unitsInputField.Width = Width - margin;
            unitsInputField.CenterX = CenterX;
            unitsInputField.Top = genderInputField.Bottom + 16 + offset;
            offset = LayoutHint(unitsInputField);

            weightInput.Width = Width - margin;
            weightInput.SetErrorLabelTrimWidthLayout(weightInput.Width, 14);
            weightInput.CenterX = CenterX;
            weightInput.Top = unitsInputField.Bottom + 16 + offset;
            offset = LayoutHint(weightInput, weightInput.HasError ? weightInput.ErrorLabel.Height : 0);

            dateOfBirthPicker.Width = Width - margin;
            dateOfBirthPicker.CenterX = CenterX;
            dateOfBirthPicker.Top = weightInput.Bottom + (weightInput.ErrorLabel.Active ? weightInput.ErrorLabel.Height + 8 : 16) + offset;
            dateOfBirthPicker.ErrorLabelTextSize = 14;
            dateOfBirthPicker.SetErrorLabelTrimWidthLayout(dateOfBirthPicker.Width);
            offset = LayoutHint(dateOfBirthPicker, dateOfBirthPicker.ErrorLabel.Active ? dateOfBirthPicker.ErrorLabel.Height : 0);

            genderToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);
            unitsToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);

            countrySelectionButton.Width = Width - margin;
            countryInput.Width = Width - margin;
            countryInput.CenterX = CenterX;
            countryInput.Top = dateOfBirthPicker.Bottom + (dateOfBirthPicker.ErrorLabel.Active ? dateOfBirthPicker.ErrorLabel.Height + 8 : 16) + offset;
            countryInput.SetErrorLabelTrimWidthLayout(countryInput.Width, 14);
            countryInputArrow.Layout(1, 0.5f, 0.5f, 0.5f, 0, 0, 25, 0);
            // The returned offset is not used because nothing in the column sits below the country
            // input; the continue button is anchored to the screen bottom instead.
            LayoutHint(countryInput, countryInput.ErrorLabel.Active ? countryInput.ErrorLabel.Height : 0);

            ContinueButton.Width = Width - margin;
            // Anchored to the bottom-right corner with a 20 px inset.
            ContinueButton.Layout(1, 1, 1, 1, 0, 0, 20, 20);

            countriesListViewHeader.Width = Width - margin;
            countriesListViewHeader.Layout(0.5f, 0, 0.5f, 0, 0, 64 + SydenorLogoImage.Height, 0, 0);
            countriesListViewHeaderLabel.Size = countriesListViewHeader.Size;
            countriesListViewHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            countriesListView.Size = new Vector2(Width - 40, Height - 20 - countriesListViewHeader.Bottom);
            countriesListView.Layout(0.5f, 0, 0.5f, 0,
                                     0, 48 + SydenorLogoImage.Height + countriesListViewHeader.Height, 0, 0);
        }

        /// <summary>
        /// Places the hint under the input only if it is the selected one and returns the vertical
        /// space it takes (hint height plus 8); for any other input it returns 0. The offset moves
        /// the hint below an error label.
        /// </summary>
        private float LayoutHint(UIRect input, float offset = 0)
        {
            if (string.IsNullOrEmpty(selectedInputName))
            {
                return 0;
            }

            if (input.name == selectedInputName)
            {
                // The label is trimmed to the column width, so long hints wrap inside it.
                hintLabel.TrimSize(Width - 40);
                hintLabel.Top = input.Bottom + 8 + offset;
                hintLabel.Left = input.Left;
                return hintLabel.Height + 8;
            }
            return 0;
        }
    }
}
