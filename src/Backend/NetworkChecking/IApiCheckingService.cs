/*
 * Probes one service URI within a timeout the caller gives and reports a CheckAttemptResult; the
 * cancellation token is optional.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking
{
    public interface IApiCheckingService
    {
        Task<CheckAttemptResult> CheckAsync(Uri serviceUri, TimeSpan timeout, CancellationToken token = default);
    }
}
