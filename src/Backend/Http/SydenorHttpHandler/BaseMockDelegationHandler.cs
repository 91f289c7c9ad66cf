/*
 * Answers selected HTTP requests in debug builds with canned responses instead of passing them to
 * the inner handler. A subclass decides which requests are mocked and supplies the body and media
 * type. It may also override the status code and the encoding, which default to 200 OK and UTF-8.
 * All other requests, and all requests outside debug builds, pass through unchanged.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Http.SydenorHttpHandler
{
   public abstract class BaseMockDelegationHandler : DelegatingHandler
   {
      protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
      {
         // The debug check runs first, so IsMockedRequest is never called in non-debug builds.
         if (!BuildConfig.GetInstance().IsDebug || !this.IsMockedRequest(request))
            return base.SendAsync(request, cancellationToken);
         string responseData = this.GetMockedResponseData(request);
         return Task.FromResult<HttpResponseMessage>(new HttpResponseMessage(this.GetResponseHttpStatus(request))
         {
            Content = (HttpContent) new StringContent(responseData, this.GetResponseEncoding(request), this.GetResponseMediaType(request))
         });
      }

      protected abstract bool IsMockedRequest(HttpRequestMessage request);

      protected abstract string GetMockedResponseData(HttpRequestMessage request);

      protected abstract string GetResponseMediaType(HttpRequestMessage request);

      protected virtual HttpStatusCode GetResponseHttpStatus(HttpRequestMessage request)
      {
         return HttpStatusCode.OK;
      }

      protected virtual Encoding GetResponseEncoding(HttpRequestMessage request)
      {
         return Encoding.UTF8;
      }
   }
}
