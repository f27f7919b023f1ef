/*
 * Scans a sequence of mailbox messages in parallel through Exchange Web Services, capping
 * concurrency at a configured thread count. ScanMessages logs the start, hands the sequence to a
 * loop that queues one job per message on a limited-parallelism wrapper, and logs the item count
 * from the report afterwards. Each job borrows a configured Exchange service from a pool that is
 * sized to the same thread count and passes it to the single-message scanner. Every job receives
 * the same report object, and that report's cancel flag is checked before each message is queued.
 */
using System.Collections.Generic;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Threading;
using InterceptorContext;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    /// <summary>
    /// Only ScanMessages is public; the pool and the parallelism wrapper exist only for the length
    /// of one call.
    /// </summary>
    public sealed class EwsConcurrentMessagesScanner
    {
        private readonly IJobExecuter _jobExecuter;
        /// <summary>
        /// Used both as the limit on concurrent jobs and as the size of the service pool, so each
        /// running job can hold its own service.
        /// </summary>
        private readonly int _ewsScanningThreadsCount;
        private readonly IExchangeServiceProvider _exchangeServiceProvider;
        private readonly EwsMessageScanner _ewsMessageScanner;
        private readonly IComponentLogger _componentLogger;

        public EwsConcurrentMessagesScanner(EwsMessageScanner ewsMessageScanner, IExchangeServiceProvider exchangeServiceProvider, int ewsScanningThreadsCount, IJobExecuter jobExecuter, IComponentLogger componentLogger)
        {
            _ewsMessageScanner = ewsMessageScanner;
            _exchangeServiceProvider = exchangeServiceProvider;
            _ewsScanningThreadsCount = ewsScanningThreadsCount;
            _jobExecuter = jobExecuter;
            _componentLogger = componentLogger;
        }

        /// <summary>
        /// The final log line reads report.ScannedItemsCount only after the pool and wrapper have
        /// been disposed, so it reports whatever the report accumulated by that point.
        /// </summary>
        public void ScanMessages(IEnumerable<MessagePartsEnumerator> messages, MailBoxScanParameters scanParameters, ImpersonatedUserId impersonatedUserId, string containerDescription, EwsMessagesScanningReport report)
        {
            _componentLogger.WriteInformation("Scanning " + containerDescription + ".");
            ScanMessagesInMultipleThreads(messages, scanParameters, impersonatedUserId, containerDescription, report);
            _componentLogger.WriteInformation(string.Format("{0} scanned. Items: {1}", containerDescription, report.ScannedItemsCount));
        }

        /// <summary>
        /// The pool is created before the wrapper and disposed after it, which keeps the services
        /// available for as long as the wrapper exists.
        /// </summary>
        private void ScanMessagesInMultipleThreads(IEnumerable<MessagePartsEnumerator> messages, MailBoxScanParameters scanParameters, ImpersonatedUserId impersonatedUserId, string containerDescription, EwsMessagesScanningReport report)
        {
            using (var exchangeServicesPool = CreateServicesPool(impersonatedUserId, scanParameters))
            {
                using (var limitedDegreeOfParallelismJobExecuterWrapper = new LimitedDegreeOfParallelismJobExecuterWrapper(_jobExecuter, _ewsScanningThreadsCount))
                {
                    foreach (var message in messages)
                    {
                        // Cancellation stops only the queueing of further messages. The return
                        // exits both using blocks, so the wrapper and the pool are still disposed.
                        if(report.IsCancelRequested)
                        {
                            return;
                        }
                        
                        // The foreach variable is scoped to each iteration, so every queued lambda
                        // captures its own message. The report is shared by all jobs.
                        limitedDegreeOfParallelismJobExecuterWrapper.Add(() => ScanMessage(message, exchangeServicesPool, containerDescription, report));
                    }
                }
            }
        }

        /// <summary>
        /// Operate supplies one pooled service for the duration of the scan-and-cure call.
        /// </summary>
        private void ScanMessage(MessagePartsEnumerator message, IObjectsPool<IEwsExchangeService> servicesPool, string containerDescription, EwsMessagesScanningReport report)
        {
            servicesPool.Operate(service => _ewsMessageScanner.ScanMessageAndCureIfNeed(message, service, containerDescription, report));
        }

        /// <summary>
        /// The factory delegate builds services for the impersonated user at the EWS address taken
        /// from the scan parameters.
        /// </summary>
        private ObjectsPool<IEwsExchangeService> CreateServicesPool(ImpersonatedUserId impersonatedUserId, MailBoxScanParameters scanParameters)
        {
            return new ObjectsPool<IEwsExchangeService>(() => _exchangeServiceProvider.GetConfiguredExchangeService(impersonatedUserId, scanParameters.EwsServiceAddress), _ewsScanningThreadsCount);
        }  
    }
}
