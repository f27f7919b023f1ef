// Stand-in for the namespace BackupServices.ClientFacade of the product's backup (quarantine) client library.
using System.IO;
using BackupServices.ClientFacade.QuarantineBackupMetadata;

namespace BackupServices.ClientFacade
{
    /// <summary>The verdict a backup (quarantine) record is filed under.</summary>
    public enum VerdictCodes
    {
        /// <summary>The scan status could not be mapped.</summary>
        Unknown = 0,

        Clean = 1,

        Infected = 2,

        Suspicious = 3,

        PasswordProtected = 4,

        Error = 5,

        Timeout = 6,

        /// <summary>Attachment filtering removed the whole message.</summary>
        Dropped = 7,

        /// <summary>Attachment filtering sent the message elsewhere.</summary>
        Redirected = 8,

        /// <summary>Attachment filtering removed attachments from the message.</summary>
        Removed = 9
    }

    /// <summary>Keeps copies of messages and their metadata in the backup (a service: declared only).</summary>
    public interface IQuarantineBackupService
    {
        /// <summary>Stores the content (read from its current position to the end) with its metadata.</summary>
        void Backup(Stream content, QuarantineMetadataPayload metadata);
    }
}
