/*
 * Fills the bike-choice list of the avatar setup screen and passes choices to a companion
 * controller attached in Awake. The base screen calls SetItem for each BikeType row. SetItem
 * builds the title, description and image from the bike type and the controller's UserGender, so a
 * road bike shows a gender-specific model name and picture. Picking a row sends its BikeType to
 * the controller, and SetBike is the way back for drawing the bike on the avatar preview. Color
 * editing is switched off for this screen.
 */
using Sydenor.Backend.Analytics;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Bike {
    public class SelectBikeScreenBase : BaseAvatarPartSetupScreen<BikeType> {
        /// <summary>
        /// These are Resources.Load paths, without file extension. Only the road bike has one path
        /// per gender.
        /// </summary>
        private const string TimeTrialBikePath = "Images/Workouts/bike_tt";
        private const string MaleRoadBikePath = "Images/Workouts/bike_road_male";
        private const string FemaleRoadBikePath = "Images/Workouts/bike_road_female";
        private const string MaleRoadBikeName = "Giant TCR Advanced SL 0";
        private const string FemaleRoadBikeName = "Liv Langma Advanced SL";

        public override string DisplayName {
            get {
                return I18n.Other.Get ("avatarSetupButtonFrame").ToUpper ();
            }
        }

        protected override string SelectedItemText {
            get {
                return I18n.Other.Get("avatarSetupLabelSelected").ToUpper();
            }
        }

        protected override bool AllowColorChange {
            get {
                return false;
            }
        }

        private SelectBikeScreenController controller;

        protected override void Awake () {
            base.Awake ();
            // The controller sits on the same GameObject. SetItem, GetBikeImagePath and
            // OnItemSelected all dereference it, so it has to exist before rows are built or
            // picked.
            controller = AddComponent<SelectBikeScreenController> ();
        }

        public void SetBike (BikeType bike) {
            avatarView.SetModelBike (bike);
        }

        /// <summary>
        /// Any type other than Road gets the time-trial title. For the description and image, an
        /// unknown type falls to empty text and a null path.
        /// </summary>
        protected override void SetItem(PartListViewItem item, BikeType bike) {
            item.SetTitle( I18n.Other.Get(
                bike == BikeType.Road ? "bikeSelectionRoadBikeTitle" : "bikeSelectionTimeTrialBikeTitle"));
            item.SetDescription( GetBikeDescription(controller.UserGender, bike));
            item.SetImage( Resources.Load<Texture2D>( GetBikeImagePath( bike )));
        }

        protected override AnalyticsComponentButtonId GetListAnalyticsId() {
            return new AnalyticsComponentButtonId( "SelectBike_SelectItem", "SelectBikeScreenBase_ContentListView" );
        }

        private string GetBikeDescription( UserGender gender, BikeType bikeType ) {
            switch ( bikeType ) {
                case BikeType.Road:
                    // A road entry has two lines: the model name, then the localized description.
                    // Any gender other than Male gets the female name.
                    return ( gender == UserGender.Male ? MaleRoadBikeName : FemaleRoadBikeName )
                        + "\n" + I18n.Other.Get( "bikeSelectionRoadBikeDescription" );
                case BikeType.TimeTrial:
                    return I18n.Other.Get( "bikeSelectionTimeTrialBikeDescription" );
                default:
                    return string.Empty;
            }
        }

        private string GetBikeImagePath( BikeType bikeType ) {
            switch ( bikeType ) {
                case BikeType.Road:
                    return controller.UserGender == UserGender.Male ? MaleRoadBikePath : FemaleRoadBikePath;
                case BikeType.TimeTrial:
                    return TimeTrialBikePath;
                default:
                    return null;
            }
        }

        protected override void OnItemSelected(int section, int row) {
            base.OnItemSelected( section, row );
            // Here row indexes the list passed to SetData directly, and section is not used. Row n
            // therefore maps to the n-th BikeType in that list.
            if ( data != null ) {
                BikeType bike = data [row];
                controller.SetBike (bike);
            }
        }

    }
}
