/*
 * Shows a fixed-size black card with a rounded outline, containing a rider's avatar, a localized
 * title, the rider's short name and a country flag. Initialize creates the children once. SetRider
 * fills them from an IRouteRider. LayoutChildren places them.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorFollowedRiderInfoView : UIView
    {
        private AvatarView avatar;
        private UILabel titleLabel;
        private UILabel nameLabel;
        private CountryFlagImage flagImage;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            SetCornerRadius(16);
            BackgroundColor = Colors.Black;
            Size = new Vector2(368, 96);
            
            avatar = Create<AvatarView>(transform);
            avatar.BorderWidth = 4;
            avatar.Size = new Vector2(56, 56);

            titleLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            titleLabel.Color = Colors.White50;
            titleLabel.Text = I18n.Training.Get("spectatorFollowedRiderChangedTitle");
            titleLabel.Size = new Vector2(220, 21);
            
            nameLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            nameLabel.Color = Colors.White;
            nameLabel.Size = new Vector2(220, 42);
            // The name shrinks from 36 down to 19 to fit its 220-wide box, and text that still
            // overflows vertically is cut off.
            nameLabel.EnableAutoSizing = true;
            nameLabel.FontSizeMax = 36;
            nameLabel.FontSizeMin = 19;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            
            flagImage = Create<CountryFlagImage>(transform);
            flagImage.Size = new Vector2(33, 22);
        }

        public void SetRider(IRouteRider rider, bool externalRace)
        {
            avatar.Url = rider.AvatarUrl;
            avatar.BackgroundColor = rider.UserColor;
            nameLabel.Text = rider.NameShort;
            // The country code is always copied, but the flag is shown only when externalRace is
            // true.
            flagImage.Active = externalRace;
            flagImage.CountryCode = rider.CountryCode;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            avatar.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
            titleLabel.Layout(0.5f, 0, 0.5f, 0f, 0, 10, 0, 0);
            nameLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            
            // These steps run after the anchored layout, in this order. The name's bottom snaps to
            // the avatar's bottom, and only then is the flag placed from the name's final
            // position. Moving the name afterwards would leave the flag misplaced.
            nameLabel.Bottom = avatar.Bottom;
            flagImage.CenterY = nameLabel.CenterY;
            flagImage.Left = nameLabel.Right + 10;
        }
    }
}
