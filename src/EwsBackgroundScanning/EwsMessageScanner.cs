/*
 * Scans the parts of one message in order and folds the per-part results into a shared report. The
 * loop stops early on a cancellation request or when a part's scan deletes the message. An
 * exception in one part is logged and replaced by an empty result, so the loop continues. An
 * exception while enumerating parts ends the loop and is logged against the item id. The returns
 * inside the outer lambda leave only the loop, so the attachment replacement and the counter
 * updates after it always run.
 */
using Enterprise.Common;
using Enterprise.Common.Logging;
using InterceptorContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    using EwsApi;
    using MessageParts;
    using OnScanActions;

    public sealed class EwsMessageScanner
    {
        private readonly EwsMessagePartScanner _messagePartScanner;
        private readonly AntivirusDeletedAttachmentsInfoProvider _deletedAttachmentsInfoProvider;
        private readonly IComponentLogger _componentLogger;

        public EwsMessageScanner(EwsMessagePartScanner messagePartScanner, AntivirusDeletedAttachmentsInfoProvider deletedAttachmentsInfoProvider, IComponentLogger componentLogger)
        {
            _messagePartScanner = messagePartScanner;
            _deletedAttachmentsInfoProvider = deletedAttachmentsInfoProvider;
            _componentLogger = componentLogger;
        }

        public void ScanMessageAndCureIfNeed(MessagePartsEnumerator message, IEwsExchangeService exchangeService, string containerDescription, EwsMessagesScanningReport report)
        {
            // These locals are captured by the lambdas below and updated from inside them.
            bool isFirstMessagePart = true;
            bool threatWasFound = false;
            var deletedAttachments = new List<string>();

            ExceptionHandling.CriticalExceptionSafeHandle(() =>
            {
                foreach (IMessagePart messagePart in message.GetMessageParts(exchangeService))
                {
                    if (report.IsCancelRequested)
                    {
                        return;
                    }

                    EwsMessagePartScanningResult partScanningResult = ExceptionHandling.CriticalExceptionSafeHandle(() =>
                    {
                        return _messagePartScanner.ScanMessagePartAndCureMessageIfNeed(messagePart, isFirstMessagePart);
                    }, exception =>
                    {
                        return HandleScanningException(messagePart.Message, exception, containerDescription);
                    });

                    // The threat flag is sticky: once any part reports a threat it stays true. So
                    // a message adds at most one to the threat count, however many of its parts
                    // are infected.
                    threatWasFound = threatWasFound || partScanningResult.ThreatWasFound;
                    if (partScanningResult.MessageWasDeleted)
                    {
                        return;
                    }

                    // Names are collected across parts and replaced with one attachment after the
                    // loop, not one attachment per removed part.
                    if (partScanningResult.AttachmentWasDeleted)
                    {
                        deletedAttachments.AddRange(partScanningResult.DeletedAttachments);
                    }

                    // The flag is cleared after the first part that finishes without deleting the
                    // message. This holds even if that part's scan threw, so only that part can
                    // trigger the scan delay.
                    isFirstMessagePart = false;
                }
            }, exception =>
            {
                WriteScanningExceptionToLog(exception, message.ItemId.UniqueId, containerDescription);
            });

            // This also runs after cancellation or deletion, using the names gathered from the
            // parts that were processed before the loop stopped.
            AttachReplaceFileIfNeeded(message, exchangeService, deletedAttachments);
            // Every call counts as one scanned item, including calls whose loop ended early
            // through cancellation, deletion or an exception.
            report.IncrementScannedItemsCount();

            if (threatWasFound)
            {
                report.IncrementThreatItemsCount();
            }
        }

        /// <summary>
        /// Does nothing when no names were collected. Otherwise the provider builds one attachment
        /// description from all the names, and it is added to the message through the exchange
        /// service.
        /// </summary>
        private void AttachReplaceFileIfNeeded(MessagePartsEnumerator message, IEwsExchangeService exchangeService, List<string> deletedAttachments)
        {
            if (!deletedAttachments.Any())
            {
                return;
            }

            AttachmentToAddInfo attachmentToAdd = _deletedAttachmentsInfoProvider.GetAttachmentToAddInfo(deletedAttachments);
            message.AddAttachment(attachmentToAdd, exchangeService);
        }

        /// <summary>
        /// The result (false, false) makes a failing part count as neither a threat nor a deletion,
        /// so scanning moves on to the next part.
        /// </summary>
        private EwsMessagePartScanningResult HandleScanningException(ItemDescriptor item, Exception exception, string containerDescription)
        {
            WriteScanningExceptionToLog(exception, item.ToString(), containerDescription);

            return new EwsMessagePartScanningResult(false, false);
        }

        /// <summary>
        /// The informational line is always written. The full exception is logged only when the EWS
        /// handler does not recognise it as expected.
        /// </summary>
        private void WriteScanningExceptionToLog(Exception exception, string messageInfo, string containerDescription)
        {
            _componentLogger.WriteInformation("Exception on scanning message " + messageInfo + " in container " + containerDescription + '.');

            if (!EwsExceptionsHandling.TryHandleExpectedException(exception, _componentLogger))
            {
                _componentLogger.WriteException(exception);
            }
        }
    }
}
