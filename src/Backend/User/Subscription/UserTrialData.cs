/*
 * Serializable trial kind and remaining time, which UserSubscriptionHelper reduces by elapsed
 * time.
 */
using System;

namespace Sydenor.Backend.User.Subscription
{
    [Serializable]
	public class UserTrialData
	{
		public UserTrialType Type;

		public int RemainingTime;
	}
}
