/*
 * Base for GraphQL requests. Each request is a POST to the "graphql" path under AppConfig's base
 * URL, with a 10 second timeout and JSON accepted as the response. The reply's "data" object is
 * passed to the subclass's ParseResultObject. The two parsing stages handle failure differently.
 */
namespace Sydenor.Backend.Api.GraphQL {
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using Backend.Http;
    using Backend.Http.RequestManager;
    using Backend.Settings;
    using System.Threading;
    using System.Threading.Tasks;
    using fastJSON;
    using AiUnity.NLog.Core;
    using PeldaRia.Logging;
    using PeldaRia.Utils;

    public abstract class BaseGraphQLOperation<T> : BaseHttpApiOperation<T> {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        protected BaseGraphQLOperation(HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default(CancellationToken)) : base(HttpMethod.Post, new Uri(AppConfig.SydenorComUrl), "graphql", completionOption, retryPolicy, cancellationToken) {
            Timeout = TimeSpan.FromSeconds(10.0);
            AcceptJsonAsResponse = true;
        }

        /// <summary>
        /// A body that is not JSON, or has no "data" key, is logged with the status and a shortened
        /// body and returns default(T), i.e. null for reference types. A "data" value of null gets
        /// through the cast and reaches ParseResultObject as null. Exceptions from
        /// ParseResultObject are logged and rethrown.
        /// </summary>
        protected override async Task<T> ParseResponseAsync(HttpResponseMessage response) {
            string str = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            IDictionary<string, object> dictionary;
            try {
                dictionary = (IDictionary<string, object>) JSON.Parse(str);
                dictionary = (IDictionary<string, object>) dictionary["data"];
            } catch (Exception e) {
                Log.Warn(e, $"GraphQL does not a JSON response: [{response.StatusCode}] {StringUtils.SubstringMax(str)}");
                return default(T);
            }
            try {
                return ParseResultObject(dictionary);
            } catch (Exception e) {
                Log.Warn(e, "GraphQL JSON response has not been parsed." + StringUtils.SubstringMax(str));
                throw;
            }
        }

        protected abstract T ParseResultObject(IDictionary<string, object> json);
    }
}
