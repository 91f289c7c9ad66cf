/*
 * Shows the body-type choices and a skin-color slider in avatar setup, and mirrors edits onto the
 * avatar preview. A companion controller, attached in Awake, holds the pending gender and skin
 * color. Row picks and slider moves are forwarded to it, and it calls SetGender and SetSkinColor
 * back to redraw the preview. Initialize wires the slider to the controller, so Awake has to have
 * run first.
 */
using Sydenor.Backend.Analytics;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType {
    public class SelectBodyTypeScreenBase : BaseAvatarPartSetupScreen<UserGender> {

        private const string IconMalePath = "Images/Workouts/male";
        private const string IconFemalePath = "Images/Workouts/female";

        private SelectBodyTypeScreenController controller;

        protected override bool AllowColorChange {
            get {
                return true;
            }
        }

        public override string DisplayName {
            get {
                return I18n.Other.Get("labelGender").ToUpper();
            }
        }

        protected override string SelectedItemText {
            get {
                return I18n.Other.Get("avatarSetupLabelSelected").ToUpper();
            }
        }

        protected override void Awake () {
            base.Awake ();
            controller = AddComponent<SelectBodyTypeScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();
            // Slider changes go straight to the controller. It ignores an unchanged color and
            // otherwise calls SetSkinColor back on this screen.
            colorSlider.ColorChanged = controller.SetSkinColor;
        }

        protected override AnalyticsComponentButtonId GetListAnalyticsId() {
            return new AnalyticsComponentButtonId( "SelectBodyType_SelectItem", "SelectBodyTypeScreenBase_ContentListView" );
        }

        /// <summary>
        /// The slider offers the skin palette from Colors.SkinColors.
        /// </summary>
        protected override Color[] GetSliderColors() {
            return Colors.SkinColors;
        }

        public void SetGender( UserGender gender ) {
            avatarView.SetModelGender( gender );
        }

        public void SetSkinColor( Color skinColor ) {
            avatarView.SetModelSkinColor( skinColor );
        }

        protected override void SetItem( PartListViewItem item, UserGender gender ) {
            // Any gender other than Male gets the female title and icon.
            item.SetTitle( I18n.Other.Get( gender == UserGender.Male ? "userProfileGenderMale" : "userProfileGenderFemale" ) );
            item.SetImage( Resources.Load<Texture2D>(
                gender == UserGender.Male ? IconMalePath : IconFemalePath ) );
        }

        protected override void OnItemSelected( int section, int row ) {
            base.OnItemSelected( section, row );
            // Here row indexes data directly. The controller supplies Male then Female, so row 0
            // is Male and row 1 is Female.
            if ( data != null ) {
                var gender = data [row];
                controller.SetGender( gender );
            }
        }
    }
}
