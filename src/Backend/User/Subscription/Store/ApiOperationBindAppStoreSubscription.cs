/*
 * Binds an App Store subscription to the user by sending the receipt inside a JSON-encoded
 * identifier parameter, alongside the device id and store type set by the base class.
 */
using System.Collections.Generic;
using fastJSON;

namespace Sydenor.Backend.User.Subscription.Store
{
	public class ApiOperationBindAppStoreSubscription : ApiOperationBindSubscription
	{
		private readonly string receipt;

		private const string StoreType = "iTunes";

		public ApiOperationBindAppStoreSubscription(string receipt) : base(StoreType)
		{
			this.receipt = receipt;
		}

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			base.SetUpParameters(p);

			var identifierData = new Dictionary<string, string>
			{
				["receipt"] = receipt
			};
			p["identifier"] = JSON.ToJSON(identifierData);
		}
	}
}
