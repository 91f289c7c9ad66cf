#nullable enable
using System;
using Sydenor.UI;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor
{
	/// <summary>
	/// View that shows when the app was unable to download some mandatory data for a workout.
	/// This can be data like metadata, force modifier data and such.
	/// </summary>
	public class MandatoryDataErrorView : UIView
	{
		#region Constants
		/// <summary>
		/// Path to the download error image
		/// </summary>
		private const string ErrorImagePath = "Images/Workouts/ilu-empty-state-error";

		/// <summary>
		/// The expected image size
		/// </summary>
		private const int ErrorImageSize = 200;

		/// <summary>
		/// The amount of space between buttons
		/// </summary>
		private const int ButtonsSpacing = 24;
		#endregion Constants

		#region Variables
		/// <summary>
		/// The image shown at the start of the view
		/// </summary>
		/// <remarks>Extra setup has to be done due to preserving aspect and anchoring, so we wont' use the UI Factory</remarks>
		private UIImage image;

		/// <summary>
		/// The main label of the view
		/// </summary>
		/// <remarks>This can't be created via UI Factory because the position setup has to be done in this class.</remarks>
		private UILabel label;
		#endregion Variables

		#region Properties
		/// <summary>
		/// The quit workout button
		/// </summary>
		/// <remarks>This can't be created via UI Factory because the position setup has to be done in this class.</remarks>
		public UIButton QuitButton { get; private set; }

		/// <summary>
		/// The retry workout downloads button
		/// </summary>
		/// <remarks>This can't be created via UI Factory because the position setup has to be done in this class.</remarks>
		public UIButton RetryButton { get; private set; }

		/// <summary>
		/// Gets or sets the action to run when the user has quit the workout
		/// </summary>
		/// <value>The quit action.</value>
		public Action QuitAction { get; set; }

		/// <summary>
		/// Gets or sets the action to retry downloading the missing workout data.
		/// </summary>
		/// <value>The retry action.</value>
		public Action RetryAction { get; set; }
		#endregion Properties

		#region Initialization
		protected override void Initialize()
		{
			base.Initialize();

			// error image to show at the top
			image = Create<UIImage>(transform);
			image.name = "image";
			image.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(ErrorImagePath);
			image.Size = new UnityEngine.Vector2(ErrorImageSize, ErrorImageSize);
			image.PreserveAspect = true;

			// main text
			label = LabelFactory.Create(transform, I18n.Other.Get("connectionFailed"), ButtonsSpacing, Fonts.Workouts.Roboto700);
			label.name = "label";
			// This replaces the font passed to the factory, so the label ends up in WorkSansBold;
			// TrimSize comes after it so the size is measured with the final font.
			label.Font = Fonts.WorkSansBold;
			label.TrimSize();

			// action buttons
			QuitButton = ButtonFactory.Workouts.CreateBlack(transform, I18n.Other.Get("menuQuit"), null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain);
			QuitButton.name = "QuitButton";
			// The action is read when the button is clicked, not when the listener is added, so
			// QuitAction can be set after Initialize; clicks while it is null do nothing.
			QuitButton.OnClick.AddListener(() => QuitAction?.Invoke());
			RetryButton = ButtonFactory.Workouts.CreateJonquil(transform, I18n.Other.Get("videoManagerRetry"), null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain);
			RetryButton.name = "RetryButton";
			// Like the quit button, RetryAction is read at click time and may be assigned or
			// replaced later; a null action makes the click do nothing.
			RetryButton.OnClick.AddListener(() => RetryAction?.Invoke());
		}
		#endregion Initialization

		#region Layout
		/// <inheritdoc/>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// place the image and label in the middle
			image.CenterX = Width * .5f;
			// The image sits at a fixed offset from the top, while the label and buttons below it
			// are placed relative to the image.
			image.Top = 368;

			label.CenterX = image.CenterX;
			label.Top = image.Bottom + 24;

			// place the buttons at the bottom
			var buttonsWidth = QuitButton.Width + RetryButton.Width + ButtonsSpacing;
			// This centres the pair of buttons as one block. For example, with Width 1000 and two
			// 200-wide buttons the block is 424 wide, so each side margin is 288.
			var buttonsSideMargin = (Width - buttonsWidth) * .5f;

			// Both buttons share one row 40 below the label; Quit is pinned to the left margin and
			// Retry to the right one.
			QuitButton.Top = label.Bottom + 40;
			QuitButton.Left = buttonsSideMargin;

			RetryButton.Top = label.Bottom + 40;
			// In the example above Retry's right edge is at 712, which leaves exactly
			// ButtonsSpacing (24) between the two buttons.
			RetryButton.Right = Width - buttonsSideMargin;
		}
		#endregion Layout
	}
}
