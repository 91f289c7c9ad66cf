/*
 * Desktop layout for the profile form without control navigation. Fields sit in one left column,
 * 440 px wide at a 72 px margin, each placed below the previous one, with a larger gap under
 * fields whose error label is showing. A hints panel to the right of the column shows the hint for
 * the selected input, aligned with that input. The country list and its header are centred and
 * limited to 880 px.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenDesktopNoNavigation : EditUserProfileScreenBase
    {
        private HintsView hintsView;
        /// <summary>
        /// Width in pixels shared by every input in the column.
        /// </summary>
        private const int InputWidth = 440;

        protected override void Initialize()
        {
            base.Initialize();

            hintsView = UIRect.Create<HintsView>(transform);
            hintsView.name = "hintsView";
        }

        public override void HideCountries(bool hide = true)
        {
            base.HideCountries(hide);

            // Hints show only while the country list is hidden: hide true gives Hidden false.
            hintsView.Hidden = !hide;
        }

        protected override void SelectedInputChanged(UIRect selectedInput)
        {
            if (!inputHints.ContainsKey(selectedInput))
            {
                return;
            }
            // The hint's position is measured from the panel top to the input's centre; inputs
            // with no entry in inputHints leave the current hint unchanged.
            hintsView.SetHint(selectedInput.CenterY - hintsView.Top, inputHints[selectedInput]);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            SydenorLogoImage.Position = new Vector2(72, 72);
            detailsLabel.TrimSize();
            detailsLabel.Position = new Vector2(72, SydenorLogoImage.Bottom + 24);
            ContinueButton.SetPreferredWidth();
            ContinueButton.Position = new Vector2(Width - ContinueButton.Width - 72, Height - ContinueButton.Height - 72);

            userNameInput.Width = InputWidth;
            userNameInput.Position = new Vector2(72, detailsLabel.Bottom + 72);
            genderInputField.Width = InputWidth;
            // The gap grows from 16 to 24 when the username error label is active, so the error
            // text does not touch the next field.
            genderInputField.Position = new Vector2(72, userNameInput.Bottom + (userNameInput.ErrorLabel.Active ? 24 : 16));
            genderToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);

            unitsInputField.Width = InputWidth;
            unitsInputField.Position = new Vector2(72, genderInputField.Bottom + 16);
            unitsToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);

            weightInput.Width = InputWidth;
            weightInput.Position = new Vector2(72, unitsInputField.Bottom + 16);
            dateOfBirthPicker.Width = InputWidth;
            dateOfBirthPicker.Position = new Vector2(72, weightInput.Bottom + (weightInput.ErrorLabel.Active ? 24 : 16));
            countrySelectionButton.Width = InputWidth;
            countryInput.Width = InputWidth;
            countryInput.Position = new Vector2(72, dateOfBirthPicker.Bottom + (dateOfBirthPicker.ErrorLabel.Active ? 24 : 16));
            countryInputArrow.Layout(1, 0.5f, 0.5f, 0.5f, 0, 0, 25, 0);

            // Example: a width of 1920 gives 880, a width of 900 gives 756 (900 minus two 72 px
            // margins).
            float width = Mathf.Min(880, Width - 144);
            countriesListViewHeader.Width = width;
            countriesListViewHeader.Layout(0.5f, 0, 0.5f, 0, 0, 90 + SydenorLogoImage.Height, 0, 0);
            countriesListViewHeaderLabel.Size = countriesListViewHeader.Size;
            countriesListViewHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            countriesListView.Size = new Vector2(width, Height - 72 - countriesListViewHeader.Bottom);
            countriesListView.Layout(0.5f, 0, 0.5f, 0,
                                     0, 85 + SydenorLogoImage.Height + countriesListViewHeader.Height, 0, 0);

            // The panel is placed last because it depends on the final username and country
            // positions: it spans from the username top to the country bottom.
            hintsView.Top = userNameInput.Top;
            hintsView.Left = userNameInput.Right + 72;
            hintsView.Width = Width - hintsView.Left - 72;
            hintsView.Height = countryInput.Bottom - hintsView.Top;
        }
    }
}
