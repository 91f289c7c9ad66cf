/*
 * Gives BestHTTP linear retry delays of 0 s, 0.5 s, 1 s and so on up to 4.5 s for ten retries,
 * then null; the count never resets.
 */
using System;
using BestHTTP.SignalRCore;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
	public class CompAppRetryPolicy : IRetryPolicy
	{
		private const int MaxCount = 10;

		private int count = 0;
		private TimeSpan delay = TimeSpan.FromMilliseconds(500);

		public TimeSpan? GetNextRetryDelay(RetryContext context)
		{
			if (count >= MaxCount)
			{
				return null;
			}
			count++;

			return new TimeSpan(delay.Ticks * (count-1));
		}
	}
}
