/*
 * Builds the cycling version of the live values panel on top of the base view. It creates labels
 * for power, power zone, % FTP, W/kg, heart rate and heart rate zone, plus two icons. Each value
 * label is registered in deviceSourceViews under the attribute it shows, and every element sits at
 * a fixed pixel position. % FTP and W/kg share one slot, and SetPowerUnit decides which of them is
 * visible. The cadence label comes from the base and is only positioned here.
 */
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common.CurrentValues
{
    /// <summary>
    /// Cycling panel: power with its zone and either % FTP or W/kg on the left, heart rate with its
    /// zone and cadence on the right.
    /// </summary>
    public class CurrentValuesViewCycling : CurrentValuesViewBase
    {
        /// <summary>
        /// Icon name that CreateIcon inserts into the base's AssetsPathFormat to build the
        /// Resources path.
        /// </summary>
        private const string CadenceIcon = "icon-cadence";

        private UILabel powerLabel;
        private UILabel powerZoneLabel;
        private UILabel ftpLabel;
        private UILabel wkgLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // Each attribute is registered exactly once, here, together with the label that
            // displays it.
            powerLabel = CreateValueLabel("powerLabel", 32, UiSydenorAttribute.Power);
            powerZoneLabel = CreateValueLabel("powerZoneLabel", 14, UiSydenorAttribute.PowerZone);
            ftpLabel = CreateValueLabel("ftpLabel", 14, UiSydenorAttribute.Ftp);
            wkgLabel = CreateValueLabel("wkgLabel", 14, UiSydenorAttribute.WKG);

            heartRateLabel = CreateValueLabel("heartRateLabel", 18, UiSydenorAttribute.HeartRate);
            heartRateZoneLabel = CreateValueLabel("heartRateZoneLabel", 14, UiSydenorAttribute.HeartRateZone);
            heartRateIcon = CreateIcon("heartRateIcon", HeartIcon);
            cadenceIcon = CreateIcon("cadenceIcon", CadenceIcon);

            // The overlay is created first by the base; it is kept above the value labels.
            connectTrainerOverlay.SetAsLastSibling();
        }

        /// <summary>
        /// Shows the % FTP label for PowerUnit.Ftp and the W/kg label otherwise.
        /// </summary>
        public void SetPowerUnit(PowerUnit powerUnit)
        {
            // For any unit, exactly one of the two labels is visible.
            ftpLabel.Hidden = powerUnit != PowerUnit.Ftp;
            wkgLabel.Hidden = powerUnit == PowerUnit.Ftp;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed layout in UI units. The left column spans x 10 to 110; on the right, icons
            // start at 115, values at 135 and the heart rate zone at 172.
            powerLabel.Size = new Vector2(100, 40);
            powerLabel.Position = new Vector2(10, 8);
            powerZoneLabel.Size = new Vector2(40, 18);
            powerZoneLabel.Position = new Vector2(10, 52);
            ftpLabel.Size = new Vector2(60, 18);
            ftpLabel.Position = new Vector2(50, 52);
            // W/kg uses the same box as % FTP; SetPowerUnit hides one of them so they never show
            // on top of each other.
            wkgLabel.Size = ftpLabel.Size;
            wkgLabel.Position = ftpLabel.Position;

            heartRateIcon.Size = new Vector2(16, 16);
            // The icon is centred on the heart rate text: the icon's top 11 plus half its height 8
            // gives 19, which is the label's top 8 plus half its height 11.
            heartRateIcon.Position = new Vector2(115, 11);
            heartRateLabel.Size = new Vector2(35, 22);
            heartRateLabel.Position = new Vector2(135, 8);
            heartRateZoneLabel.Size = new Vector2(25, 18);
            heartRateZoneLabel.Position = new Vector2(172, 10);

            cadenceIcon.Size = new Vector2(16, 16);
            cadenceIcon.Position = new Vector2(115, 47);
            // Only the position is set; the label keeps the size the base gives it.
            cadenceLabel.Position = new Vector2(135, 44);
        }

        private UILabel CreateValueLabel(string name, int fontSize, UiSydenorAttribute attribute)
        {
            // Monospaced, right-aligned text keeps the number's right edge still as the digits
            // change.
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
