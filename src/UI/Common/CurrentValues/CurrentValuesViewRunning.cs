/*
 * Builds the running version of the live values panel. Speed and distance fill the left column,
 * and heart rate with its zone and the cadence icon sit on the right. All elements are at fixed
 * positions that match the cycling layout. Each value label is registered under its device
 * attribute in the base's deviceSourceViews.
 */
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common.CurrentValues
{
    /// <summary>
    /// Running panel: speed and distance on the left, heart rate with its zone and cadence on the
    /// right.
    /// </summary>
    public class CurrentValuesViewRunning : CurrentValuesViewBase
    {
        /// <summary>
        /// Icon name that CreateIcon combines with the base's AssetsPathFormat when loading.
        /// </summary>
        private const string CadenceIcon = "icon-cadence";

        private UILabel speedLabel;
        private UILabel distanceLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // Registering a label under its attribute ties it to that attribute's value in the
            // base; each attribute is added only once.
            speedLabel = CreateValueLabel("speedLabel", 32, UiSydenorAttribute.Speed);
            distanceLabel = CreateValueLabel("distanceLabel", 14, UiSydenorAttribute.Distance);

            heartRateLabel = CreateValueLabel("heartRateLabel", 18, UiSydenorAttribute.HeartRate);
            heartRateZoneLabel = CreateValueLabel("heartRateZoneLabel", 14, UiSydenorAttribute.HeartRateZone);
            heartRateIcon = CreateIcon("heartRateIcon", HeartIcon);
            cadenceIcon = CreateIcon("cadenceIcon", CadenceIcon);

            // The overlay is created first by the base; it is kept above the value labels.
            connectTrainerOverlay.SetAsLastSibling();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The left column spans x 10 to 110. Distance gets the full column width because
            // nothing shares its row.
            speedLabel.Size = new Vector2(100, 40);
            speedLabel.Position = new Vector2(10, 8);
            distanceLabel.Size = new Vector2(100, 18);
            distanceLabel.Position = new Vector2(10, 52);

            // The right column matches the cycling panel: icons at x 115, values at 135 and the
            // heart rate zone at 172, with each icon centred on its text at y 19.
            heartRateIcon.Size = new Vector2(16, 16);
            heartRateIcon.Position = new Vector2(115, 11);
            heartRateLabel.Size = new Vector2(35, 22);
            heartRateLabel.Position = new Vector2(135, 8);
            heartRateZoneLabel.Size = new Vector2(25, 18);
            heartRateZoneLabel.Position = new Vector2(172, 10);

            cadenceIcon.Size = new Vector2(16, 16);
            cadenceIcon.Position = new Vector2(115, 47);
            // Only the position is set; the size comes from the base.
            cadenceLabel.Position = new Vector2(135, 44);
        }

        private UILabel CreateValueLabel(string name, int fontSize, UiSydenorAttribute attribute)
        {
            // Monospaced, right-aligned digits keep the value's right edge fixed as it changes.
            var label = LabelFactory.Create(transform, null, fontSize, FontTypeFace.Monospaced);
            label.name = name;
            label.Color = Colors.White;
            label.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(attribute, label);
            return label;
        }

        private UIImage CreateIcon(string name, string icon)
        {
            var image = UIRect.Create<UIImage>(transform, name);
            image.Sprite = Resources.Load<Sprite>(string.Format(AssetsPathFormat, icon));
            image.Color = Colors.White;
            return image;
        }
    }
}
