/*
 * Supplies the current time: local now from DateTimeUtils and UTC Unix milliseconds from
 * DateTimeOffset.
 */
using System;

namespace Sydenor.Backend.Utils.DateTimeHelper
{
	public class RealDateTimeProvider : ICurrentDateTimeProvider
	{
		public DateTime GetNow()
		{
			return DateTimeUtils.Now;
		}

		public long UnixTimeMilliseconds()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}
}
