/*
 * A single rounded progress segment: a bordered track with a child fill whose width is the stored
 * fraction of the track width. SetValue clamps to 0..1 and resizes the fill only when the value
 * changes, and each layout pass resizes it again to follow the track.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
	public class CareerProgressBar: UIView
	{
		private const float ReferenceHeight = 8;
		
		private UIView progressView;
		private float value;
		
		protected override void Initialize()
		{
			base.Initialize();
			
			Height = ReferenceHeight;
			BackgroundColor = Colors.Workouts.White8;
			BorderColor = Colors.Workouts.White24;
			BorderWidth = 1;

			progressView = UIRect.Create<UIView>(transform);
			progressView.name = nameof(progressView);
			progressView.BackgroundColor = Colors.Workouts.Jonquil;
			
			// float.MaxValue asks for a full pill, which the override turns into half the current
			// height for the fill. This call therefore comes after progressView is created.
			SetCornerRadius(float.MaxValue);
		}
		
		public void SetValue(float value)
		{
			value = Mathf.Clamp01(value);
			if (this.value == value)
			{
				return;
			}

			this.value = value;
			UpdateProgress();
		}

		public override void SetCornerRadius(float radius)
		{
			base.SetCornerRadius(radius);

			if (radius == float.MaxValue)
			{
				radius = Height / 2;
			}
			
			progressView.SetCornerRadius(radius);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			progressView.Position = new Vector2(0, 0);
			progressView.Height = Height;
			
			UpdateProgress();
		}

		private void UpdateProgress()
		{
			progressView.Width = value * Width;
		}
	}
}
