/*
 * A rounded row button that shows a part label on the left and, on the right, a chevron, the
 * chosen item's name and an optional color swatch. SetType stores the click callback and the
 * selector type, and the listener added in Initialize passes both back along with the button
 * itself. SetContent restyles the name and swatch and lays the row out again right away.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
	public class AvatarSetupMainScreenButton : UIButton
	{
		private const string ChevronIconPath = "Images/Workouts/Icons/icon-chevron";
		/// <summary>
		/// Chooses how SetContent styles the row: None dims the name, Colorless hides the swatch,
		/// and Colored shows the swatch filled with the given color.
		/// </summary>
		public enum Type
		{
			None,
			Colorless,
			Colored
		}

		private const float HorizontalInsetLeft = 24f;
		private const float HorizontalInsetRight = 32f;
		private const float HorizontalSpacing = 16f;

		private UIImage arrowImage;
		private UILabel itemTypeLabel;
		private UILabel itemNameLabel;
		private UIView colorIcon;
		private AvatarSetupMainScreenController.SelectorType selectorType;

		private System.Action<AvatarSetupMainScreenController.SelectorType, AvatarSetupMainScreenButton> action;

		protected override void Initialize()
		{
			base.Initialize();

			Height = 72f;

			itemTypeLabel = Factories.LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto400);
			itemTypeLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			itemTypeLabel.VerticalOverflow = VerticalWrapMode.Overflow;

			itemNameLabel = Factories.LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
			itemNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			itemNameLabel.VerticalOverflow = VerticalWrapMode.Overflow;

			BackgroundColor = Colors.Workouts.Surface;
			SetCornerRadius(16f);

			colorIcon = Create<UIView>(transform);
			colorIcon.Size = new Vector2(24f, 24f);
			colorIcon.SetCornerRadius(12f);
			colorIcon.BorderWidth = 2f;
			colorIcon.BorderColor = Colors.White40;

			arrowImage = Create<UIImage>(transform, "arrowImage");
			arrowImage.Sprite = Resources.Load<Sprite>($"{ChevronIconPath}");
			arrowImage.Size = new Vector2(24f, 24f);

			// The null check means a click before SetType does nothing; the callback gets the
			// selectorType stored at the time of the click.
			OnClick.AddListener(() => action?.Invoke(selectorType, this));
		}

		public void SetType(System.Action<AvatarSetupMainScreenController.SelectorType, AvatarSetupMainScreenButton> action, AvatarSetupMainScreenController.SelectorType selectorType, string partTypeName)
		{
			this.action = action;
			this.selectorType = selectorType;
			itemTypeLabel.Text = partTypeName;
			itemTypeLabel.TrimSize();
		}

		/// <summary>
		/// The color argument is used only for Colored; for other types the swatch's old color is
		/// left as it was, but the swatch is hidden.
		/// </summary>
		public void SetContent(string chosenItemName, Type type, Color color)
		{
			switch (type)
			{
				case Type.None:
				{
					itemNameLabel.Color = Colors.White40;
					colorIcon.Hidden = true;
					break;
				}
				case Type.Colorless:
				{
					itemNameLabel.Color = Colors.White;
					colorIcon.Hidden = true;
					break;
				}
				case Type.Colored:
				{
					itemNameLabel.Color = Colors.White;
					colorIcon.BackgroundColor = color;
					colorIcon.Hidden = false;
					break;
				}
			}
			itemNameLabel.Text = chosenItemName;
			itemNameLabel.TrimSize();
			// The layout is redone here because the name's width has changed and the swatch is
			// placed relative to the name's left edge.
			LayoutChildren();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Items are placed right to left, each from the one before, so the order matters.
			// Example: with width 600 the chevron's right edge is at 568 and its left at 544, and
			// the name then ends at 512.
			arrowImage.Right = Width - HorizontalInsetRight;
			itemTypeLabel.Left = HorizontalInsetLeft;
			itemNameLabel.Right = arrowImage.Left - HorizontalInsetRight;
			colorIcon.Right = itemNameLabel.Left - HorizontalSpacing;

			// The chained assignment centers all four elements vertically on the same line.
			arrowImage.CenterY = colorIcon.CenterY = itemTypeLabel.CenterY = itemNameLabel.CenterY = Height * 0.5f;
		}
	}
}
