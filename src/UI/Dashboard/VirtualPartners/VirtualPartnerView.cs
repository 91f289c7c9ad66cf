/*
 * Draws one virtual partner row: avatar and name on the left, with a finish time above and a power
 * figure below in a right-hand column that starts 160 units from the right edge. The data source
 * calls the setters for each row. Each value setter trims its label and flags layout, so
 * LayoutChildren repositions everything on the next pass. The power label shows either FTP or
 * W/kg, depending on which setter was called last.
 */
using System.Runtime.CompilerServices;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnerView : UIListViewItem
	{
		private AvatarView avatar;

		private UILabel nameLabel;

		private UIImageLabel timeLabel;

		private UIImageLabel powerLabel;

		private const float AvatarSize = 40f;

		private const float IconSize = 20f;

		private const float Spacing = 16f;

		private const float RightColumnWidth = 160f;

		private const float Inset = 12f;

		private const string IconTime = "Images/Icons/icon-clock-new";

		private const string IconPower = "Images/Icons/icon-power-new";

		private const string IconFtp = "Images/Icons/icon-ftp-hr";

		public const float ViewHeight = 80f;

		protected override void Initialize()
		{
			base.Initialize();
			avatar = UIRect.Create<AvatarView>(base.transform);
			avatar.Size = new Vector2(40f, 40f);
			nameLabel = LabelFactory.Create(base.transform, 19, Fonts.WorkSansBold);
			nameLabel.name = "nameLabel";
			nameLabel.Alignment = TextAnchor.MiddleLeft;
			nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			// This size is only a starting value; LayoutChildren recomputes the name label's width
			// from the row width.
			nameLabel.Size = new Vector2(125f, 22f);
			timeLabel = UIRect.Create<UIImageLabel>(base.transform);
			timeLabel.name = "timeLabel";
			timeLabel.HorizontalAlignment = HorizontalAlignment.Left;
			timeLabel.Label.Font = Fonts.DriveMonoExtraBold;
			timeLabel.Label.Color = Colors.White;
			timeLabel.Label.FontSize = 14f;
			timeLabel.Image.Size = new Vector2(20f, 20f);
			// The clock icon is fixed, so it is loaded once here; the power label's icon is chosen
			// by SetFtp or SetPower.
			timeLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-clock-new");
			powerLabel = UIRect.Create<UIImageLabel>(base.transform);
			powerLabel.name = "powerLabel";
			powerLabel.HorizontalAlignment = HorizontalAlignment.Left;
			powerLabel.Label.Font = Fonts.DriveMonoExtraBold;
			powerLabel.Label.Color = Colors.White;
			powerLabel.Label.FontSize = 14f;
			powerLabel.Image.Size = new Vector2(20f, 20f);
			this.AddComponent<MouseOverPointer>();
		}

		public void SetAvatar(string avatarUrl)
		{
			avatar.Url = avatarUrl;
		}

		public void SetName(string name)
		{
			nameLabel.Text = name;
		}

		public void SetTime(double time)
		{
			timeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style1);
			// The label is trimmed to its text before layout, so the layout pass works with its
			// real width.
			timeLabel.TrimSize();
			NeedsLayoutChildren = true;
		}

		public void SetFtp(double ftp)
		{
			// SetFtp and SetPower share powerLabel; whichever runs last decides both the icon and
			// the text.
			powerLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-ftp-hr");
			powerLabel.Text = Units.FormatPower(ftp);
			powerLabel.TrimSize();
			NeedsLayoutChildren = true;
		}

		public void SetPower(double power)
		{
			powerLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-power-new");
			// For example, 3.456 becomes "3.46" followed by the W/kg unit text; ToString uses the
			// current culture, so the decimal mark can be a comma.
			powerLabel.Text = power.ToString("0.00") + " " + UnitFormatter.FormatUnit(Unit.WattPerKg);
			powerLabel.TrimSize();
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			avatar.CenterY = Height / 2f;
			avatar.Left = 16f;
			// The name takes the width that the right column, avatar, gaps and inset leave; a
			// 600-wide row with a 40 avatar gives 600−176−40−32−12 = 340.
			nameLabel.Size = new Vector2(Width - 176f - avatar.Width - 32f - 12f, 24f);
			nameLabel.CenterY = avatar.CenterY;
			nameLabel.Left = avatar.Right + 16f;
			// The time sits 12 from the top and the power sits 12 from the bottom, both aligned to
			// the same left edge.
			timeLabel.Top = 12f;
			timeLabel.Left = Width - 160f;
			powerLabel.Bottom = Height - 12f;
			powerLabel.Left = timeLabel.Left;
		}
	}
}
