/*
 * Mailbox antivirus settings that expose the inherited action settings under a mailbox name and
 * start with attachment filtering disabled.
 */
namespace BusinessRules.Antivirus
{
    using Configuration.SecurityForExchange.Antivirus;
    using Configuration.SecurityForExchange.AttachmentFiltering;

    public sealed class MailboxAntivirusSettings : AntivirusSettings<IMailboxAntivirusActionSettings>
    {
        public MailboxAntivirusSettings()
        {
            AttachmentFilteringSettings = new DisabledAttachmentFilteringSettings();
        }

        /// <summary>
        /// Reads and writes the inherited ActionSettings and has no storage of its own.
        /// </summary>
        public IMailboxAntivirusActionSettings MailboxActionSettings
        {
            get { return ActionSettings; }
            set { ActionSettings = value; }
        }
    }
}
