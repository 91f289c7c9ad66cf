/*
 * Lists trial states and gives display names: TrialDevice shows as Business Trial, and values
 * without a case, such as None, Trial and Expired, use their enum name.
 */
namespace Sydenor.Backend.User.Subscription
{
    public enum UserTrialType
	{
		None,
		FirstRide,
		VerifyEmail,
		Trial,
		TrialDevice,
		Expired
	}

	public static class UserTrialTypeExtensions
	{
		public static string ToHumanString(this UserTrialType thiz)
		{
			switch (thiz)
			{
			case UserTrialType.FirstRide:
				return "First Ride";
			case UserTrialType.VerifyEmail:
				return "Verify Email";
			case UserTrialType.TrialDevice:
				return "Business Trial";
			default:
				return thiz.ToString();
			}
		}
	}
}
