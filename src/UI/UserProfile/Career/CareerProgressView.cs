/*
 * Shows progress as a row of CareerProgressBar segments whose widths grow from left to right. The
 * value counts whole segments: its integer part fills that many, and its fraction partly fills the
 * next one. Changing ProgressBarCount adds or destroys segments and flags a relayout, which scales
 * the reference widths and gaps to the actual width.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
	public class CareerProgressView: UIRect
	{
		public const int DefaultProgressBarCount = 10;
		
		private const float ReferenceHeight = 8;
		private const float ReferenceSpace = 12;
		
		public int ProgressBarCount
		{
			get => progressBarCount;
			set
			{
				if (progressBarCount != value)
				{
					progressBarCount = value;
					UpdateProgressBars();
				}
			}
		}
		
		private float value;
		
		private int progressBarCount;
		private readonly List<CareerProgressBar> progressBars = new List<CareerProgressBar>();

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(GetReferenceWidth(), ReferenceHeight);
			ProgressBarCount = DefaultProgressBarCount;
		}
		
		public void SetValue(float value)
		{
			// Clamped to the current count, so the count must be set first. For example, 3.25 with
			// 10 bars fills bars 0 to 2 and a quarter of bar 3.
			value = Mathf.Clamp(value, 0, ProgressBarCount);
			if (this.value == value)
			{
				return;
			}

			this.value = value;
			UpdateProgress();
		}

		protected override void LayoutChildren()
		{	
			base.LayoutChildren();

			float referenceWidth = GetReferenceWidth();
			
			// Bars and gaps are scaled by the same ratio, so the row spans exactly Width.
			float widthRatio = Width / referenceWidth;
			float space = widthRatio * ReferenceSpace;
			
			float position = 0;
			for (int i = 0; i < progressBars.Count; i++)
			{
				var progressBar = progressBars[i];
				progressBar.Width = widthRatio * GetProgressBarReferenceWidth(i);
				progressBar.Height = Height;
				progressBar.Position = new Vector2(position, 0);
				
				position = progressBar.Right + space;
			}
		}

		private void UpdateProgressBars()
		{
			while (progressBars.Count > ProgressBarCount)
			{
				int index = progressBars.Count - 1;
				var progressBar = progressBars[index];
				progressBars.RemoveAt(index);
				Destroy(progressBar.gameObject);
			}

			for (int i = progressBars.Count; i < ProgressBarCount; i++)
			{
				var progressBar = UIRect.Create<CareerProgressBar>(transform);
				progressBar.name = $"{nameof(progressBar)}{i + 1}";
				progressBars.Add(progressBar);
			}

			NeedsLayoutChildren = true;
		}

		private void UpdateProgress()
		{
			foreach (var progressBar in progressBars)
			{
				progressBar.SetValue(0);
			}

			int fullBars = (int)value;
			float lastBarValue = value - fullBars;
			for (int i = 0; i < fullBars && i < ProgressBarCount; i++)
			{
				progressBars[i].SetValue(1);
			}
			
			// When the value equals the count, every bar is already full and there is no next bar
			// to index.
			if (fullBars < ProgressBarCount)
			{
				progressBars[fullBars].SetValue(lastBarValue);
			}
		}

		/// <summary>
		/// For the default 10 bars the total is 330 from index * (index + 1), plus 10 * 12 of base
		/// width, plus 9 gaps of 12, giving 558.
		/// </summary>
		private float GetReferenceWidth()
		{
			float width = (ProgressBarCount - 1) * ReferenceSpace;
			
			for (int i = 0; i < ProgressBarCount; i++)
			{
				width += GetProgressBarReferenceWidth(i);	
			}
			
			return width;
		}

		private float GetProgressBarReferenceWidth(int index)
		{
			// Width grows quadratically with the index: 12, 14, 18, 24 for indices 0 to 3.
			return index * (index + 1) + ReferenceSpace;
		}
	}
}
