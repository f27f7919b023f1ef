/*
 * Scans one message part with the antivirus processor and then applies the resulting action to the
 * mailbox item. For each call, a new store object from the object store receives the part's
 * content. A processor request is built from that content, and the processor's result decides the
 * outcome: the whole message is deleted, an attachment is removed, the part content is rewritten,
 * or nothing changes. The store object is disposed when the call returns, so every read or write
 * of the content must happen inside that using block. An optional three-minute pause follows the
 * scan of the first part.
 */
using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Kashell;
using Enterprise.Common.Logging;
using Enterprise.ObjectStore;
using InterceptorContext;
using System;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    using EwsBackgroundScanning.MessageParts;

    public sealed class EwsMessagePartScanner
    {
        /// <summary>
        /// When true, a blocking three-minute sleep runs on the calling thread after the part the
        /// caller marks as first.
        /// </summary>
        private readonly bool _useEwsBackgroundScanDelay;
        private readonly IAntivirusVsapiProcessor _antivirusVsapiProcessor;
        private readonly IObjectStore _objectStore;
        private readonly IComponentLogger _componentLogger;

        public EwsMessagePartScanner(bool useEwsBackgroundScanDelay, IAntivirusVsapiProcessor antivirusVsapiProcessor, IComponentLogger componentLogger, IObjectStore objectStore)
        {
            _useEwsBackgroundScanDelay = useEwsBackgroundScanDelay;
            _antivirusVsapiProcessor = antivirusVsapiProcessor;
            _componentLogger = componentLogger;
            _objectStore = objectStore;
        }

        /// <summary>
        /// A part whose content cannot be loaded is logged and produces a result with no deletion
        /// and no threat, not an exception, so the caller can go on to the next part.
        /// </summary>
        public EwsMessagePartScanningResult ScanMessagePartAndCureMessageIfNeed(IMessagePart messagePart, bool isFirstMessagePart)
        {
            using (IStoreObject storeObject = _objectStore.CreateObject())
            {
                if (!messagePart.TryLoadContent(storeObject))
                {
                    _componentLogger.WriteInformation("Failed to load the message part: {0}".FormatInvariant(messagePart));
                    return new EwsMessagePartScanningResult(messageWasDeleted: false, threatWasFound: false);
                }

                AntivirusVsapiProcessorRequest request = messagePart.CreateProcessorRequest(storeObject);
                AntivirusVsapiProcessorResult result = _antivirusVsapiProcessor.Process(request);

                // The pause comes after the processor has run but before any action is applied, so
                // deleting or curing the part is delayed by the same three minutes.
                SleepAfterScanningIfNeed(isFirstMessagePart);

                return ApplyScanResultActions(result, messagePart, storeObject);
            }
        }

        private void SleepAfterScanningIfNeed(bool isFirstMessagePart)
        {
            if (_useEwsBackgroundScanDelay && isFirstMessagePart)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMinutes(3));
            }
        }

        /// <summary>
        /// A Delete action first tries to remove the whole message. If that fails, it falls back to
        /// the same remove-or-rewrite path used when the processor asks for a content update.
        /// </summary>
        private EwsMessagePartScanningResult ApplyScanResultActions(AntivirusVsapiProcessorResult scanResult, IMessagePart messagePart, IStoreObject storeObject)
        {
            if (scanResult.ProcessResult.Action == FilterAction.Delete)
            {
                if (MessageDeleter.TryDeleteMessage(messagePart.Message))
                {
                    _componentLogger.WriteInformation("{0} was deleted.".FormatInvariant(messagePart.Message));
                    return new EwsMessagePartScanningResult(messageWasDeleted: true, threatWasFound: true);
                }

                return UpdateOrRemoveContent(scanResult, messagePart, storeObject);
            }

            if (scanResult.ModifiedProperties.UpdateContent)
            {
                return UpdateOrRemoveContent(scanResult, messagePart, storeObject);
            }

            // Example: the action is not Delete and UpdateContent is false, so nothing is written
            // back, and ThreatWasFound simply mirrors the Kashell detection result.
            return new EwsMessagePartScanningResult(messageWasDeleted: false, threatWasFound: scanResult.ProcessResult.KashellResult.IsDetect());
        }

        /// <summary>
        /// Only a FileAttachmentPart can be removed outright. That case always reports a threat and
        /// names the removed attachment. Any other part type, or RemoveAttachment being false,
        /// rewrites the part's content from the modified properties and takes the threat flag from
        /// detection.
        /// </summary>
        private static EwsMessagePartScanningResult UpdateOrRemoveContent(AntivirusVsapiProcessorResult scanResult, IMessagePart messagePart, IStoreObject storeObject)
        {
            if (scanResult.ModifiedProperties.RemoveAttachment)
            {
                var fileAttachmentPart = messagePart as FileAttachmentPart;
                if (fileAttachmentPart != null)
                {
                    fileAttachmentPart.Remove();
                    return new EwsMessagePartScanningResult(messageWasDeleted: false, threatWasFound: true, deletedAttachments: fileAttachmentPart.Name);
                }
            }

            messagePart.UpdateContent(storeObject, scanResult.ModifiedProperties);

            return new EwsMessagePartScanningResult(messageWasDeleted: false, threatWasFound: scanResult.ProcessResult.KashellResult.IsDetect(), deletedAttachments: scanResult.ModifiedProperties.DeletedAttachments);
        }
    }
}
