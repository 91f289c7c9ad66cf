using System.Linq;
using UnityEngine;
using Sydenor.Utils;

namespace Sydenor.UI
{
	/// <summary>
	/// Provides access to commonly used colors in te game.
	/// </summary>
	public static class Colors
	{
		/// <summary>
		/// Workouts palette: these are opaque Color32 values, unlike the outer Colors members. Its
		/// Black is pure #000000, while the outer Colors.Black is #0A0C11.
		/// </summary>
		public static class Workouts
		{
			/// <summary>
			/// 24% transparent white color.
			/// </summary>
			public static Color White24 { get { var c = White; c.a = 0.24f; return c; } }

			/// <summary>
			/// Completely transparent black color.
			/// </summary>
			public static Color Black0 { get { var c = Black;	c.a = 0; return c; } }

			/// <summary> 
			/// 40% transparent black color.
			/// </summary>
			public static Color Black40 { get { var c = Black; c.a = .4f; return c; } }

			/// <summary> 
			/// 40% transparent white color.
			/// </summary>
			public static Color White40 { get { var c = White; c.a = .4f; return c; } }

			/// <summary> 
			/// 48% transparent black color.
			/// </summary>
			public static Color Black48 { get { var c = Black; c.a = .48f; return c; } }

			/// <summary> 
			/// 56% transparent white color.
			/// </summary>
			public static Color White56 { get { var c = White; c.a = .56f; return c; } }

			/// <summary> 
			/// 64% transparent white color.
			/// </summary>
			public static Color White64 { get { var c = White; c.a = .64f; return c; } }

			/// <summary> 
			/// 80% transparent white color.
			/// </summary>
			public static Color White80 { get { var c = White; c.a = .8f; return c; } }

			/// <summary> 
			/// 72% transparent black color.
			/// </summary>
			public static Color Black72 { get { var c = Black; c.a = .72f; return c; } }

			/// <summary> 
			/// 80% transparent black color.
			/// </summary>
			public static Color Black80 { get { var c = Black; c.a = .8f; return c; } }

			/// <summary> 
			/// 16% transparent black color.
			/// </summary>
			public static Color Black16 { get { var c = Black; c.a = .16f; return c; } }

			/// <summary> 
			/// 16% transparent white color.
			/// </summary>
			public static Color White16 { get { var c = White; c.a = .16f; return c; } }

			/// <summary> 
			/// 8% transparent white color.
			/// </summary>
			public static Color White8 { get { var c = White; c.a = .08f; return c; } }

			/// <summary> 
			/// Completely transparent white color.
			/// </summary>
			public static Color White0 { get { var c = White; c.a = 0; return c; } }

			/// <summary>
			/// Gets the color to be used on the fonts that overlay the power gradient.
			/// </summary>
			/// <returns>The power gradient font color.</returns>
			/// <param name="t">t value of the placement of the font</param>
			public static Color GetPowerGradientFontColor(float t)
			{
				// Positions at or above 0.42 along the power gradient get white text and lower
				// ones get black. For example, t = 0.5 gives White and t = 0.3 gives Black.
				var whiteToBlackTransition = 0.42f;

				// The boundary itself (t = 0.42) counts as white.
				if (t >= whiteToBlackTransition)
				{
					return White;
				}

				return Black;
			}

			#region UI Constants
			/// <summary>
			/// The background color for the pre-ride
			/// </summary>
			public static Color Background = new Color32(20, 20, 22, 255);

			/// <summary>
			/// The black (main text) color.
			/// </summary>
			public static Color Black = new Color32(0, 0, 0, 255);

			/// <summary>
			/// The surface color used for graph areas and other similar things.
			/// </summary>
			public static Color Surface = new Color32(35, 38, 47, 255);

			/// <summary>
			/// The white color used for almost all UI elements.
			/// </summary>
			public static Color White = new Color32(255, 255, 255, 255);

			/// <summary>
			/// A light gray used mostly for text.
			/// </summary>
			public static Color Light = new Color32(217, 217, 217, 255);

			/// <summary>
			/// The first color in the gradient
			/// </summary>
			public static Color Malachite = new Color32(113, 230, 101, 255);
			
			/// <summary>
			/// The second color in the gradient
			/// </summary>
			public static Color JuneBud = new Color32(183, 218, 51, 255);

			/// <summary>
			/// The third color in the gradient
			/// </summary>
			public static Color Jonquil = new Color32(252, 205, 0, 255);

			/// <summary>
			/// The fourth color in the gradient
			/// </summary>
			public static Color Pumpkin = new Color32(244, 120, 30, 255);

			/// <summary>
			/// The fifth color in the gradient
			/// </summary>
			public static Color ImperialRed = new Color32(236, 34, 59, 255);

			/// <summary>
			/// Color used for left/right balance
			/// </summary>
			public static Color VioletCrayola = new Color32(146, 48, 131, 255);

			/// <summary>
			/// Color used for left/right balance
			/// </summary>
			public static Color PersianBlue = new Color32(56, 61, 202, 255);

			/// <summary>
			/// Power gradient definition
			/// </summary>
			public static Color[] PowerGradient = new Color[] {
				Malachite,
				JuneBud,
				Jonquil,
				Pumpkin,
				ImperialRed,
			};

			/// <summary>
			/// Power gradient start position
			/// </summary>
			public static float[] PowerGradientLocations = new float[]
			{
				0, 0.17f, 0.33f, 0.5f, 1
			};
			#endregion UI Constants
		}

		#region Colors
		/// <summary>
		/// Completely transparent black color.
		/// </summary>
		public static Color Clear { get { return Color.clear; } }

		/// <summary>
		/// Black color.
		/// </summary>
		public static Color Black { get { return new Color(0.04f, 0.05f, 0.07f); } }

		/// <summary> 
		/// 90% transparent #0A0C11 color.
		/// </summary>
		public static Color Black90 { get { var c = Black; c.a = .9f; return c; } }

		/// <summary> 
		/// 50% transparent #0A0C11 color.
		/// </summary>
		public static Color Black50 { get { var c = Black; c.a = .5f; return c; } }

		/// <summary> 
		/// 40% transparent #0A0C11 color.
		/// </summary>
		public static Color Black40 { get { var c = Black; c.a = .4f; return c; } }

		/// <summary> 
		/// 80% transparent #0A0C11 color.
		/// </summary>
		public static Color Black80 { get { var c = Black; c.a = .8f; return c; } }

		/// <summary> 
		/// 70% transparent #0A0C11 color.
		/// </summary>
		public static Color Black70 { get { var c = Black; c.a = .7f; return c; } }

		/// <summary> 
		/// 64% transparent #0A0C11 color.
		/// </summary>
		public static Color Black64 { get { var c = Black; c.a = .64f; return c; } }

		/// <summary> 
		/// 25% transparent #0A0C11 color.
		/// </summary>
		public static Color Black25 { get { var c = Black; c.a = .25f; return c; } }

		/// <summary> 
		/// 8% transparent #0A0C11 color.
		/// </summary>
		public static Color Black8 { get { var c = Black; c.a = .08f; return c; } }

		/// <summary> 
		/// Completely transparent #0A0C11 color.
		/// </summary>
		public static Color Black0 { get { var c = Black; c.a = 0f; return c; } }


		/// <summary>
		/// Black color.
		/// </summary>
		public static Color RealBlack { get { return new Color(0, 0, 0); } }

		/// <summary> 
		/// 88% transparent #000000 color.
		/// </summary>
		public static Color RealBlack88 { get { var c = RealBlack; c.a = .88f; return c; } }

		/// <summary> 
		/// 72% transparent #000000 color.
		/// </summary>
		public static Color RealBlack72 { get { var c = RealBlack; c.a = .72f; return c; } }


		/// <summary> 
		/// Pure white
		/// </summary>
		public static Color White { get { return new Color(1, 1, 1); } }

		/// <summary> 
		/// 80% transparent white color.
		/// </summary>
		public static Color White80 { get { var c = White; c.a = .8f; return c; } }

		/// <summary> 
		/// 70% transparent white color.
		/// </summary>
		public static Color White70 { get { var c = White; c.a = .7f; return c; } }

		/// <summary> 
		/// 60% transparent white color.
		/// </summary>
		public static Color White60 { get { var c = White; c.a = .6f; return c; } }

		/// <summary> 
		/// 40% transparent white color.
		/// </summary>
		public static Color White40 { get { var c = White; c.a = .4f; return c; } }

		/// <summary> 
		/// 50% transparent white color.
		/// </summary>
		public static Color White50 { get { var c = White; c.a = .5f; return c; } }

		/// <summary> 
		/// 25% transparent white color.
		/// </summary>
		public static Color White25 { get { var c = White; c.a = .25f; return c; } }

		/// <summary> 
		/// 20% transparent white color.
		/// </summary>
		public static Color White20 { get { var c = White; c.a = .2f; return c; } }

		/// <summary>  
		/// 15% transparent white color.
		/// </summary>
		public static Color White15 { get { var c = White; c.a = .15f; return c; } }

		/// <summary> 
		/// 10% transparent white color.
		/// </summary>
		public static Color White10 { get { var c = White; c.a = .1f; return c; } }

		/// <summary> 
		/// 8% transparent white color.
		/// </summary>
		public static Color White8 { get { var c = White; c.a = .08f; return c; } }

		/// <summary> 
		/// 5% transparent white color.
		/// </summary>
		public static Color White5 { get { var c = White; c.a = .05f; return c; } }

		/// <summary> 
		/// Completely transparent white color.
		/// </summary>
		public static Color White0 { get { var c = White; c.a = 0; return c; } }


		/// <summary> 
		/// #999999 color used in Lorvavo UI.
		/// </summary>
		public static Color Gray { get { return new Color(0.6f, 0.6f, 0.6f); } }

		/// <summary> 
		/// 33% transparent #999999 color used in Lorvavo UI.
		/// </summary>
		public static Color Gray33 { get { var c = Gray; c.a = .33f; return c; } }

		/// <summary> 
		/// #CCCCCC color used in Lorvavo UI.
		/// </summary>
		public static Color LightGray { get { return new Color(0.8f, 0.8f, 0.8f); } }

		/// <summary> 
		/// #3b3f45 color used in Lorvavo UI.
		/// </summary>
		public static Color DarkGray { get { return new Color(0.23f, 0.24f, 0.25f); } }

		/// <summary>
		/// #303333 color used for VP ride and lobby background.
		/// </summary>
		public static Color VirtualPartnersBackgroundGray { get { return new Color(0.188f, 0.196f, 0.196f); } }

		/// <summary> 
		/// #555 color used in Lorvavo UI.
		/// </summary>
		public static Color DarkGray33 { get { var c = DarkGray; c.a = .33f; return c; } }

		/// <summary> 
		/// #: 42 42 42 color used in Lorvavo UI.
		/// </summary>
		public static Color LorvavoGrayBackground { get { return new Color(0.26f, 0.26f, 0.26f); } }

		/// <summary> 
		/// #: 4A FA 3F color used in Lorvavo UI.
		/// </summary>
		public static Color LorvavoGreen { get { return new Color(0.29f, 0.98f, 0.24f); } }

		/// <summary> 
		/// #: F4 48 66 color used in Lorvavo UI.
		/// </summary>
		public static Color LorvavoRed { get { return new Color(0.96f, 0.28f, 0.4f); } }


		/// <summary> 
		/// #E75C2D color used in Sydenor UI.
		/// </summary>
		public static Color Orange { get { return new Color(0.89f, 0.36f, 0.18f); } }

		/// <summary> 
		/// #A7360F color used in Sydenor UI.
		/// </summary>
		public static Color DarkOrange { get { return new Color(0.65f, 0.21f, 0.08f); } }

		/// <summary> 
		/// #5cc82b color used in Sydenor UI.
		/// </summary>
		public static Color Green { get { return new Color(0.36f, 0.78f, 0.17f); } }

		/// <summary> 
		/// 50% transparent #5cc82b color used in Sydenor UI.
		/// </summary>
		public static Color Green50 { get { var c = Green; c.a = .5f; return c; } }

		/// <summary> 
		/// #36A9DA color used in Sydenor UI.
		/// </summary>
		public static Color Blue { get { return new Color(0.21f, 0.66f, 0.86f); } }

		/// <summary> 
		/// 50% transparent #36A9DA color used in Sydenor UI.
		/// </summary>
		public static Color Blue50 { get { var c = Blue; c.a = .5f; return c; } }

		/// <summary> 
		/// #2983AD color used in Sydenor UI.
		/// </summary>
		public static Color Blue25 { get { return new Color(0.16f, 0.52f, 0.67f); } }

		/// <summary> 
		/// #FACF04 color used in Sydenor UI.
		/// </summary>
		public static Color Yellow { get { return new Color(0.98f, 0.81f, 0.02f); } }

		/// <summary> 
		/// 70% transparent #FACF04 color used in Sydenor UI.
		/// </summary>
		public static Color Yellow70 { get { var c = Yellow; c.a = .7f; return c; } }

		/// <summary> 
		/// 8% transparent #FACF04 color used in Sydenor UI.
		/// </summary>
		public static Color Yellow8 { get { var c = Yellow; c.a = .08f; return c; } }

		/// <summary> 
		/// #8C2EE4 color used in Sydenor UI.
		/// </summary>
		public static Color Purple { get { return new Color(0.549f, 0.18f, 0.894f); } }

		/// <summary> 
		/// #916D2E color used in Sydenor UI.
		/// </summary>
		public static Color Brown { get { return new Color(0.5686f, 0.4745f, 0.18f); } }

		/// <summary> 
		/// #33907b color used in Sydenor UI.
		/// </summary>
		public static Color DarkGreen { get { return new Color(0.2f, 0.5647f, 0.48f); } }

		/// <summary> 
		/// #ED2323 color used in Sydenor UI.
		/// </summary>
		public static Color Red { get { return new Color(0.9294f, 0.1372549f, 0.1372549f); } }

		/// <summary> 
		/// #38255F color used in Sydenor UI.
		/// </summary>
		public static Color DarkPurple { get { return new Color(0.2196f, 0.145f, 0.372549f); } }

		/// <summary> 
		/// #E32E5E color used in Sydenor UI.
		/// </summary>
		public static Color Pink { get { return new Color(0.89f, 0.18f, 0.38f); } }


		/// <summary> 
		/// #3F5795 color used in Sydenor UI.
		/// </summary>
		public static Color Facebook { get { return new Color(0.25f, 0.35f, 0.58f); } }

		/// <summary> 
		/// #69ADE8 color used in Sydenor UI.
		/// </summary>
		public static Color Twitter { get { return new Color(0.41f, 0.67f, 0.91f); } }

		/// <summary> 
		/// #FC4C02 color used in Sydenor UI.
		/// </summary>
		public static Color Strava { get { return ColorUtils.FromHex("#FC4C02"); } }


		/// <summary> 
		/// #CD9578 color used in Sydenor UI.
		/// </summary>
		public static Color SkinIvory { get { return new Color(0.806f, 0.58246934f, 0.49166f); } }

		/// <summary> 
		/// #D69366 color used in Sydenor UI.
		/// </summary>
		public static Color SkinSand { get { return new Color(0.8392157f, 0.53488964f, 0.3944314f); } }

		/// <summary> 
		/// #DFA35C color used in Sydenor UI.
		/// </summary>
		public static Color SkinWarmBeige { get { return new Color(0.88f, 0.6033133f, 0.40567997f); } }

		/// <summary> 
		/// #955234 color used in Sydenor UI.
		/// </summary>
		public static Color SkinHoney { get { return new Color(0.5849056f, 0.32689252f, 0.20692417f); } }

		/// <summary> 
		/// #7D472A color used in Sydenor UI.
		/// </summary>
		public static Color SkinAlmond { get { return new Color(0.492f, 0.27980042f, 0.156948f); } }

		
		/// <summary>
		/// All colors available in Sydenor
		/// </summary>
		public static readonly Color[] RiderColors = new Color[] {
			Green,
			Orange,
			Yellow,
			DarkOrange,
			Gray,
			Pink,
			Purple,
			DarkPurple,
			DarkGreen,
			Brown,
			Red
		};

		/// <summary> 
		/// All colors availabe for skins.
		/// </summary>
		public static readonly Color[] SkinColors = new Color[]
		{
			SkinAlmond, SkinHoney, SkinWarmBeige, SkinSand, SkinIvory
		};
		
		/// <summary>
		/// All colors available for skins in hex as strings.
		/// </summary>
		public static readonly string[] SkinHexColors = SkinColors.Select(c => ColorUtils.ToHexRGB(c)).ToArray();

		/// <summary> 
		/// Colors for hearth rate zones
		/// </summary>
		public static readonly Color[] ZoneColors = new Color[] {
			new Color(0.45f, 0.45f, 0.9f), // 45 45 90
			new Color(0.45f, 0.75f, 0.9f), // 45 75 90
			new Color(0.45f, 0.9f, 0.75f), // 45 90 75
			new Color(0.45f, 0.9f, 0.45f), // 45 90 45
			new Color(0.75f, 0.9f, 0.45f), // 75 90 45
			new Color(0.9f, 0.75f, 0.45f), // 90 75 45
			new Color(0.9f, 0.45f, 0.45f), // 90 45 45
		};

		/// <summary>
		/// All colors needed for the old skin.
		/// </summary>
		public static readonly Color[] OldSkinColors = new Color[]
		{
			new Color(0.55f, 0.33f, 0.14f), // 8E5624
			new Color(0.77f, 0.53f, 0.26f), // C48743
			new Color(0.88f, 0.67f, 0.41f), // E0AB68
			new Color(0.95f, 0.76f, 0.49f), // FCC27E
			new Color(1f, 0.86f, 0.67f), // FFDBAB
		};

		/// <summary> 
		/// All colors available for skins in hex as strings.
		/// </summary>
		public static readonly string[] OldSkinHexColors = OldSkinColors.Select(c => ColorUtils.ToHexRGB(c)).ToArray();
		#endregion Colors
	}
}
