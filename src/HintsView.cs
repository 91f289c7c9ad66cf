#nullable enable

using Sydenor.UI;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor
{
	/// <summary>
	/// Hint that shows contextual advice to the user
	/// </summary>
	public class HintsView : UIRect
	{
		#region Constants
		/// <summary>
		/// Spacing between the arrow image and the hint label
		/// </summary>
		private const int LabelOffset = 72;

		/// <summary>
		/// The path to the hint arrow image
		/// </summary>
		private const string HintArrowPath = "Images/hint-arrow";
		#endregion Constants

		#region Variables
		/// <summary>
		/// The arrow image
		/// </summary>
		private UIImage? hintArrowImage;

		/// <summary>
		/// Hint arrow base image
		/// </summary>
		private UIImage? topOfArrow;

		/// <summary>
		/// Hint arrow bottom image
		/// </summary>
		private UIImage? bottomOfArrow;

		/// <summary>
		/// The hint label, it can have several lines inside.
		/// </summary>
		private UILabel? hintLabel;

		/// <summary>
		/// The vertical position where the center of the arrow should be
		/// </summary>
		private float arrowY;
		#endregion Variables

		#region Initialization
		protected override void Initialize()
		{
			base.Initialize();

			hintArrowImage = Create<UIImage>(transform, nameof(hintArrowImage));
			hintArrowImage.Sprite = Resources.Load<Sprite>(HintArrowPath);

			// the hint arrow image is half the size
			hintArrowImage.Size = hintArrowImage.NativeSize / 2;
			hintArrowImage.Color = Colors.White40;

			topOfArrow = Create<UIImage>(transform, nameof(topOfArrow));
			topOfArrow.Color = Colors.White40;
			bottomOfArrow = Create<UIImage>(transform, nameof(bottomOfArrow));
			bottomOfArrow.Color = Colors.White40;

			hintLabel = UI.Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			hintLabel.name = "hintLabel";
			hintLabel.Color = Colors.White;
			hintLabel.Alignment = TextAnchor.UpperLeft;
			hintLabel.FontStyle = TMPro.FontStyles.Italic;
		}

		/// <summary>
		/// Sets the text to show
		/// </summary>
		/// <param name="arrowY">Vertical position of the arrow center.</param>
		/// <param name="text">Hint text.</param>
		public void SetHint(float arrowY, string text)
		{
			// when it gets here the image might not be initialized, so set the proper Y in layout children
			this.arrowY = arrowY - hintArrowImage!.Height / 2;
			// arrowY now holds the top edge of the arrow, not its centre, and LayoutChildren
			// relies on that. It depends on the arrow's height, so the arrow image must exist and
			// be sized before this is called.
			hintLabel!.Text = text;
			// Positions are applied in the next layout pass, not here.
			NeedsLayoutChildren = true;
		}
		#endregion Initialization

		#region Layout
		/// <inheritdoc/>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The arrow sits at the left edge, with its top at the stored arrowY.
			hintArrowImage!.Position = new Vector2(0, arrowY);

			// The 2-wide line runs from the top of the view down to the top of the arrow, along
			// the arrow's right edge.
			topOfArrow!.Size = new Vector2(2, arrowY);
			topOfArrow.Position = new Vector2(hintArrowImage.Width-2, 0);

			// The lower line fills whatever height is left below the arrow. For example, with
			// Height 400, arrowY 100 and a 50-high arrow it is 250 high.
			bottomOfArrow!.Size = new Vector2(2, Height - arrowY - hintArrowImage.Height);
			bottomOfArrow.Position = new Vector2(hintArrowImage.Width-2, hintArrowImage.Bottom);

			// The label is wrapped to the view width minus the offset and is vertically centred on
			// the arrow.
			hintLabel!.TrimSize(Width - LabelOffset);
			hintLabel.CenterY = hintArrowImage.CenterY;
			hintLabel.Left = hintArrowImage.Right + LabelOffset;
		}
		#endregion Layout
	}
}
