// Stand-in for the administration-server events notifier (Kse.Ksc.Integration.Interfaces): appends events to "kscevents.txt" in the output folder.
using System;
using System.Globalization;
using System.IO;
using Renvilia.Solveno.Integration.Interfaces;

namespace Kse.Ksc.Integration.Interfaces
{
    /// <summary>Writes each administration-server event (time, type, description) to "kscevents.txt" in the output folder.</summary>
    public sealed class FileKscEventsNotifier : IRenviliaProductSpecificSolvenoEventsNotifier
    {
        private static readonly object Sync = new object();

        private readonly string _outputFolder;

        public FileKscEventsNotifier(string outputFolder)
        {
            _outputFolder = outputFolder;
        }

        public KscEventSettingsFactory KscEventSettingsFactory { get; } = new KscEventSettingsFactory();

        public void NotifyEvent(KscEvent kscEvent)
        {
            var entry = string.Format(
                CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}{3}{2}{2}",
                DateTime.Now,
                kscEvent.EventType,
                Environment.NewLine,
                kscEvent.Description);
            lock (Sync)
            {
                Directory.CreateDirectory(_outputFolder);
                File.AppendAllText(Path.Combine(_outputFolder, "kscevents.txt"), entry);
            }
        }
    }
}
