/*
 * Processing task for one message that records whether antivirus scanning is on and which
 * attachment filtering rules apply. Attachment filtering counts as enabled exactly when that rule
 * array is non-empty.
 */
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.AttachmentFiltering;
using InterceptorContext;
using System;
using System.Linq;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusProcessorTask<TMessage> : ProcessorTask<TMessage>
        where TMessage : IMessage
    {
        public AntivirusProcessorTask(
            TMessage message,
            Guid contentId,
            bool isAntivirusScanningEnabled,
            IAttachmentFilteringRule2[] applicableAttachmentFilteringRules)
            : base(message, contentId)
        {
            IsAntivirusScanningEnabled = isAntivirusScanningEnabled;
            ApplicableAttachmentFilteringRules = applicableAttachmentFilteringRules;
        }

        public bool IsAntivirusScanningEnabled { get; }

        /// <summary>
        /// Evaluated on every read; a null rule array makes Any throw ArgumentNullException, so
        /// pass an empty array when no rules apply.
        /// </summary>
        public bool IsAttachmentFilteringEnabled => ApplicableAttachmentFilteringRules.Any();

        public IAttachmentFilteringRule2[] ApplicableAttachmentFilteringRules { get; }
    }
}
