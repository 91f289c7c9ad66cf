/*
 * Animates a coin by moving the raw image's UV rect across a grid-shaped spritesheet. Initialize
 * loads an 8×8 sheet and uses its first 61 cells, advanced by elapsed time at 60 frames per
 * second. Update moves a fractional frame index forward, wraps it at frameCount and counts down
 * loops until playback stops.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Career
{
	public class AnimatedSydenorCoinView : UIRawImage
	{
		int columns;
		int rows;
		float uvFrameWidth;
		float uvFrameHeight;
		int frameCount;
		bool isTimeBased;
		float fps;
		float currentIndex;
		bool isPlaying;
		int loopCounter;

		protected override void Update()
		{
			base.Update();

			if (isPlaying)
			{
				if (isTimeBased)
				{
					// This equals fps times deltaTime. At 60 fps and a deltaTime of 0.0167 the
					// index moves about one frame per update.
					currentIndex += fps / (1f / Time.deltaTime);
				}
				else
				{
					currentIndex++;
				}

				// Subtracting rather than resetting keeps the fractional remainder. A loop count
				// that starts at 0 or below never reaches 0 here, so playback repeats until Stop
				// is called.
				if (currentIndex >= frameCount)
				{
					currentIndex -= frameCount;
					loopCounter--;
					if (loopCounter == 0)
					{
						isPlaying = false;
					}
				}

				SetUV((int)currentIndex);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			Setup("Images/Career/SydenorCoinsSpritesheet", 8, 8, 61, true, 60);
		}

		void Setup(string texturePath, int columns, int rows, int frameCount = 0, bool isTimeBased = false, float fps = 30)
		{
			this.columns = columns;
			this.rows = rows;
			uvFrameWidth = 1f / columns;
			uvFrameHeight = 1f / rows;
			// A frameCount of 0 or less means every cell is used, which is rows × columns.
			this.frameCount = frameCount > 0 ? frameCount : rows * columns;

			Texture = Resources.Load<Texture2D>(texturePath);

			this.isTimeBased = isTimeBased;
			this.fps = fps;

			SetUV(0);
		}

		/// <summary>
		/// Divides the index into a row and a column, then flips the row because UV y grows upward.
		/// For example, index 10 on an 8×8 sheet gives row 1 and column 2, flipped to row 6, which
		/// is the rect (0.25, 0.75, 0.125, 0.125).
		/// </summary>
		void SetUV(int index)
		{
			var x = index / columns;
			var y = index - x * columns;

			x = rows - 1 - x;

			UvRect = new Rect(uvFrameWidth * y, uvFrameHeight * x, uvFrameWidth, uvFrameHeight);
		}

		/// <summary>
		/// Play leaves currentIndex where it is, so it continues from the current frame.
		/// </summary>
		public void Play(int loops = 1)
		{
			loopCounter = loops;
			isPlaying = true;
		}

		public void Stop(bool reset = true)
		{
			isPlaying = false;
			if (reset)
			{
				currentIndex = 0;
				SetUV((int)currentIndex);
			}
		}

		/// <summary>
		/// Lets the current pass finish and then stop, unless Play sets a new count first.
		/// </summary>
		public void StopAfterLoop()
		{
			loopCounter = 1;
		}
	}
}
