using System;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common
{
    /// <summary>
    /// A RatingView the user sets: a click on a star fills the stars up to it and tells
    /// RatingChangedAction the rating, 1 for the first star to MaxRating for the last.
    /// </summary>
    public class InteractiveRatingView : RatingView
    {
        public Action<int> RatingChangedAction { get; set; }

        public int Rating { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            for (int i = 0; i < MaxRating; i++)
            {
                int rating = i + 1;
                GetIcon(i).name = "StarButton" + rating;
                var button = GetIcon(i).AddComponent<Button>();
                button.onClick.AddListener(() => SelectRating(rating));
            }
        }

        public void SelectRating(int rating)
        {
            Rating = rating;
            SetRating(rating);
            RatingChangedAction?.Invoke(rating);
        }
    }
}
