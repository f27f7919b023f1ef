// Stand-in for the namespace BackupServices.ClientFacade.QuarantineBackupMetadata of the product's backup (quarantine) client library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.ObjectStore;
using InterceptorContext;

namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
    /// <summary>What kind of object a backup record holds.</summary>
    public enum MetadataType
    {
        /// <summary>A whole message (.eml).</summary>
        Message = 0,

        /// <summary>A message body stored as text.</summary>
        Text = 1,

        /// <summary>One attachment.</summary>
        Attachment = 2
    }

    /// <summary>Which part of the product made a backup record.</summary>
    public enum MetadataSource
    {
        /// <summary>Anti-virus scanning of Exchange (transport or mailbox).</summary>
        Microsoft_Exchange = 0,

        /// <summary>Attachment filtering.</summary>
        AttachmentFilter = 1
    }

    /// <summary>The metadata stored with a backed-up object.</summary>
    public sealed class QuarantineMetadataPayload
    {
        public string ObjectName { get; set; }

        public MetadataType Type { get; set; }

        public MetadataSource Source { get; set; }

        public VerdictCodes Verdict { get; set; }

        /// <summary>Threat names (or triggered filters), joined.</summary>
        public string Threat { get; set; }

        public string Keywords { get; set; }

        public string FromAddress { get; set; }

        public string ToAddresses { get; set; }

        public string CcAddresses { get; set; }

        /// <summary>Where the object was found (database\mailbox\folder), for mailbox scanning.</summary>
        public string Path { get; set; }

        /// <summary>Release date (UTC) of the anti-virus bases that judged the object.</summary>
        public DateTime EngineDatabaseCreationTime { get; set; }
    }

    /// <summary>The services a backuper works with.</summary>
    public sealed class BackuperParameters
    {
        public BackuperParameters(IObjectStore objectStore,
                                  ICurrentTimeProvider currentTimeProvider,
                                  IQuarantineBackupService backupService,
                                  IComponentLogger logger)
        {
            ObjectStore = objectStore;
            CurrentTimeProvider = currentTimeProvider;
            BackupService = backupService;
            Logger = logger;
        }

        /// <summary>Where the copy to back up is put first.</summary>
        public IObjectStore ObjectStore { get; }

        public ICurrentTimeProvider CurrentTimeProvider { get; }

        public IQuarantineBackupService BackupService { get; }

        public IComponentLogger Logger { get; }
    }

    /// <summary>
    /// Base of the steps that keep a copy of a message in the backup: fills the metadata, hands the
    /// copy to the backup service and logs it; also names and grades backup objects.
    /// </summary>
    public abstract class Backuper
    {
        private const string MessageFileExtension = "eml";
        private const string NoName = "noname";
        private const int MaximumFileNameLength = 200;

        private static readonly char[] InvalidFileNameChars = "\\/:*?\"<>|".ToCharArray();

        private static readonly Dictionary<string, VerdictCodes> ScanStatusToVerdictCodes =
            new Dictionary<string, VerdictCodes>(StringComparer.OrdinalIgnoreCase)
            {
                {"None", VerdictCodes.Clean},
                {"Clean", VerdictCodes.Clean},
                {"NotInfected", VerdictCodes.Clean},
                {"Detected", VerdictCodes.Infected},
                {"Infected", VerdictCodes.Infected},
                {"Disinfected", VerdictCodes.Infected},
                {"Ksn", VerdictCodes.Infected},
                {"KsnVerdict", VerdictCodes.Infected},
                {"MultipleInfectedObjectOrManyAttachmentMatches", VerdictCodes.Infected},
                {"Suspicious", VerdictCodes.Suspicious},
                {"Protected", VerdictCodes.PasswordProtected},
                {"PasswordProtected", VerdictCodes.PasswordProtected},
                {"Error", VerdictCodes.Error},
                {"Failure", VerdictCodes.Error},
                {"Timeout", VerdictCodes.Timeout},
                {"TimedOut", VerdictCodes.Timeout}
            };

        protected Backuper(BackuperParameters parameters)
        {
            Parameters = parameters;
        }

        protected BackuperParameters Parameters { get; }

        /// <summary>The file name of a backed-up message: the subject made safe, with ".eml".</summary>
        public static string CreateMessageFileName(string subject)
        {
            return GetValidFileName(subject) + "." + MessageFileExtension;
        }

        /// <summary>
        /// The name with characters that a file name cannot hold replaced by '_', trimmed and cut
        /// to a safe length; a blank name gives "noname".
        /// </summary>
        public static string GetValidFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return NoName;
            }

            var builder = new StringBuilder(name.Length);
            foreach (var character in name)
            {
                builder.Append(char.IsControl(character) || InvalidFileNameChars.Contains(character) ? '_' : character);
            }

            var result = builder.ToString().Trim().TrimEnd('.');
            if (result.Length > MaximumFileNameLength)
            {
                result = result.Substring(0, MaximumFileNameLength).TrimEnd();
            }

            return result.Length == 0 ? NoName : result;
        }

        /// <summary>Maps a scan status (an anti-virus verdict name) to a backup verdict; unknown names give Unknown.</summary>
        public static VerdictCodes ScanStatusToVerdictCode(string scanStatus)
        {
            if (scanStatus == null)
            {
                return VerdictCodes.Unknown;
            }

            VerdictCodes verdictCode;
            if (ScanStatusToVerdictCodes.TryGetValue(scanStatus.Trim(), out verdictCode))
            {
                return verdictCode;
            }

            return Enum.TryParse(scanStatus.Trim(), true, out verdictCode) && Enum.IsDefined(typeof(VerdictCodes), verdictCode)
                ? verdictCode
                : VerdictCodes.Unknown;
        }

        /// <summary>The product log line written once a message is backed up.</summary>
        protected abstract string CreateLogMessage(string messageSubject);

        /// <summary>
        /// Backs up the content of the store object as the given message: the metadata starts with
        /// the sender, the recipients and a name made from the subject, then the caller completes it.
        /// </summary>
        protected void BackupMessage(IMessage message,
                                     string subject,
                                     IStoreObject storeObject,
                                     Action<QuarantineMetadataPayload> initializeMetadata)
        {
            var metadata = new QuarantineMetadataPayload
            {
                ObjectName = CreateMessageFileName(subject),
                Type = MetadataType.Message,
                FromAddress = message.From,
                ToAddresses = message.AllRecipientEmailAddresses
            };

            initializeMetadata(metadata);

            storeObject.Stream.SetStreamToProcessingSuitableState();
            Parameters.BackupService.Backup(storeObject.Stream, metadata);

            var logMessage = CreateLogMessage(subject);
            if (!string.IsNullOrEmpty(logMessage))
            {
                Parameters.Logger.WriteInformation(logMessage);
            }
        }
    }
}
