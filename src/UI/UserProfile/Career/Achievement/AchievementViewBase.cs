/*
 * A base for clickable achievement cards of any data type T. It is a rounded black button holding
 * a "foreground" panel that carries the logo, name, date label and points view. Initialize builds
 * these views; subclasses fill them through Set(T) and extend LayoutChildren to place the bottom
 * row. On hover the foreground grows, shifts and shows a border, unless a subclass sets
 * allowsHoverEffect to false.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public abstract class AchievementViewBase<T> : UIButton
    {
        const int LogoSize = 160;
        protected const int Inset = 24;
        /// <summary>
        /// HoverOffset serves as the corner radius, the hover width growth and the gap under the
        /// logo.
        /// </summary>
        const float HoverOffset = 16f;
        const float HoverAnimationDuration = 0.05f;
        
        private Color ForegroundBorderColor = Colors.Workouts.White16;
        
        protected UICachedRawImageView logo;
        protected UILabel nameLabel;
        protected UILabel endDateLabel;
        protected SydenorPointsView pointsView;
        protected UIView foreground;
        protected bool allowsHoverEffect = true;
        
        protected override void Initialize()
        {
			base.Initialize();
			
			BackgroundColor = Colors.Workouts.Black;
			SetCornerRadius(HoverOffset);
			
			foreground = UIRect.Create<UIView>(transform, "foreground");
            foreground.BackgroundColor = Colors.Workouts.Surface;
            foreground.SetCornerRadius(HoverOffset);
            
            foreground.BorderWidth = 1f;
            foreground.BorderColor = Colors.Clear;
            
			logo = UIRect.Create<UICachedRawImageView>(foreground.transform);
            logo.name = "logo";
            // OnLogoLoaded reads the foreground's color at load time, so a fill color changed
            // later by a subclass is used as the tint.
            logo.Color = foreground.BackgroundColor;
            logo.Size = new Vector2(LogoSize, LogoSize);
            logo.Loaded = OnLogoLoaded;
            
			nameLabel = LabelFactory.Create(foreground.transform, Inset, Fonts.Workouts.Roboto700);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.Workouts.White;
            nameLabel.Alignment = TextAnchor.MiddleCenter;
            
            endDateLabel = LabelFactory.Create(foreground.transform, 16, Fonts.Workouts.Roboto700);
            endDateLabel.name = "endDateLabel";
            endDateLabel.Color = Colors.Workouts.White40;
            endDateLabel.Alignment = TextAnchor.MiddleRight;
            endDateLabel.Hidden = true;

            pointsView = UIRect.Create<SydenorPointsView>(foreground.transform);
            pointsView.name = "pointsView";
            pointsView.ShowSign = true;
            pointsView.SetStyle(SydenorPointsView.StyleType.Small);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

			if (allowsHoverEffect)
			{
				// The ratio widens the foreground by exactly HoverOffset. For example, a 300-wide
				// card scales by 316 / 300 ≈ 1.053, and the height scale stays 1.
				var sizeRatio = (Size.x + HoverOffset) / Size.x;
				
				foreground.SetScaleAnimated(new Vector3(sizeRatio, 1f), HoverAnimationDuration);
				// The x shift of -8 is half of the 16-unit width growth.
				foreground.SetPositionAnimated(new Vector2(-8, -16), HoverAnimationDuration);

				foreground.BorderColor = ForegroundBorderColor;
			}
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

			if (allowsHoverEffect)
			{
				// Exit animates scale and position back to their resting values and clears the
				// border.
				foreground.SetScaleAnimated(new Vector3(1f, 1f, 1f), HoverAnimationDuration);
				foreground.SetPositionAnimated(Vector2.zero, HoverAnimationDuration);

				foreground.BorderColor = Colors.Clear;
			}
        }

        public abstract void Set(T data);
        
        void OnLogoLoaded()
        {
            logo.Color = logo.IsLoaded ? Color.white : foreground.BackgroundColor;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Every layout pass resets the foreground to the card's full size at the origin.
            foreground.Size = Size;
            foreground.Position = new Vector2(0, 0);
            
            logo.CenterX = Width / 2f;
            logo.Top = 40;

            // The name wraps to the card width minus 48 and sits HoverOffset below the logo.
            nameLabel.TrimSize(Width - Inset * 2);
            nameLabel.CenterX = logo.CenterX;
            nameLabel.Top = logo.Bottom + HoverOffset;
        }
    }
}
