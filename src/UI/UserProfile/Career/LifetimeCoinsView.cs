/*
 * Square card showing the lifetime coin total. It has a localized title at top left, an animated
 * coin in the center that starts playing when the view starts, and the formatted count along the
 * bottom. Set only replaces the count text, and layout depends only on the card size.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Career;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
	public class LifetimeCoinsView: UIView
	{
		public const int ReferenceSize = 240;

		private const int CoinSize = 80;
		private const int SideInset = 24;

		private UILabel titleLabel;
		private UILabel coinsLabel;
		private AnimatedSydenorCoinView coinView;
		
		protected override void Initialize()
		{
			base.Initialize();
			
			Size = new Vector2(ReferenceSize, ReferenceSize);
			SetCornerRadius(16);
			BackgroundColor = Colors.Workouts.Surface;
			
			titleLabel = LabelFactory.Create(transform, I18n.Other.Get("lifetimeCoins"), 18, Fonts.Workouts.Roboto500);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Color = Colors.Workouts.Light;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			
			// Font size 24, the same value as SideInset; the text wraps within the label's fixed
			// width.
			coinsLabel = LabelFactory.Create(transform, SideInset, Fonts.Workouts.Roboto700);
			coinsLabel.name = nameof(coinsLabel);
			coinsLabel.Color = Colors.Workouts.White;
			coinsLabel.Alignment = TextAnchor.MiddleCenter;
			coinsLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			
			coinView = UIRect.Create<AnimatedSydenorCoinView>(transform);
			coinView.name = nameof(coinView);
			coinView.Size = new Vector2(CoinSize, CoinSize);
		}
		
		protected override void Start()
		{
			base.Start();
			
			coinView.Play();
		}

		public void Set(int coins)
		{
			coinsLabel.Text = CareerHelper.FormatSydenorPoints(coins);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.TrimSize(Width - 2 * SideInset);
			titleLabel.Position = new Vector2(SideInset, 16);
			
			coinView.Center = Size / 2.0f;

			// At the 240 reference size the count spans x 24 to 216 and y 184 to 216, ending 24
			// units above the bottom edge.
			float coinsLabelWidth = Width - 2 * SideInset;
			coinsLabel.Size = new Vector2(coinsLabelWidth, 32);
			coinsLabel.CenterX = Width / 2.0f;
			coinsLabel.Bottom = Height - SideInset;
		}
	}
}
