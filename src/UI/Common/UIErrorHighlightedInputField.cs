/*
 * Extends an input field with an error state. SetError sets a 2-unit orange border and shows or
 * hides a dark orange label, and any edit to the text clears the error again. The label follows
 * one of four layout modes. Normal and TrimWidth size the label to its text and then place it
 * beside the field by ErrorLabelLocation, while the two rect modes use the position and size given
 * to SetErrorLabelRectLayout and ignore ErrorLabelLocation.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common
{
	public class UIErrorHighlightedInputField : UIInputField 
	{
		public enum ErrorLocation
		{
			Above,
			Bellow,
			Left,
			Right,
			LeftBottom
		}

		public enum ErrorMessageLayout
		{
			Normal,
			StaticRect,
			DynamicRect,
			TrimWidth
		}

		private const int ErrorMessageHorizontalOffset = 15;

		private Vector2 errorLabelPosition;
		/// <summary>
		/// Saved by the rect and trim-width setters; the trim-width mode uses only x.
		/// </summary>
		private Vector2 errorLabelSize;

		public ErrorLocation ErrorLabelLocation { get; set; } = ErrorLocation.Bellow;
		public ErrorMessageLayout ErrorMessageLabelLayout { get; set; }
		public UILabel ErrorLabel { get; private set; }
		public bool HasError { get; private set; }

		public void SetError(bool error, string text = null)
		{
			HasError = error;
			BorderWidth = error ? 2 : 0;
			ErrorLabel.Text = text;
			ErrorLabel.Hidden = !error;
			// Outside the static rect mode, size is reset so the following layout sizes the label
			// from the new text instead of the old one.
			if (ErrorMessageLabelLayout != ErrorMessageLayout.StaticRect)
			{
				ErrorLabel.Size = Vector2.zero;
			}
			// The layout runs at once so the label takes its new text and visibility immediately.
			LayoutChildren();
		}

		protected override void Initialize()
		{
			base.Initialize();
			ErrorLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
			ErrorLabel.name = "ErrorLabel";
			ErrorLabel.Color = Colors.DarkOrange;
			BorderColor = Colors.Orange;
			// Any edit clears a shown error; the HasError check skips the reset when no error is
			// shown.
			OnValueChanged.AddListener(_ =>
			{
				if (HasError)
				{
					SetError(false);
				}
			});
			// The field starts with no border and the label hidden.
			SetError(false);
		}

		public void SetErrorLabelRectLayout(Vector2 position, Vector2 size, bool dynamic)
		{
			ErrorMessageLabelLayout = dynamic ? ErrorMessageLayout.DynamicRect : ErrorMessageLayout.StaticRect;
            ErrorLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            ErrorLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			// The values are stored as well as applied because SetError zeroes the label size in
			// DynamicRect mode, and LayoutChildren restores them from these fields.
			ErrorLabel.Size = errorLabelSize = size;
			ErrorLabel.Position = errorLabelPosition = position;
			ErrorLabel.Alignment = TextAnchor.UpperLeft;
		}

		public void SetErrorLabelTrimWidthLayout(float width, int fontSize=16)
		{
			ErrorMessageLabelLayout = ErrorMessageLayout.TrimWidth;

			errorLabelSize.x = width;
			ErrorLabel.TrimSize(width);
			ErrorLabel.FontSize = fontSize;

			// The relayout is deferred and will trim the label to the new width.
			NeedsLayoutChildren = true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			OnValueChanged.RemoveAllListeners();
		}


		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			if (ErrorLabel.Active)
			{
				switch (ErrorMessageLabelLayout)
				{
					case ErrorMessageLayout.Normal:
						ErrorLabel.TrimSize();
						break;
					case ErrorMessageLayout.TrimWidth:
						ErrorLabel.TrimSize(errorLabelSize.x);
						break;
					case ErrorMessageLayout.DynamicRect:
						// Restores the rect after SetError's reset, assigning only values that
						// differ.
						if (!ErrorLabel.Size.Equals(errorLabelSize))
						{
							ErrorLabel.Size = errorLabelSize;
						}
						if (!ErrorLabel.Position.Equals(errorLabelPosition))
						{
							ErrorLabel.Position = errorLabelPosition;
						}
						return;
					case ErrorMessageLayout.StaticRect:
						// In static rect mode the layout leaves the label exactly where
						// SetErrorLabelRectLayout put it.
						return;
				}
				
				switch (ErrorLabelLocation)
				{
					case ErrorLocation.Above:
						ErrorLabel.Layout(0.5f, 0, 0.5f, 1, 0, 0, 0, 0);
						break;
					case ErrorLocation.Bellow:
                        ErrorLabel.Layout(0.5f, 1, 0.5f, 0, 0, 0, 0, 0);
						break;
					case ErrorLocation.Right: 
						ErrorLabel.Layout(1, 0.5f, 0, 0.5f, 0, 0, 0, 0);
						// The side placements are pushed 15 units further from the field.
						ErrorLabel.Left += ErrorMessageHorizontalOffset;
						break;
					case ErrorLocation.Left:
						ErrorLabel.Layout(0, 0.5f, 1, 0.5f, 0, 0, 0, 0);
						ErrorLabel.Right -= ErrorMessageHorizontalOffset;
						break;
					case ErrorLocation.LeftBottom:
                        ErrorLabel.Layout(0, 1, 1, 1, 0, 0, 0, 0);
						ErrorLabel.Right -= ErrorMessageHorizontalOffset;
						break;
				}
			}
		}
	}
}
