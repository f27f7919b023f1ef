/*
 * Provides attachment-filtering settings in the off state: filtering disabled and an empty rule
 * list. Both properties have public setters, so callers may change them afterwards.
 */
using System.Collections.Generic;
using Configuration.SecurityForExchange.AttachmentFiltering;

namespace BusinessRules.Antivirus
{
    public sealed class DisabledAttachmentFilteringSettings : IAttachmentFilteringSettings4
    {
        public DisabledAttachmentFilteringSettings()
        {
            IsAttachmentFilteringEnabled = false;
            Rules = new List<IAttachmentFilteringRule2>();
        }

        public bool IsAttachmentFilteringEnabled { get; set; }

        public IList<IAttachmentFilteringRule2> Rules { get; set; }
    }
}
