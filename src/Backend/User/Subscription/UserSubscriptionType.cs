/*
 * Lists subscription tiers; ToHumanString shows None as Free and other tiers by their enum name.
 */
namespace Sydenor.Backend.User.Subscription
{
    public enum UserSubscriptionType
	{
		None,
		Standard,
		Premium
	}

	public static class UserSubscriptionTypeExtensions
	{
		public static string ToHumanString(this UserSubscriptionType thiz)
		{
			if (thiz == UserSubscriptionType.None)
			{
				return "Free";
			}
			return thiz.ToString();
		}
	}
}
