/*
 * Replaces the content of a scanned mailbox message part when ContentMustBeReplaced is set on its
 * context. A content factory, chosen by whether the part is the body or an attachment, builds the
 * new content from message values plus the threat names. The content is then written into the
 * modified copy's stream as UTF-8 with a byte-order mark. The factories and the value provider
 * factory are obtained through delegates on each replacement.
 */
using BusinessRules.Antivirus.Notification;
using BusinessRules.Scanning;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Notifications.Providers;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class VsapiMessageContentReplacer
    {
        private readonly IResourceProvider _resourceProvider;
        private readonly Func<IAntivirusMessageEntityValueProviderFactory<IVsapiMessage, IVsapiMessageScanContext>> _getValueProviderFactory;
        private readonly Func<IVsapiMessageContentFactory> _getBodyContentFactory;
        private readonly Func<IVsapiMessageContentFactory> _getAttachmentContentFactory;
        private const string VirusName = "VIRUS_NAME";

        public VsapiMessageContentReplacer(
            IResourceProvider resourceProvider,
            Func<IAntivirusMessageEntityValueProviderFactory<IVsapiMessage, IVsapiMessageScanContext>> getValueProviderFactory,
            Func<IVsapiMessageContentFactory> getBodyContentFactory,
            Func<IVsapiMessageContentFactory> getAttachmentContentFactory)
        {
            _resourceProvider = resourceProvider;
            _getValueProviderFactory = getValueProviderFactory;
            _getBodyContentFactory = getBodyContentFactory;
            _getAttachmentContentFactory = getAttachmentContentFactory;
        }

        public void OnMessageScanned(IVsapiMessageScanContext messageScanContext)
        {
            if (messageScanContext.ContentMustBeReplaced)
            {
                ReplaceContent(messageScanContext);
            }
        }

        private void ReplaceContent(IVsapiMessageScanContext messageScanContext)
        {
            var message = messageScanContext.Message;
            var threatNames = messageScanContext.ScanResult.GetThreatNames(_resourceProvider.GetString_Antivirus_ThreatsSeparator());
            // Wraps the message value provider with one extra entry, VIRUS_NAME, holding the
            // threat names joined by the localized separator, so the generated content can include
            // the detected threats.
            var valueProvider = new EntitiesProviderAggregatorWrapper(
                _getValueProviderFactory().CreateValueProvider(messageScanContext),
                new Dictionary<string, string> { { VirusName, threatNames } });
            // Body parts use the body factory; every other part type uses the attachment factory.
            var contentFactory = message.PartType == MessagePartType.Body ? _getBodyContentFactory() : _getAttachmentContentFactory();
            // The value returned here is what SetNewContent writes to the stream; message
            // properties are updated before the stream is rewritten.
            var id = contentFactory.CreateNewContent(message, valueProvider);
            contentFactory.UpdateMessageProperties(message);
            SetNewContent(messageScanContext.ModifiedCopy.Stream, id);
            // Both flags are set only after the stream has been rewritten, so an exception in an
            // earlier step leaves them untouched by this call.
            messageScanContext.Message.UpdateContent = true;
            messageScanContext.ContentWasReplaced = true;
        }

        private static void SetNewContent(Stream content, string newContent)
        {
            // UTF8Encoding(true, false) returns a byte-order mark from GetPreamble and substitutes
            // invalid characters instead of throwing.
            var encoding = new UTF8Encoding(true, false);
            using (var preamble = new MemoryStream(encoding.GetPreamble()))
            using (var newContentStream = new MemoryStream(encoding.GetBytes(newContent)))
            {
                // Truncating first means no bytes of older, longer content remain after the new
                // text; the preamble is then copied in ahead of the encoded content.
                content.SetLength(0);
                content.SetStreamToProcessingSuitableState();
                preamble.CarryAll(content);
                newContentStream.CarryAll(content);
            }
        }
    }
}
