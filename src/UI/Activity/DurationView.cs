/*
 * Initialize creates fixed-size title and value labels. LayoutChildren stacks the value 2 units
 * under the title, and each duration is formatted with TimeFormatter's Style1.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Activity
{
	/// <summary>
	/// A titled duration of the activity card: the small title over the time as "01:02:05" in a
	/// 190 by 60 box. A NaN duration shows "-".
	/// </summary>
	public class DurationView : UIView
	{
		private const int ViewWidth = 190;
		private const int ViewHeight = 60;

		private UILabel titleLabel;
		private UILabel valueLabel;

		public string Title
		{
			get { return titleLabel.Text; }
			set
			{
				titleLabel.Text = value;
				// Only title changes relayout; Set leaves positions alone, since they depend only
				// on the title.
				NeedsLayoutChildren = true;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(ViewWidth, ViewHeight);

			titleLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Color = Colors.Black;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.Size = new Vector2(ViewWidth, 22);

			valueLabel = LabelFactory.Create(transform, 30, Fonts.WorkSansBlack);
			valueLabel.name = nameof(valueLabel);
			valueLabel.Color = Colors.Black;
			valueLabel.Alignment = TextAnchor.MiddleLeft;
			valueLabel.Size = new Vector2(ViewWidth, 36);
		}

		/// <summary>
		/// Seconds.
		/// </summary>
		public void Set(double duration)
		{
			// Style1 always shows hours, so 125 s gives "00:02:05". Infinity is not caught here
			// and prints as "--:--".
			valueLabel.Text = double.IsNaN(duration) ? "-" : TimeFormatter.Format(duration, TimeFormat.Style1);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.Position = Vector2.zero;
			// The title is 22 tall at y 0, so the value starts at 24, and 24 + 36 = 60 fills the
			// view.
			valueLabel.Position = new Vector2(0, titleLabel.Bottom + 2);
		}
	}
}
