/*
 * Defines a GET request for "app-versions.json" relative to AppConfig.CdnUrl, typed to return
 * CdnVersionInfoResult. It reads the full response content before completing and passes the
 * cancellation token to the base operation.
 */
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

using System;
using System.Net.Http;
using System.Threading;

namespace Sydenor.Backend.Updater.Api
{
	public class AppVersionInfoApiGatewayOperation : BaseHttpApiOperation<CdnVersionInfoResult>
	{
		private const string VersionInfoAbsolutePath = "app-versions.json";

		public AppVersionInfoApiGatewayOperation(CancellationToken ct = default)
			: base(HttpMethod.Get, new Uri(AppConfig.CdnUrl), VersionInfoAbsolutePath, HttpCompletionOption.ResponseContentRead, ct) { }
	}
}
