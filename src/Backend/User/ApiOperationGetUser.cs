/*
 * Requests the user's profile from "/user/profile", sending the device id, the device name and a
 * fixed subscription version, and turns the JSON reply into UserData through
 * UserDataFactory.ParseUser.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Platform;

namespace Sydenor.Backend.User
{
	internal class ApiOperationGetUser : ApiOperation<UserData>
	{
		private readonly string deviceId;
		private readonly string deviceName;

		/// <summary>
		/// Resolves PlatformMethods from the Caliburn IoC container to get the device id, so the
		/// container must be set up before this constructor runs; the other constructor avoids that
		/// by taking both values.
		/// </summary>
		public ApiOperationGetUser(ApiManager api = null, IRetryHttpRequestAsyncPolicy retryRequestPolicy = null)
			: base(api, retryRequestPolicy)
		{
			PlatformMethods platformMethods = IoC.Get<PlatformMethods>();
			deviceId = platformMethods.DeviceId();
			deviceName = PlatformMethods.MachineName();
		}

		public ApiOperationGetUser(string deviceId, string deviceName, ApiManager api = null)
			: base(api)
		{
			this.deviceId = deviceId;
			this.deviceName = deviceName;
		}

		protected override string Uri
		{
			get { return "/user/profile"; }
		}

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			p["deviceid"] = deviceId;
			p["devicename"] = deviceName;
			p["subscriptionversion"] = "2";
		}

		protected override UserData ParseResultObject(IDictionary<string, object> json)
		{
			return UserDataFactory.ParseUser(json);
		}
	}
}
