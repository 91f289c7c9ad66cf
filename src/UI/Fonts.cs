using UnityEngine;
using TMPro;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.UI
{
	/// <summary>
	/// Static helper class to provide access to different fonts in the project.
	/// </summary>
	public static class Fonts
	{
		/// <summary>
		/// Used only to warn when a fallback font fails to load.
		/// </summary>
		private static readonly NLogger log = SydenorLogger.GetLogger();

		#region Variables and Constants
		/// <summary>
		/// Formatting string for the resources directory (from which the resources are loaded)
		/// </summary>
		private const string FontResourcesPathFormat = "Fonts/{0}";

		/// <summary>
		/// Static cache of the loaded fonts.
		/// </summary>
		private static readonly Dictionary<string, TMP_FontAsset> fontCache = new Dictionary<string, TMP_FontAsset>();

		/// <summary>
		/// The key under which the WorkSansBlack font will be loaded in the resources.
		/// </summary>
		private const string WorkSansBlackKey = "WorkSans-Black";

		/// <summary>
		/// The key under which the WorkSansBold font will be loaded in the resources.
		/// </summary>
		private const string WorkSansBoldKey = "WorkSans-Bold";

		/// <summary>
		/// The key under which the DriveMonoExtraBold font will be loaded in the resources.
		/// </summary>
		private const string DriveMonoExtraBoldKey = "DriveMono-Extrabold";

		/// <summary>
		/// The location of the fallback fonts to be loaded at start.
		/// </summary>
		private const string FallbackFontsPath = "Fonts/Fallback";

		/// <summary>
		/// The name of the Noto Sans JP Medium font asset to fall back to
		/// NOTE: The format GenericMaterial and Med2SDF prevents doing a choppy version of the NotoSansJP font, only done for the SDF Primary font
		/// </summary>
		private const string NotoSansJPMedium = "NotoSansJP-Medium SDF";

		/// <summary>
		/// The name of the Noto Sans KR Medium font asset to fall back to
		/// NOTE: The format GenericMaterial and Med2SDF prevents doing a choppy version of the NotoSansKR font, only done for the SDF Primary font
		/// </summary>
		private const string NotoSansKRMedium = "NotoSansKR-Medium SDF";

		/// <summary>
		/// The name of the Noto Sans SC Medium font asset to fall back to
		/// NOTE: The format GenericMaterial and Med2SDF prevents doing a choppy version of the NotoSansSC font, only done for the SDF Primary font
		/// </summary>
		private const string NotoSansSCMedium = "NotoSansSC-Medium SDF";
		#endregion Variables and Constants

		public static class Workouts
		{
			/// <summary>
			/// Keys are relative to the Fonts folder, so this one loads from
			/// "Fonts/Workouts/BarlowCondensed-Regular".
			/// </summary>
			private const string BarlowCondensed400Key = "Workouts/BarlowCondensed-Regular";
			private const string BarlowCondensed500Key = "Workouts/BarlowCondensed-Medium";
			private const string BarlowCondensed600Key = "Workouts/BarlowCondensed-SemiBold";
			private const string BarlowCondensed700Key = "Workouts/BarlowCondensed-Bold";
			private const string Roboto400Key = "Workouts/Roboto-Regular";
			private const string Roboto500Key = "Workouts/Roboto-Medium";
			private const string Roboto700Key = "Workouts/Roboto-Bold";
			private const string Roboto900Key = "Workouts/Roboto-Black";

			public const int Size12 = 12;
			public const int Size14 = 14;
			public const int Size16 = 16;
			public const int Size18 = 18;
			public const int Size20 = 20;
			public const int Size24 = 24;
			public const int Size28 = 28;
			public const int Size32 = 32; 
			public const int Size40 = 40; 
			public const int Size56 = 56; 
			public const int Size64 = 64; 
			public const int Size80 = 80; 

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset BarlowCondensed400 { get { return GetFont(BarlowCondensed400Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset BarlowCondensed500 { get { return GetFont(BarlowCondensed500Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset BarlowCondensed600 { get { return GetFont(BarlowCondensed600Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset BarlowCondensed700 { get { return GetFont(BarlowCondensed700Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset Roboto400 { get { return GetFont(Roboto400Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset Roboto500 { get { return GetFont(Roboto500Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset Roboto700 { get { return GetFont(Roboto700Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset Roboto900 { get { return GetFont(Roboto900Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset FiraSansCondensed400 { get { return GetFont(Roboto400Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset FiraSansCondensed700 { get { return GetFont(Roboto700Key); } }

			/// <summary>
			/// Gets the tmp font asset.
			/// </summary>
			/// <value>The tmp font asset.</value>
			public static TMP_FontAsset FiraSansCondensed800 { get { return GetFont(Roboto900Key); } }
		}

		#region Font Size Constants
		// WorkSansBold and WorkSansBlack
		public const int SuperTinySize = 9;
		public const int ExtraTinySize = 10; 
		public const int TinySize = 12; 
		public const int SmallSize = 14; 
		public const int RegularSize = 16; 
		public const int LargeSize = 19; 
		public const int XLargeSize = 25; 
		public const int XXLargeSize = 36; 
		public const int HugeSize = 54;

		// Title sizes
		public const int ScreenTitleSize = 36;
		public const int ViewTitleSize = 25;

		// Ride sizes
		public const int SplitDistanceSize = 28;
		public const int SplitRiderNameSize = 28;
		public const int CurrentPowerSize = 40;
		public const int CurrentValueSize = 18;

		public const int UserViewTitleSize = 28;
		public const int StatisticsMainValueSize = 34;
		public const int StatisticsTitleSize = 24;

		public const int AutoConnectDeviceSize = 24;

		// Sizes named by their value
		public const int Size12 = 12;
		public const int Size14 = 14;
		public const int Size16 = 16;
		public const int Size18 = 18;
		public const int Size19 = 19;
		public const int Size40 = 40;
		public const int Size54 = 54;
		public const int Size56 = 56;
		#endregion Font Size Constants

		#region Properties
		public static TMP_FontAsset WorkSansBold { get { return GetFont(WorkSansBoldKey); } }

		public static TMP_FontAsset WorkSansBlack { get { return GetFont(WorkSansBlackKey); } }

		public static TMP_FontAsset DriveMonoExtraBold { get { return GetFont(DriveMonoExtraBoldKey); } }
		#endregion Properties

		/// <summary>
		/// Initializes fallback fonts. This function should be called once at the very start of the game.
		/// </summary>
		public static void InitFallbackFonts()
		{
			// This is TextMeshPro's global fallback list, edited in place, so every text that
			// relies on the global fallbacks is affected.
			var fallbackFonts = TMP_Settings.fallbackFontAssets;

			void AddFallbackFont(string fontAssetName)
			{
				var fontAsset = Resources.Load<TMP_FontAsset>($"{FallbackFontsPath}/{fontAssetName}");
				if (fontAsset != null)
				{
					fallbackFonts.Add(fontAsset);
				} else {
					log.Warn($"Fallback font asset {fontAssetName} failed to load.");
				}
			}

			// With no global fallback list, nothing is cleared or added.
			if (fallbackFonts == null)
			{
				return;
			}

			// Clearing first means repeated calls do not add duplicate entries.
			fallbackFonts.Clear();

			// TextMeshPro searches fallbacks in list order, so for glyphs shared between scripts
			// the JP font is used first, then KR, then SC. Fonts that fail to load are skipped
			// with a warning.
			AddFallbackFont(NotoSansJPMedium);
			AddFallbackFont(NotoSansKRMedium);
			AddFallbackFont(NotoSansSCMedium);
		}

		/// <summary>
		/// Gets a specific font by its size and typeface.
		/// </summary>
		/// <returns>The font.</returns>
		/// <param name="fontSize">Font size.</param>
		/// <param name="typeFace">Type face.</param>
		public static TMP_FontAsset GetFont(int fontSize, FontTypeFace typeFace = FontTypeFace.Proportional)
		{
			// Monospaced text always uses DriveMonoExtraBold, whatever the requested size.
			if (typeFace == FontTypeFace.Monospaced)
			{
				return DriveMonoExtraBold;
			}

			switch (typeFace)
			{
				case FontTypeFace.Proportional:
					{
						// Proportional sizes below LargeSize (19) use WorkSansBold, and sizes of
						// 19 or more use WorkSansBlack. For example, 16 gives Bold and 25 gives
						// Black.
						if (fontSize < LargeSize)
						{
							return WorkSansBold;
						}
						else
						{
							return WorkSansBlack;
						}
					}
				// Any other typeface gets null, so callers must handle a missing font.
				default: return null;
			}
		}

		private static TMP_FontAsset GetFont(string fontName)
		{
			// A failed load is cached as null too, so a missing font is not looked up again and
			// keeps returning null. The cache is a plain Dictionary with no locking.
			if (fontCache.ContainsKey(fontName))
			{
				return fontCache[fontName];
			}

			var result = Resources.Load<TMP_FontAsset>(string.Format(FontResourcesPathFormat, fontName));
			fontCache.Add(fontName, result);

			return result;
		}
	}
}
