/*
 * Base for store subscription binding: posts the device id and store type to the bind endpoint,
 * lets subclasses add their receipt fields after calling the base parameters, and parses the
 * returned user id.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Platform;
using Caliburn.Micro;

namespace Sydenor.Backend.User.Subscription.Store
{
    public abstract class ApiOperationBindSubscription : ApiOperation<int>
	{
		private readonly string deviceId;
		private readonly string storeType;

		protected override HttpMethod HttpMethod => HttpMethod.Post;

		protected override string Uri => "/user/subscription/bindstoresubscription";

		public ApiOperationBindSubscription(string storeType) : base()
		{
			// The device id is read once, at construction, from the IoC-registered platform
			// methods.
			var platform = IoC.Get<PlatformMethods>();
			deviceId = platform.DeviceId();
			this.storeType = storeType;
		}

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			p["deviceid"] = deviceId;
			p["type"] = storeType;
		}

		protected override int ParseResultObject(IDictionary<string, object> json)
		{
			return JsonConvertor.GetInt(json, "userid");
		}
	}
}
