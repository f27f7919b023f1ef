/*
 * Holds the outcome of scanning one message part: whether the message was deleted, whether a
 * threat was found, and the names of removed attachments.
 */
using System.Linq;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    public sealed class EwsMessagePartScanningResult
    {
        public EwsMessagePartScanningResult(bool messageWasDeleted, bool threatWasFound, params string[] deletedAttachments)
        {
            MessageWasDeleted = messageWasDeleted;
            ThreatWasFound = threatWasFound;
            DeletedAttachments = deletedAttachments;
        }

        public bool MessageWasDeleted { get; }

        /// <summary>
        /// Calls that pass no trailing names get an empty array, so this is false for them.
        /// </summary>
        public bool AttachmentWasDeleted
        {
            get { return DeletedAttachments.Any(); }
        }

        public string[] DeletedAttachments { get; }
        public bool ThreatWasFound { get; }
    }
}
