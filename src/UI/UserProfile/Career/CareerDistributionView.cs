/*
 * Draws a bar chart of how users are spread over career levels. The bar for the user's own level
 * is drawn in that level's color, with its badge floating above it and a percentile sentence on
 * top. SetUserCareerData and SetStatisticalData may be called in either order. Each stores its
 * input, recomputes which children are visible and flags a relayout. LayoutChildren then places
 * the children and calls DrawGraph, which paints the bars into a Texture2D held by graphImage and
 * reused while its size stays the same. Missing or negative data shows a placeholder image and
 * message instead of the chart.
 */
using System.Linq;
using Sydenor.Backend.Career.Levels;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
	public class CareerDistributionView: UIView
	{
		public const int ReferenceWidth = 512;
		public const int ReferenceHeight = 240;
		
		public const string NoDataPlaceholderUrl = "Images/Workouts/ilu-empty-state-no-data";
		private static readonly Color BaseBarColor = Colors.Workouts.White24;
		
		private const int BarSpacing = 2;
		/// <summary>
		/// Floor height in texture pixels: every bar is at least this tall, even for a zero value,
		/// and only the height above it scales with the value.
		/// </summary>
		private const int GraphZeroLevel = 10;
		
		/// <summary>
		/// Levels start at 1 and map to distribution index + 1, so the default 0 highlights no bar;
		/// a negative level shows the placeholder.
		/// </summary>
		private int userLevel;
		private int userPointsPercentile;
		private float[] levelDistribution = new float[0];
		private Color levelColor;
		
		private UILabel comparisonLabel;
		private UIRawImage graphImage;
		private UICachedRawImageView currentBadgeImage;

		private UIRawImage NoDataPlaceholderImage;
		private UILabel NoDataPlaceholderLabel;
		
		/// <summary>
		/// Falls back to the plain bar color and no badge when the main level is null. The badge
		/// URL is set before UpdateItemsVisibility because that check only shows the badge when a
		/// URL exists.
		/// </summary>
		public void SetUserCareerData(int userLevel, CareerMainLevelData currentMainLevel, int userPointsPercentile)
		{
			this.userLevel = userLevel;
			this.userPointsPercentile = userPointsPercentile;
			levelColor = currentMainLevel != null ? currentMainLevel.GetColor() : BaseBarColor;
			currentBadgeImage.Url = currentMainLevel != null ? currentMainLevel.BadgeData?.Url : null;
			comparisonLabel.Text = I18n.Other.Get(userPointsPercentile > 0 ? "careerPercentileComparison" : "careerPercentileComparisonBeginner", userPointsPercentile);
			
			UpdateItemsVisibility();
			NeedsLayoutChildren = true;
		}

		/// <summary>
		/// Null is stored as an empty array, which shows the placeholder.
		/// </summary>
		public void SetStatisticalData(float[] levelDistribution)
		{
			this.levelDistribution = levelDistribution ?? new float[0];
		
			UpdateItemsVisibility();
			NeedsLayoutChildren = true;
		}
		
		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(ReferenceWidth, ReferenceHeight);
			SetCornerRadius(16);
			BackgroundColor = Colors.Workouts.Surface;
			
			graphImage = UIRect.Create<UIRawImage>(transform, nameof(graphImage));
			graphImage.Active = false;
			
			currentBadgeImage = UIRect.Create<UICachedRawImageView>(transform, nameof(currentBadgeImage));
			currentBadgeImage.Size = new Vector2(34, 34);
			currentBadgeImage.Active = false;
			
			comparisonLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			comparisonLabel.Color = Colors.Workouts.Light;
			comparisonLabel.name = nameof(comparisonLabel);
			comparisonLabel.Alignment = TextAnchor.MiddleLeft;
			comparisonLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			
			NoDataPlaceholderImage = UIRect.Create<UIRawImage>(transform, nameof(NoDataPlaceholderImage));
			NoDataPlaceholderImage.Texture = Resources.Load<Texture2D>(NoDataPlaceholderUrl);
			NoDataPlaceholderImage.Active = false;
			
			NoDataPlaceholderLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			NoDataPlaceholderLabel.Color = Colors.Workouts.Light;
			NoDataPlaceholderLabel.name = nameof(NoDataPlaceholderLabel);
			NoDataPlaceholderLabel.Alignment = TextAnchor.MiddleCenter;
			NoDataPlaceholderLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			NoDataPlaceholderLabel.Text = I18n.Other.Get("careerDistributionGraphNoData");
			NoDataPlaceholderLabel.TrimSize();
			NoDataPlaceholderLabel.Active = false;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			float centerX = Width * 0.5f;

			comparisonLabel.TrimSize(Width - 48);
			comparisonLabel.Position = new Vector2(24, 16);
			
			graphImage.Width = Width - 48;
			graphImage.CenterX = centerX;
			// The chart starts 48 units under the sentence and fills the height down to 24 units
			// above the bottom edge.
			graphImage.Top = comparisonLabel.Bottom + 48;
			graphImage.Height = Height - graphImage.Top - 24;
			
			// The placeholder scales with width: at 512 wide the image is 120 units square and
			// centered about 92 of 240 down, with the message about 196 down.
			NoDataPlaceholderImage.Size = 0.234375f * Width * Vector2.one;
			NoDataPlaceholderImage.Center = new Vector2(centerX, 0.383333f * Height) ;
			
			NoDataPlaceholderLabel.Center = new Vector2(centerX, 0.81666f * Height);

			DrawGraph();
		}
		
		private void DrawGraph()
		{
			// An empty distribution or a negative level draws nothing and leaves the texture as it
			// was.
			int barsCount = levelDistribution.Length;
			if (barsCount == 0 || userLevel < 0)
			{
				return;
			}

			float maxValue = levelDistribution.Max(); 
			
			int graphWidth = Mathf.CeilToInt(graphImage.Width);
			int uiHeight = Mathf.CeilToInt(graphImage.Height);
			
			// Scales a value against the maximum into the height above GraphZeroLevel and adds
			// that floor: uiHeight 100 and half the maximum give round(0.5 * 90) + 10 = 55. It is
			// only called after the zero-maximum check below.
			int GetBarHeight(int index)
			{
				return Mathf.RoundToInt(levelDistribution[index] / maxValue * (uiHeight - GraphZeroLevel)) + GraphZeroLevel;
			}

			// Integer division shares out the width left after the 2-pixel gaps: 464 wide with 10
			// bars gives (464 - 18) / 10 = 44. A width too small for the bars, or an all-zero
			// distribution, leaves the chart undrawn.
			int barWidth = (graphWidth - BarSpacing * (barsCount - 1)) / barsCount;

			if (barWidth <= 0 || maxValue == 0.0f)
			{
				return;
			}

			// The texture covers only whole bars and gaps (440 + 18 = 458 in that example), and
			// graphImage stretches it to its full width; point filtering keeps the bar edges
			// sharp.
			int textureWidth = barWidth * barsCount + BarSpacing * (barsCount - 1);
			
			var graphTexture = ClearGraphTexture(textureWidth, uiHeight);
			
			for (int i = 0; i < barsCount; i++)
			{
				int level = i + 1;
				
				int pixelX = (barWidth + BarSpacing) * i;
				int pixelHeight = GetBarHeight(i);
				
				Color barColor = level == userLevel ? levelColor : BaseBarColor;
				
				graphTexture.SetPixels32(pixelX, 0, barWidth, pixelHeight, ColorArray(barWidth * pixelHeight, (Color32) barColor));

				// The badge is centered on the user's bar after converting texture x to UI x with
				// the stretch ratio, and sits 5.8 units above the tallest of that bar and its two
				// neighbours.
				if (level == userLevel)
				{
					float imageToTextureRatio = (float) graphWidth / textureWidth;
					currentBadgeImage.CenterX = graphImage.Left + (pixelX + barWidth * 0.5f) * imageToTextureRatio;
					
					int prevBarHeight = i > 0 ? GetBarHeight(i - 1) : 0;
					int nextBarHeight = i < barsCount - 1 ? GetBarHeight(i + 1) : 0;
					int maxBarHeight = Mathf.Max(prevBarHeight, pixelHeight, nextBarHeight);
					currentBadgeImage.Bottom = graphImage.Bottom - maxBarHeight - 5.8f;
				}
			}
			
			// Apply uploads the painted pixels; until it runs, the SetPixels32 changes are not
			// shown.
			graphTexture.Apply();
		}

		/// <summary>
		/// Keeps graphImage's texture when it already has this size and replaces it otherwise. It
		/// then fills the texture with default Color32, which is transparent, wiping the bars from
		/// the previous draw.
		/// </summary>
		private Texture2D ClearGraphTexture(int width, int height)
		{
			if (graphImage.Texture == null || graphImage.Texture.width != width || graphImage.Texture.height != height)
			{
				graphImage.Texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
				{
					wrapMode = TextureWrapMode.Clamp,
					filterMode = FilterMode.Point
				};
			}
			
			((Texture2D) graphImage.Texture).SetPixels32(0, 0, width, height, new Color32[width * height]);
			return (Texture2D) graphImage.Texture;
		}

		private static Color32[] ColorArray(int size, Color32 color = default)
		{
			var array = new Color32[size];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = color;
			}
			return array;
		}

		/// <summary>
		/// Besides the checks below, the badge needs the user's level to have a bar (Length &gt;=
		/// userLevel) and a badge URL.
		/// </summary>
		private void UpdateItemsVisibility()
		{
			if (levelDistribution.Length == 0 || userLevel < 0 || userPointsPercentile < 0)
			{
				graphImage.Active = currentBadgeImage.Active = comparisonLabel.Active = false;
				NoDataPlaceholderLabel.Active = NoDataPlaceholderImage.Active = true;
				return;
			}
			
			graphImage.Active = comparisonLabel.Active = true;
			currentBadgeImage.Active = levelDistribution.Length >= userLevel && !string.IsNullOrEmpty(currentBadgeImage.Url);
			NoDataPlaceholderLabel.Active = NoDataPlaceholderImage.Active = false;
		}
	}
}
