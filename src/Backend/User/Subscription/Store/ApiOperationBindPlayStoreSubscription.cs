/*
 * Binds a Google Play subscription by parsing the purchase data JSON and re-serializing it as an
 * object under purchaseData in the identifier parameter, next to the base device id and store
 * type.
 */
using System.Collections.Generic;
using fastJSON;

namespace Sydenor.Backend.User.Subscription.Store
{
	public class ApiOperationBindPlayStoreSubscription : ApiOperationBindSubscription
	{
		private readonly string inAppPurchaseDataJson;

		private const string StoreType = "GooglePlay";

		public ApiOperationBindPlayStoreSubscription(string inAppPurchaseDataJson) : base(StoreType)
		{
			this.inAppPurchaseDataJson = inAppPurchaseDataJson;
		}

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			base.SetUpParameters(p);

			var identifierData = new Dictionary<string, object>
			{
				["purchaseData"] = JSON.Parse(inAppPurchaseDataJson)
			};
			p["identifier"] = JSON.ToJSON(identifierData);
		}
	}
}
