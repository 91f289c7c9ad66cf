/*
 * Runs a download request repeatedly while its result is transient, waiting between attempts for a
 * delay chosen by a pluggable generator. SendRequest passes the zero-based attempt index to the
 * handler and allows up to RetryCount extra attempts after the first. A failed or cancelled wait
 * ends the loop with a cancelled result. FiredAttempts is instance state that is shared across
 * calls and reset to zero when SendRequest returns.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http.RequestManager
{
   public class DownloaderRetryPolicy
   {
      private static readonly NLogger log = SydenorLogger.GetLogger();
      /// <summary>
      /// Doubles the delay from one second: attempt 1 gives 1s, attempt 2 gives 2s and attempt 3
      /// gives 4s; attempts below 1 give zero.
      /// </summary>
      public static readonly Func<int, TimeSpan> ExpDelayGenerator = (Func<int, TimeSpan>) (attempt =>
      {
         if (attempt < 1)
            return TimeSpan.Zero;
         return TimeSpan.FromSeconds((double) (1 << attempt - 1));
      });
      /// <summary>
      /// Attempt n gives n seconds, so 3 gives 3s; zero and negative attempts give no delay.
      /// </summary>
      public static readonly Func<int, TimeSpan> LinearDelayGenerator = (Func<int, TimeSpan>) (attempt =>
      {
         if (attempt < 0)
            return TimeSpan.Zero;
         return TimeSpan.FromSeconds((double) attempt);
      });

      public DownloaderRetryPolicy(int retryCount, Func<int, TimeSpan> delayGenerator)
      {
         // At least one retry is required.
         if (retryCount < 1)
            throw new ArgumentException(string.Format("Retry count must be bigger then zero - passe value [{0}]", retryCount), nameof (retryCount));
         this.RetryCount = retryCount;
         this.DelayGenerator = delayGenerator ?? throw new ArgumentNullException(nameof (delayGenerator));
      }

      private static bool Debug
      {
         get
         {
            return DownloaderRetryPolicy.log.IsDebugEnabled;
         }
      }

      private int FiredAttempts { get; set; }

      private int RetryCount { get; }

      private Func<int, TimeSpan> DelayGenerator { get; }

      /// <summary>
      /// HttpError counts as transient when it has no code or one of the listed codes; any other
      /// code is final. NetworkIOError is transient. Every other status, including cancelled, ends
      /// the retries.
      /// </summary>
      private static bool IsTransient(DownloaderResult result)
      {
         switch (result.Status)
         {
            case DownloaderResultStatus.HttpError:
               HttpStatusCode? errorCode = result.ErrorCode;
               if (!errorCode.HasValue)
                  return true;
               switch (errorCode.GetValueOrDefault())
               {
                  case HttpStatusCode.BadRequest:
                  case HttpStatusCode.RequestTimeout:
                  case HttpStatusCode.Conflict:
                  case HttpStatusCode.Gone:
                  case HttpStatusCode.InternalServerError:
                  case HttpStatusCode.BadGateway:
                  case HttpStatusCode.ServiceUnavailable:
                  case HttpStatusCode.GatewayTimeout:
                     return true;
                  default:
                     return false;
               }
            case DownloaderResultStatus.NetworkIOError:
               return true;
            default:
               return false;
         }
      }

      public async Task<DownloaderResult> SendRequest(Func<int, CancellationToken, Task<DownloaderResult>> requestHandler, CancellationToken token)
      {
         DownloaderResult responseMessage = (DownloaderResult) null;
         // With RetryCount 2, the handler runs for attempts 0, 1 and 2, and the delays come before
         // attempts 1 and 2 only.
         while (this.FiredAttempts <= this.RetryCount)
         {
            if (this.FiredAttempts > 0)
            {
               try
               {
                  await this.WaitForRetry(this.FiredAttempts, token);
               }
               catch (Exception ex)
               {
                  DownloaderRetryPolicy.log.Info(ex, string.Format("Request cancelled when waiting for next attempt under retry policy control. Fired Attempts - [{0}]", this.FiredAttempts));
                  responseMessage = DownloaderResult.CreateCancelled();
                  break;
               }
            }
            responseMessage = await requestHandler(this.FiredAttempts, token);
            if (!DownloaderRetryPolicy.IsTransient(responseMessage))
            {
               if (DownloaderRetryPolicy.Debug)
                  DownloaderRetryPolicy.log.Debug(string.Format("Request end with result that is not transient -> skipping retry attempts. Fired Attempts - [{0}]", this.FiredAttempts));
               break;
            }
            DownloaderRetryPolicy.log.Info(string.Format("Request end with result transient -> will retry after delay based on retry policy. Fired Attempts - [{0}]", this.FiredAttempts));
            this.FiredAttempts = this.FiredAttempts + 1;
         }
         // After the last allowed attempt, a still-transient result is returned as is after this
         // log entry.
         if (DownloaderRetryPolicy.IsTransient(responseMessage))
            DownloaderRetryPolicy.log.Info(string.Format("Request failed after {0} attempts", this.FiredAttempts));
         // Reset so that the next call on this instance starts again from attempt 0.
         this.FiredAttempts = 0;
         return responseMessage ?? DownloaderResult.CreateCancelled();
      }

      private async Task WaitForRetry(int attempt, CancellationToken token)
      {
         TimeSpan source = this.DelayGenerator(attempt);
         // A zero delay skips Task.Delay, so the token is not checked before the next attempt.
         if (!(source != TimeSpan.Zero))
            return;
         await Task.Delay(source, token);
      }
   }
}
