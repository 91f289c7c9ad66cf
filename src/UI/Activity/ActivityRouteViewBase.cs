/*
 * Builds a route card from child views that Initialize creates once; Set fills them and asks for a
 * new layout, and LayoutChildren then places them. Set reads fields that only Initialize assigns,
 * so it may be called only after Initialize has run. The favourite state lives in isFavourite,
 * which both Set and a button click change through SetFavourite.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Route card of the activity summary: the route's video screen with its profile and the
    /// rider's progress on it, the route's rating, length, slopes, record and best video quality,
    /// and a favourite toggle. Subclasses give the card its size.
    /// </summary>
    public abstract class ActivityRouteViewBase : UIView
    {
        /// <summary>
        /// Resources path of the favourite button's sprite, loaded once in Initialize.
        /// </summary>
        private const string FavouriteIcon = "Images/Icons/icon-favourite";

        protected UICachedImageView videoScreenImage;
        protected RouteProfileImageView profileImage;
        protected RatingView rating;
        protected UILabel lengthLabel;
        protected UILabel slopeLabel;
        protected UILabel recordLabel;
        protected UILabel qualityLabel;

        private UIWaitingIndicatorView waitingIndicator;
        /// <summary>
        /// Stays null until Set passes an action; a click before that only flips the colour, since
        /// the call is null-conditional.
        /// </summary>
        private Action<bool> favouriteAction;
        /// <summary>
        /// The favourite state as shown; a click flips whatever value Set or an earlier click left
        /// here.
        /// </summary>
        private bool isFavourite;

        public UIButton FavouriteButton { get; private set; }

        protected abstract Vector2 ViewSize { get; }

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            BackgroundColor = Colors.White;
            SetCornerRadius(16f);

            videoScreenImage = UIRect.Create<UICachedImageView>(transform, nameof(videoScreenImage));
            profileImage = UIRect.Create<RouteProfileImageView>(transform, nameof(profileImage));

            rating = UIRect.Create<RatingView>(transform, nameof(rating));

            lengthLabel = LabelFactory.Create(transform, 19, FontTypeFace.Monospaced);
            lengthLabel.name = nameof(lengthLabel);
            lengthLabel.Color = Colors.Black;
            slopeLabel = LabelFactory.Create(transform, 16);
            slopeLabel.name = nameof(slopeLabel);
            slopeLabel.Color = Colors.Black;
            recordLabel = LabelFactory.Create(transform, 16);
            recordLabel.name = nameof(recordLabel);
            recordLabel.Color = Colors.Black;
            qualityLabel = LabelFactory.Create(transform, 16);
            qualityLabel.name = nameof(qualityLabel);
            qualityLabel.Color = Colors.Black;

            FavouriteButton = ButtonFactory.Create(transform, null, Resources.Load<Sprite>(FavouriteIcon), ButtonSize.Plain, ButtonStyle.Round);
            FavouriteButton.name = nameof(FavouriteButton);
            FavouriteButton.Size = new Vector2(44, 44);
            FavouriteButton.OnClick.AddListener(() =>
            {
                // The toggle is shown at once; the action tells the owner the new state.
                SetFavourite(!isFavourite);
                favouriteAction?.Invoke(isFavourite);
            });

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform, nameof(waitingIndicator));
            waitingIndicator.SetTarget(this);
        }

        public void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        /// <summary>
        /// Fills the card. A record of 0 seconds or less shows no record; a quality of 0 (a route
        /// without video) shows no quality.
        /// </summary>
        public void Set(int routeRating, double length, double avgSlope, double maxSlope, double recordSeconds, bool favourite, int maxQualityLevel, UnitSystem unitSystem, string videoScreen, string profile, float progress, Action<bool> favouriteAction, bool specialRoute)
        {
            rating.SetRating(routeRating);
            lengthLabel.Text = Units.FormatDistance(length, unitSystem);
            // Average and maximum slope, each formatted by Units.FormatSlope and joined with " /
            // ".
            slopeLabel.Text = $"{Units.FormatSlope(avgSlope)} / {Units.FormatSlope(maxSlope)}";
            // An empty text still keeps its row in LayoutChildren, so the quality label stays in
            // the fourth row.
            recordLabel.Text = recordSeconds > 0 ? TimeFormatter.Format(recordSeconds, TimeFormat.Style1) : "";
            // A quality level of 1080, for example, shows as "1080p".
            qualityLabel.Text = maxQualityLevel > 0 ? $"{maxQualityLevel}p" : "";
            videoScreenImage.Url = videoScreen;
            profileImage.Url = profile;
            profileImage.Progress = progress;

            this.favouriteAction = favouriteAction;
            // SetFavourite does not invoke favouriteAction, so filling the card never reports a
            // change back to its owner; only a click does.
            SetFavourite(favourite);

            // The new texts change the labels' sizes, so TrimSize and placement in LayoutChildren
            // must run again.
            NeedsLayoutChildren = true;
        }

        private void SetFavourite(bool favourite)
        {
            isFavourite = favourite;
            // Red marks a favourite and Black25 a route that is not one.
            FavouriteButton.Image.Color = favourite ? Colors.Red : Colors.Black25;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The video screen fills the upper half, the profile lies on its bottom edge and the
            // figures fill the lower half in rows of 30.
            videoScreenImage.Size = new Vector2(Width, Height * 0.5f);
            videoScreenImage.Left = 0f;
            videoScreenImage.Top = 0f;

            profileImage.Size = new Vector2(Width, Height * 0.15f);
            profileImage.Left = 0f;
            profileImage.Bottom = videoScreenImage.Bottom;

            // The button sits 16 in from the top-right corner, over the video screen.
            FavouriteButton.Right = Width - 16f;
            FavouriteButton.Top = 16f;

            rating.TrimSize();
            rating.Left = 25f;
            // On the desktop card the rating's top lands at 223.5 + 16 = 239.5.
            rating.Top = videoScreenImage.Bottom + 16f;

            // With the rating's bottom at B, the four labels start at B+10, B+40, B+70 and B+100.
            float top = rating.Bottom + 10f;
            foreach (UILabel label in new[] { lengthLabel, slopeLabel, recordLabel, qualityLabel })
            {
                label.TrimSize();
                label.Left = 25f;
                label.Top = top;
                top += 30f;
            }
        }
    }
}
