// Stand-in for the product log target of notifiers (Enterprise.Notifications.Notifiers): appends to a file in the output folder.
using System;
using System.Globalization;
using System.IO;

namespace Enterprise.Notifications.Notifiers
{
    /// <summary>Appends each notification text, with the time, to the named file in the output folder.</summary>
    public sealed class FileLogWriter : ILogWriter
    {
        private static readonly object Sync = new object();

        private readonly string _path;

        public FileLogWriter(string outputFolder, string fileName)
        {
            _path = Path.Combine(outputFolder, fileName);
        }

        public void Write(string message)
        {
            var entry = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, message, Environment.NewLine);
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                File.AppendAllText(_path, entry);
            }
        }
    }
}
