/*
 * Fills a challenge card from ChallengeData with its logo, title, formatted end date and career
 * points. It pins the end date to the bottom right and the points to the bottom left, 24 units
 * from the edges.
 */
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Career;

namespace Sydenor.UI.UserProfile.Career.Achievement.Challenge
{
	public class ChallengeView : AchievementViewBase<ChallengeData>
	{
		public override void Set(ChallengeData challenge)
		{
			logo.Url = challenge.LogoUrl;
			nameLabel.Text = challenge.Title;
			endDateLabel.Text = CareerHelper.FormatDate(challenge.DateTo);
			// Zero points hides the points view, but its value and size are still set.
			pointsView.Hidden = challenge.CareerPoints == 0;
			pointsView.SetPoints(challenge.CareerPoints);
			pointsView.TrimSize();
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			endDateLabel.TrimSize();
			endDateLabel.Right = Width - 24f;
			endDateLabel.Bottom = Height - 24f;

			pointsView.Left = 24f;
			pointsView.Bottom = Height - 24f;
		}
	}
}
