// Stand-in for the backup (quarantine) service (BackupServices.ClientFacade): keeps copies and metadata in "backup/" of the output folder.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
    /// <summary>
    /// Writes each backed-up object as "backup/TIME-N-NAME" in the output folder and its metadata beside it
    /// as "TIME-N-NAME.metadata.txt" (one "Name: value" line per field).
    /// </summary>
    public sealed class FolderQuarantineBackupService : IQuarantineBackupService
    {
        private static int _counter;

        private readonly string _backupFolder;

        public FolderQuarantineBackupService(string outputFolder)
        {
            _backupFolder = Path.Combine(outputFolder, "backup");
        }

        public void Backup(Stream content, QuarantineMetadataPayload metadata)
        {
            Directory.CreateDirectory(_backupFolder);
            var fileName = string.Format(
                CultureInfo.InvariantCulture,
                "{0:yyyyMMdd-HHmmss-fff}-{1}-{2}",
                DateTime.Now,
                Interlocked.Increment(ref _counter),
                Backuper.GetValidFileName(metadata.ObjectName));
            var path = Path.Combine(_backupFolder, fileName);

            using (var file = File.Create(path))
            {
                content.CopyTo(file);
            }

            var text = new StringBuilder();
            foreach (var property in typeof(QuarantineMetadataPayload).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                text.Append(property.Name).Append(": ")
                    .Append(Convert.ToString(property.GetValue(metadata), CultureInfo.InvariantCulture))
                    .AppendLine();
            }

            File.WriteAllText(path + ".metadata.txt", text.ToString());
        }
    }
}
