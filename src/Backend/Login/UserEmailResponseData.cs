/*
 * Maps the JSON isRegistered flag of an email registration check.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Login
{
	public class UserEmailResponseData
	{
		[DataMember(Name = "isRegistered")]
		public bool IsRegistered;
	}
}
