/*
 * Runs an operation and retries it after failures until it succeeds, throws a critical or expected
 * exception, or has used the allowed attempts. Each failed attempt is logged. The pause between
 * attempts is measured from the start of the previous attempt. Example: with retriesCount 3,
 * failures on attempts 1 and 2 are logged and retried, and a third failure is rethrown. With 0 or
 * 1, the first failure is rethrown.
 */
using System;
using System.Threading;
using Enterprise.Common;
using Enterprise.Common.Logging;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public sealed class RecoverableEwsExecuter : IRecoverableEwsExecuter
    {
        private readonly TimeSpan _ewsOperationRetryDelay;
        private readonly ISupportInformationLogger _logger;
        private readonly int _retriesCount;

        public RecoverableEwsExecuter(TimeSpan ewsOperationRetryDelay,
            ISupportInformationLogger logger,
            int retriesCount)
        {
            _ewsOperationRetryDelay = ewsOperationRetryDelay;
            _logger = logger;
            _retriesCount = retriesCount;
        }

        public TResult Execute<TResult>(Func<TResult> operation)
        {
            int retryNumber = 0;

            while (true)
            {
                ++retryNumber;

                // The timer starts before the attempt, so a slow attempt shortens the wait. An
                // attempt longer than the delay is followed by no wait at all.
                var sincePreviousRetryTimer = new CountdownTimer(_ewsOperationRetryDelay);
                try
                {
                    return operation();
                }
                catch (Exception e)
                {
                    // Critical and expected exceptions are never retried. Other errors are
                    // rethrown once this attempt number reaches the retry count.
                    if (e.IsCriticalException() || e.IsExpectedException() || retryNumber >= _retriesCount)
                    {
                        throw;
                    }

                    _logger.Log(string.Format("Operation failed. Error: {0}. Retry number: {1}.", e, retryNumber));
                }

                Thread.Sleep(sincePreviousRetryTimer.GetNonNegativeRemainingTime());
            }
        }
    }
}
