/*
 * Base for the fixed 190 by 112 detail tiles: a title, a content view of type X filled from data
 * of type T, and a footnote. Initialize gets the content view from the subclass through
 * CreateContentView, and SetContent fills it.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public abstract class WorkoutDetailInfoView<T, X> : UIView where X : UIRect
	{
		#region Private - Constants

		private const int ViewWidth = 190;
		private const int ViewHeight = 112;
		private const int DefaultContentHeight = 24;

		#endregion

		#region Public - Fields

		protected X content;

		#endregion

		#region Private - Fields

		private UILabel titleLabel;
		private UILabel footnoteLabel;

		#endregion

		#region Public - Properties

		/// <summary>
		/// Leaves 40 of the width unused; at the default 190 width the content is 150 wide.
		/// </summary>
		protected int ContentWidth => (int)Width - 40;
		protected virtual int ContentHeight => DefaultContentHeight;

		#endregion

		#region Public - Methods

		protected override void Initialize()
		{
			base.Initialize();
			Size = new Vector2(ViewWidth, ViewHeight);
			BackgroundColor = Colors.Workouts.White8;
			SetCornerRadius(8f);

			titleLabel = LabelFactory.Create(transform, fontSize: 18, font: Fonts.Workouts.Roboto500);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Color = Colors.Workouts.Light;
			titleLabel.Alignment = TextAnchor.MiddleLeft;

			footnoteLabel = LabelFactory.Create(transform, fontSize: 14, font: Fonts.Workouts.Roboto400);
			footnoteLabel.name = nameof(footnoteLabel);
			footnoteLabel.Color = Colors.Workouts.Light;
			footnoteLabel.Alignment = TextAnchor.MiddleLeft;

			// CreateContentView is called from Initialize, so an override can use only what exists
			// at that point.
			content = CreateContentView();
			content.name = nameof(content);
		}

		public abstract void SetContent(T content);
		public abstract X CreateContentView();

		public void SetTitles(string title, string footnote)
		{
			titleLabel.Text = title;
			footnoteLabel.Text = footnote;
			// Only flags the layout; the owner has to trigger LayoutChildren before the new text
			// is placed.
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			content.Size = new Vector2(ContentWidth, ContentHeight);
			// Rows at x 24: title at y 16, content at 48, footnote at 80; with the default height
			// of 24 the footnote ends at 104, inside the 112 height.
			content.Layout(0f, 0f, 0f, 0f, 24f, 48, 0f, 0f);

			titleLabel.Size = new Vector2(ContentWidth, ContentHeight);
			titleLabel.Layout(0f, 0f, 0f, 0f, 24f, 16f, 0f, 0f);

			footnoteLabel.Size = new Vector2(ContentWidth, ContentHeight);
			footnoteLabel.Layout(0f, 0f, 0f, 0f, 24f, 80f, 0f, 0f);
		}

		#endregion
	}
}
