/*
 * Keeps the gender and skin color picked on the body-type screen, and writes them to the user
 * record when the screen closes. Start copies the stored values, then fills the screen's list and
 * slider and draws them on the preview. After that, SetGender and SetSkinColor, called from the
 * screen, change only the pending fields, the preview and the analytics edit counters. Nothing is
 * stored until OnClose. There, SaveChanges compares the pending values with the stored user and
 * writes only what differs.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using Sydenor.Utils;

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType {
    public class SelectBodyTypeScreenController : BaseScreenController {

        private readonly UserProfileScreenAnalytics analytics = new UserProfileScreenAnalytics();

        /// <summary>
        /// Fixed row order of the list. The screen's OnItemSelected turns a row back into a gender
        /// by this order.
        /// </summary>
        private readonly List<UserGender> genderList = new List<UserGender>() {
            UserGender.Male, UserGender.Female,
        };

        private SelectBodyTypeScreenBase screen;

        private IUserManager userManager;

        private UserGender selectedGender;
        private UnityEngine.Color selectedSkinColor;
        /// <summary>
        /// The hex text is kept beside the Color so the save can compare strings against the stored
        /// UserData.SkinColor.
        /// </summary>
        private string selectedSkinColorHex;

        private UserData User {
            get { return userManager.GetUser(); }
        }

        protected override void Awake () {
            base.Awake ();
            screen = GetComponent<SelectBodyTypeScreenBase>();
            userManager = IoC.Get<IUserManager>();
        }

        protected override void Start () {
            base.Start ();
            selectedGender = User.Gender;
            selectedSkinColor = User.SkinColor.FromHex();
            selectedSkinColorHex = User.SkinColor;
            InitGenderList();
            InitSkinColor();
        }

        public override void OnClose () {
            base.OnClose ();
            SaveChanges();
        }

        public void SetSkinColor (UnityEngine.Color skinColor) {
            // An equal color returns early. A repeated slider event therefore neither redraws the
            // preview nor counts as an analytics edit.
            if ( skinColor == selectedSkinColor ) {
                return;
            }

            selectedSkinColor = skinColor;
            selectedSkinColorHex = skinColor.ToHexRGB();

            screen.SetSkinColor( skinColor );

            analytics.SkinColorEdits();
            analytics.SkinColor(skinColor);
        }

        public void SetGender( UserGender gender ) {
            if ( gender == selectedGender ) {
                return;
            }

            selectedGender = gender;

            screen.SetGender( gender );

            analytics.GenderEdits(); 
        }

        private void InitGenderList() {
            screen.SetData( genderList );

            // IndexOf gives -1 when the stored gender is not one of the two listed values.
            int selectedIndex = genderList.IndexOf( selectedGender );
            screen.SetSelectedItem( selectedIndex );

            screen.ScrollToSelectedItem();
            screen.SetGender( selectedGender );
        }

        private void InitSkinColor() {
            screen.SetColorSelectorValue( selectedSkinColor );
            screen.SetSkinColor( selectedSkinColor );
        }

        /// <summary>
        /// The callback re-reads the stored user through User, not u, for the comparison. It sets
        /// only the fields that changed on u and returns whether anything changed.
        /// </summary>
        private void SaveChanges() {
            ((IDataEditable<UserData>) userManager).SaveIf( u =>{

                bool genderChanged = selectedGender != User.Gender;
                // An empty pending hex never counts as a change. A selected hex equal to the
                // stored one gives false, which leaves gender as the only possible trigger.
                bool skinColorChanged = !string.IsNullOrEmpty(selectedSkinColorHex)
                    && !string.Equals( User.SkinColor, selectedSkinColorHex );

                if ( !genderChanged && !skinColorChanged ) {
                    return false;
                }

                if ( genderChanged ) {
                    u.Gender = selectedGender;
                }
                if ( skinColorChanged ) {
                    u.SkinColor = selectedSkinColorHex;
                }

                // Analytics are sent only on the path that has changes to write. Closing without
                // edits sends nothing from here.
                analytics.Send();

                return true;
            } );
        }
    }
}
