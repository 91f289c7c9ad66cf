using Sydenor.UI.Factories;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.AltitudeChart
{
    /// <summary>
    /// A pin standing on the altitude profile: a coloured pin head holding either an icon (a
    /// single rider: plain, ghost or a Strava effort) or a number (the riders of a group).
    /// </summary>
    public abstract class RiderPinViewBase : UIView
    {
        public enum IconType
        {
            Default,
            Ghost,
            StravaKom,
            StravaQom,
            StravaPr
        }

        private const string PinSprite = "Images/AltitudeChart/pin";

        protected UIImage pin;
        protected UIImage icon;
        private UILabel countLabel;

        public Color Color
        {
            get => pin.Color;
            set => pin.Color = value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(20f, 26f);

            pin = UIRect.Create<UIImage>(transform, "pin");
            pin.Sprite = Resources.Load<Sprite>(PinSprite);
            pin.Size = Size;

            icon = UIRect.Create<UIImage>(transform, "icon");
            icon.Size = new Vector2(12f, 12f);
            icon.Position = new Vector2(4f, 4f);

            countLabel = LabelFactory.Create(transform, 12, FontTypeFace.Monospaced);
            countLabel.name = "countLabel";
            countLabel.Color = Colors.White;
            countLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;
            countLabel.Size = new Vector2(20f, 20f);
            countLabel.Active = false;
        }

        public void SetIcon(IconType type)
        {
            icon.Sprite = Resources.Load<Sprite>(GetIconPath(type));
        }

        /// <summary>
        /// Shows the icon, tinted with the given colour.
        /// </summary>
        public void SetIconContent(Color color)
        {
            countLabel.Active = false;
            icon.Active = true;
            icon.Color = color;
        }

        /// <summary>
        /// Shows the number of riders in place of the icon.
        /// </summary>
        public void SetTextContent(int count)
        {
            icon.Active = false;
            countLabel.Active = true;
            countLabel.Text = count.ToString();
        }

        private static string GetIconPath(IconType type)
        {
            switch (type)
            {
                case IconType.Ghost:
                    return "Images/AltitudeChart/pin-ghost";
                case IconType.StravaKom:
                    return "Images/AltitudeChart/pin-strava-kom";
                case IconType.StravaQom:
                    return "Images/AltitudeChart/pin-strava-qom";
                case IconType.StravaPr:
                    return "Images/AltitudeChart/pin-strava-pr";
                default:
                    return "Images/AltitudeChart/pin-rider";
            }
        }
    }
}
