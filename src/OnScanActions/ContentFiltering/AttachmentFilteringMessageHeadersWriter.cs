/*
 * After a transport scan, writes two headers onto the message: one for the IDs of the
 * attachment-filtering rules that triggered and one for the filter kinds that fired. Header names
 * and values come from IResourceProvider. When nothing triggered, each header gets the resource's
 * "clean" text instead of being left out. The whole step is skipped while attachment filtering is
 * disabled.
 */
using System;
using System.Linq;
using Common.Emailing;
using Enterprise.Common.Collections;
using Enterprise.Common.Localizing;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnScanActions.ContentFiltering
{
    public sealed class AttachmentFilteringMessageHeadersWriter
    {
        /// <summary>
        /// Source of every header name, filter label and "clean" text used below.
        /// </summary>
        private readonly IResourceProvider _resourceProvider;

        public AttachmentFilteringMessageHeadersWriter(IResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
        }

        /// <summary>
        /// The rules header is added before the filters header, and both go onto the same message.
        /// </summary>
        public void OnMessageScanned(IAntivirusTransportMessageScanContext messageScanContext)
        {
            // With filtering disabled no header is written at all, not even the "clean" one.
            if (!messageScanContext.IsAttachmentFilteringEnabled)
            {
                return;
            }

            AddAttachmentFilteringTriggeredRulesHeader(messageScanContext);
            AddAttachmentFilteringTriggeredFiltersHeader(messageScanContext);
        }

        private void AddAttachmentFilteringTriggeredRulesHeader(IAntivirusTransportMessageScanContext messageScanContext)
        {
            messageScanContext.Message.AddHeaders(new MessageHeader
                                                      {
                                                          Name = _resourceProvider.GetString_Antivirus_NewHeaderName_AttachmentFilterTriggeredRules(),
                                                          Value = GetTriggeredRulesHeader(messageScanContext)
                                                      });
        }

        private void AddAttachmentFilteringTriggeredFiltersHeader(IAntivirusTransportMessageScanContext messageScanContext)
        {
            messageScanContext.Message.AddHeaders(new MessageHeader
                                                      {
                                                          Name = _resourceProvider.GetString_Antivirus_NewHeaderName_AttachmentFilterTriggeredFilters(),
                                                          Value = GetTriggeredFiltersHeader(messageScanContext)
                                                      });
        }

        /// <summary>
        /// One label is passed for each filter kind (format, mask, size, macro, password-protected,
        /// keywords), and the context returns the labels of the kinds that fired. The keywords
        /// label comes from a body-scan resource, unlike the other five.
        /// </summary>
        private string GetTriggeredFiltersHeader(IAntivirusTransportMessageScanContext messageScanContext)
        {
            string[] triggeredAttachmentFilters =
                messageScanContext.GetTriggeredAttachmentFilters(
                    filterByFormat: _resourceProvider.GetString_Antivirus_NewHeader_AttachmentFilterScanResultFormatFilter(),
                    filterByMask: _resourceProvider.GetString_Antivirus_NewHeader_AttachmentFilterScanResultFilterByMask(),
                    filterBySize: _resourceProvider.GetString_Antivirus_NewHeader_AttachmentFilterScanResultSizeFilter(),
                    filterByMacro: _resourceProvider.GetString_Antivirus_NewHeader_AttachmentFilterScanResultMacroFilter(),
                    filterByProtected: _resourceProvider.GetString_Antivirus_NewHeader_AttachmentFilterScanResultPasswordProtectedFilter(),
                    filterByKeywords: _resourceProvider.GetString_Antivirus_NewHeader_BodyScanResultKeywordsFilter());

            // An empty result yields the "clean" text, so the header always carries a value.
            if (!triggeredAttachmentFilters.Any())
            {
                return _resourceProvider.GetString_Antivirus_NewHeader_AttachmentFilterScanResultClean();
            }

            // Two fired filters, for example labels A and B, produce the value "A; B".
            return triggeredAttachmentFilters.JoinToString("; ");
        }

        /// <summary>
        /// Builds the rules header from the GUIDs of the triggered rules, joined with "; ". Two
        /// rules yield "guid1; guid2", and none yields the "clean" text.
        /// </summary>
        private string GetTriggeredRulesHeader(IAntivirusTransportMessageScanContext messageScanContext)
        {
            Guid[] ruleIds = messageScanContext.GetTriggeredAttachmentFiltersRuleIds();
            if (!ruleIds.Any())
            {
                return _resourceProvider.GetString_Antivirus_NewHeader_AttachmentFilterScanResultClean();
            }

            return ruleIds.JoinToString("; ");
        }
    }
}
