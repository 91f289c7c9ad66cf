/*
 * Lays out one row of the scan list once, then redraws it from the values the scan controller
 * passes to Set whenever the row is built or refreshed.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Device;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Row of the scan list: the found device's name and its signal badge.
    /// </summary>
    public class ScannedDeviceListViewItem : UIListViewItem
    {
        private UILabel nameLabel;
        private UIImageView signalImageView;

        protected override void Initialize()
        {
            base.Initialize();

            nameLabel = LabelFactory.Create(transform, 19);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            signalImageView = UIRect.Create<UIImageView>(transform, nameof(signalImageView));
            signalImageView.Size = new Vector2(32, 32);
            signalImageView.Color = Colors.White;
        }

        public void Set(string deviceName, SignalStrength signalStrength, bool selected)
        {
            nameLabel.Text = deviceName;
            // An invalid strength hides the badge and leaves its last sprite in place.
            signalImageView.Hidden = !SignalStrength.IsValid(signalStrength);
            if (!signalImageView.Hidden)
            {
                signalImageView.Sprite = Utils.GetSignalStrengthSprite(signalStrength);
            }
            // Selection shows only as the darker background.
            BackgroundColor = selected ? Colors.Black50 : Colors.Clear;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The 72 covers the 16 left margin, an 8 gap, the 32-wide badge and its 16 right
            // margin: on a row 400 wide the name spans 16 to 344 and the badge 352 to 384.
            nameLabel.Size = new Vector2(Width - 72, Height);
            nameLabel.Left = 16;
            nameLabel.Top = 0;
            signalImageView.Right = Width - 16;
            signalImageView.CenterY = Height * 0.5f;
        }
    }
}
