/*
 * Jersey picker screen: each row shows an ARJerseyData's name and image, and the colour slider
 * offers the rider colours. Awake adds a SelectPresetScreenController. Row selection, slider
 * colour changes and error retries are passed to it as jersey ids, colours and a reload request.
 * SetPreset and SetUserColor apply a jersey id or colour to the avatar model.
 */
namespace Sydenor.UI.UserProfile.AvatarSetup.Preset
{
    public class SelectPresetScreenBase : BaseAvatarPartSetupScreen<Sydenor.Backend.AR.ARJerseyData>
    {
        protected override bool AllowColorChange
        {
            get
            {
                return true;
            }
        }

        public override string DisplayName
        {
            get
            {
                return I18n.Other.Get("userProfileModelSetupJerseyTitle").ToUpper();
            }
        }

        protected override string SelectedItemText
        {
            get
            {
                return I18n.Other.Get("avatarSetupLabelWearing").ToUpper();
            }
        }

        private SelectPresetScreenController controller;

        protected override void Initialize()
        {
            base.Initialize();
            // colorSlider exists here because AllowColorChange returns true. Slider changes are
            // sent to the controller.
            colorSlider.ColorChanged = controller.SetUserColor;
        }

        protected override void Awake()
        {
            base.Awake();
            controller = AddComponent<SelectPresetScreenController>();
        }

        protected override string GetSelectedItemContentId(int section, int rowIndex)
        {
            if (data == null || data.Count <= rowIndex)
            {
                return string.Empty;
            }
            // Analytics identifies a jersey by its key instead of ToString.
            return data[rowIndex]?.GetKey() ?? string.Empty;
        }

        protected override Sydenor.UI.RemoteAnalytics.Model.AnalyticsComponentButtonId GetListAnalyticsId()
        {
            return new Sydenor.UI.RemoteAnalytics.Model.AnalyticsComponentButtonId("SelectJersey_SelectItem", "SelectPresetScreenBase_ContentListView");
        }

        public void SetPreset(int presetId)
        {
            avatarView.SetModelJersey(presetId);
        }

        public void SetUserColor(UnityEngine.Color color)
        {
            avatarView.SetModelJerseyColor(color);
        }

        protected override UnityEngine.Color[] GetSliderColors()
        {
            return Colors.RiderColors;
        }

        protected override void OnTryAgainButtonClick()
        {
            base.OnTryAgainButtonClick();
            // Retry asks the controller to load the jersey list again.
            controller.RetryInitPresets();
        }

        protected override void SetItem(Sydenor.UI.UserProfile.AvatarSetup.Common.PartListViewItem item, Sydenor.Backend.AR.ARJerseyData data)
        {
            item.SetTitle(data.Name);
            item.SetImage(data.ImageUrl);
        }

        protected override void OnItemSelected(int section, int row)
        {
            base.OnItemSelected(section, row);
            // With no data there is nothing to look up, so only the base class's index is
            // recorded.
            if (data != null)
            {
                Sydenor.Backend.AR.ARJerseyData arJerseyData = data[row];
                controller.SetPreset(arJerseyData.Id);
            }
        }
    }
}
