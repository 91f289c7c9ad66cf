using UnityEngine;

namespace Sydenor.UI
{
	/// <summary>
	/// Contains all the information about graphics quality for Sydenor
	/// </summary>
	public static class GraphicsQuality
	{
		/// <summary>
		/// Thresholds where the optimized graphic load can be set
		/// </summary>
		public const int Low = 0;

		/// <summary>
		/// Thresholds where the powerful graphic load can be set
		/// </summary>
		public const int Normal = 1;

		/// <summary>
		/// Thresholds where the max limit graphic load can be set
		/// </summary>
		public const int High = 2;

		/// <summary>
		/// Gets the screen resolution to be used by the game at a particular point of time.
		/// </summary>
		/// <returns></returns>
		public static Vector2Int GetScreenResolution(int level)
		{
			// level indexes screenWidths, so only 0, 1 and 2 (Low, Normal, High) are valid; any
			// other value throws IndexOutOfRangeException.
			var screenWidth = screenWidths[level];

			// When the display size is unknown (zero), a 4:3 size is used. For example, level 1
			// gives 1440x1080.
			if (MaxScreenWidth == 0 || MaxScreenHeight == 0)
			{
				return new Vector2Int(screenWidth, screenWidth * 3 / 4);
			}

			// A target wider than the display falls back to the display's own resolution.
			if (screenWidth > MaxScreenWidth)
			{
				return new Vector2Int(MaxScreenWidth, MaxScreenHeight);
			}

			// The height follows the display's aspect ratio. For example, on a 2560x1440 display
			// level 1 gives 1440 / 1.778, which rounds to 810, so 1440x810.
			var aspectRatio = (float) MaxScreenWidth / MaxScreenHeight;
			var screenHeight = Mathf.RoundToInt(screenWidth / aspectRatio);
					
			return new Vector2Int(screenWidth, screenHeight);
		}

		/// <summary>
		/// Gets the estimated pixel fillrate.
		/// </summary>
		/// <returns>The estimated pixel fillrate.</returns>
		public static int GetEstimatedPixelFillrate()
		{
			// Assuming base value of old builds of Surface Book
			var shaderLevel = SystemInfo.graphicsShaderLevel;
			var graphicsMemorySize = SystemInfo.graphicsMemorySize;
			var processorCount = SystemInfo.processorCount;

			var fillrate = 0;

			// The base value steps up with the shader level: below 10, below 20, below 30, and 30
			// or more.
			if (shaderLevel < 10)
			{
				fillrate = 1000;
			} else if (shaderLevel < 20)
			{
				fillrate = 1300;
			} else if (shaderLevel < 30)
			{
				fillrate = 2000;
			} else {
				fillrate = 3000;
			}

			// Fewer than 3 processors leave the value unchanged.
			if (processorCount >= 6)
			{
				fillrate *= 3;
			} else if (processorCount >= 3)
			{
				fillrate *= 2;
			}

			// Memory between 129 and 511 MB leaves the value unchanged. For example, shader level
			// 50 with 8 cores and 2048 MB gives 3000 * 3 * 2 = 18000.
			if (graphicsMemorySize >= 512)
			{
				fillrate *= 2;
			} else if (graphicsMemorySize <= 128)
			{
				fillrate /= 2;
			}

			return fillrate;
		}

		/// <summary>
		/// The display resolution is read once, when the type is first used; later display changes
		/// are not seen.
		/// </summary>
		private static readonly int MaxScreenWidth = Screen.currentResolution.width;
		private static readonly int MaxScreenHeight = Screen.currentResolution.height;
		private static int[] screenWidths = new int[] { 1024, 1440, 1920 }; // 1080 - 1280/714, 1444 - 1920/964, 2026 - 2640/1680
	}
}
