/*
 * Defines a fixed attachment filtering rule that is enabled, detects password-protected
 * attachments only, uses the Exclude action and leaves macro detection off. Its file-mask and
 * format filters are empty, disabled stubs, so no mask or format criteria apply. The interface
 * members this rule does not carry, such as keywords, subject prefix, size limits and the sender
 * and recipient lists, throw NotSupportedException on both get and set. Callers must therefore use
 * only the members the constructor sets.
 */
namespace BusinessRules.Antivirus
{
    using System;
    using System.Collections.Generic;
    using Configuration.SecurityForExchange.AttachmentFiltering;
    using Enterprise.Configuration.Subsets;

    public sealed class DetectPasswordProtectedOnlyAttachmentFilteringRule2: IAttachmentFilteringRule2
    {
        public DetectPasswordProtectedOnlyAttachmentFilteringRule2()
        {
            IsRuleEnabled = true;
            RuleName = "Password protected detection rule";
            // The id is a constant, so every instance reports the same RuleId.
            RuleId = new Guid("00DB9026-AF3D-4ACE-A257-D239C8CD16E9");
            FilteringAction = AttachmentFilteringAction.Exclude;
            DetectPasswordProtected = true;
            DetectDocumentsWithMacros = false;
            // Each filter gets its own stub with an empty list and Enabled left false, so none of
            // these four properties is null after construction.
            FileMasks = new AttachmentFilteringFileMasksStub();
            ExcludedFileMasks = new AttachmentFilteringFileMasksStub();
            FormatIds = new AttachmentFilteringFormatsStub();
            ExcludedFormatIds = new AttachmentFilteringFormatsStub();
        }

        public bool IsRuleEnabled { get; set; }
        public string RuleName { get; set; }
        public Guid RuleId { get; set; }
        public AttachmentFilteringAction FilteringAction { get; set; }
        public bool DetectPasswordProtected { get; set; }

        /// <summary>
        /// Reading or writing any member like this one throws, so code that copies or inspects
        /// every rule property will fail on this rule.
        /// </summary>
        public bool AddSpamConfidenceLevelHeader
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool DetectDocumentsWithMacros { get; set; }
        public IAttachmentFilteringFileMasks FileMasks { get; set; }
        public IAttachmentFilteringFileMasks ExcludedFileMasks { get; set; }
        public IAttachmentFilteringFormats FormatIds { get; set; }
        public IAttachmentFilteringFormats ExcludedFormatIds { get; set; }

        public IAttachmentFilteringKeywords Keywords
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool DoSaveOriginalCopyToBackup
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool DoAddSubjectPrefix
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string SubjectPrefix
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IAttachmentFilteringBySizeSettings BySize
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IAttachmentFilteringUsers Recipients
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IAttachmentFilteringUsers Senders
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IAttachmentFilteringExcludedUsers ExcludedRecipients
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IAttachmentFilteringExcludedUsers ExcludedSenders
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// These private types exist only to give the mask and format properties non-null, empty
        /// defaults. Their lists can still be replaced through the setter.
        /// </summary>
        private sealed class AttachmentFilteringFileMasksStub : IAttachmentFilteringFileMasks
        {
            public bool Enabled { get; set; }
            public IList<string> List { get; set; } = new List<string>();
        }

        private sealed class AttachmentFilteringFormatsStub : IAttachmentFilteringFormats
        {
            public bool Enabled { get; set; }
            public IList<uint> List { get; set; } = new List<uint>();
        }
    }
}
