/*
 * Describes a request to the "user/ftpreckoning" endpoint whose reply is read as an integer, and
 * any non-integer text gives 0.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.Platform;
using System.Net.Http;

namespace Sydenor.Backend.User
{
	public class ApiOperationGetEstimatedUserFtp : ApiOperation<int>
	{
		protected override string Uri
		{
			get { return "user/ftpreckoning"; }
		}

		protected override int ParseResult(object obj)
		{
			if (int.TryParse(obj.ToString(), out var result))
			{
				return result;
			}

			return 0;
		}
	}
}
