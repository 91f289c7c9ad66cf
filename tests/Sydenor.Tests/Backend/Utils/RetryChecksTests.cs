/*
 * Exercises the two retry gates. ExpRetryCheck built with 2 and 7 grants one try, then refuses
 * until Reset, and refuses at once when built as failed. ConstantRetryCheck refuses until it is
 * activated with a first time in the past, then grants one try per step.
 */
using System;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using Xunit;

namespace Sydenor.Tests.Backend.Utils
{
    /// <summary>
    /// ExpRetryCheck and ConstantRetryCheck.
    /// </summary>
    public class RetryChecksTests
    {
        [Fact]
        public void ExpRetryCheckAllowsOneTryThenWaitsUntilReset()
        {
            var check = new ExpRetryCheck(2, 7);

            Assert.True(check.CheckRetry());
            Assert.False(check.CheckRetry());
            // The refused call does not count: NumTries stays at 1.
            Assert.Equal(1, check.NumTries);

            check.Reset();
            Assert.True(check.CheckRetry());
            Assert.False(new ExpRetryCheck(2, 7, failed: true).CheckRetry());
        }

        [Fact]
        public void ConstantRetryCheckAllowsTriesFromTheFirstTimeOnOnePerStepWhileActive()
        {
            var now = new RealDateTimeProvider();
            var check = new ConstantRetryCheck(now);
            Assert.False(check.CheckRetry());

            check.Activate(TimeSpan.FromHours(1), now.GetNow().AddHours(1));
            // A first time an hour ahead still refuses.
            Assert.False(check.CheckRetry());

            // With the first time one second ago, the first call is granted; the next would have
            // to wait a full hour step.
            check.Activate(TimeSpan.FromHours(1), now.GetNow().AddSeconds(-1));
            Assert.True(check.CheckRetry());
            Assert.False(check.CheckRetry());

            check.Activate(TimeSpan.Zero, now.GetNow());
            // Stop refuses even a zero step that starts now.
            check.Stop();
            Assert.False(check.CheckRetry());
        }
    }
}
