// Stand-in for the product's log services (Enterprise.Common.Logging): event log, product log and CSV logs written into the output folder.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Enterprise.Common.Logging
{
    /// <summary>The Windows event log as the file "eventlog.txt" in the output folder.</summary>
    public sealed class FileEventLogLogger : IEventLogLogger
    {
        private static readonly object Sync = new object();

        private readonly string _outputFolder;

        public FileEventLogLogger(string outputFolder)
        {
            _outputFolder = outputFolder;
        }

        public void Write(string message, EventSeverity severity, string category, int eventId)
        {
            var entry = string.Format(
                CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd HH:mm:ss.fff} {1} category={2} id={3}{4}{5}{4}{4}",
                DateTime.Now,
                severity,
                category,
                eventId,
                Environment.NewLine,
                message);
            lock (Sync)
            {
                Directory.CreateDirectory(_outputFolder);
                File.AppendAllText(Path.Combine(_outputFolder, "eventlog.txt"), entry);
            }
        }
    }

    /// <summary>A component log writing "TIME SEVERITY [name] message" lines to "product.log" in the output folder.</summary>
    public class FileComponentLogger : IComponentLogger
    {
        private static readonly object Sync = new object();

        private readonly string _outputFolder;
        private readonly string _name;

        public FileComponentLogger(string outputFolder, string name)
        {
            _outputFolder = outputFolder;
            _name = name;
        }

        public void Write(EventSeverity severity, string message)
        {
            var line = string.Format(
                CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}",
                DateTime.Now,
                severity,
                _name,
                message,
                Environment.NewLine);
            lock (Sync)
            {
                Directory.CreateDirectory(_outputFolder);
                File.AppendAllText(Path.Combine(_outputFolder, "product.log"), line);
            }
        }

        public void WriteVerbose(string message)
        {
            Write(EventSeverity.Verbose, message);
        }

        public void WriteInformation(string message)
        {
            Write(EventSeverity.Informational, message);
        }

        public void WriteException(Exception exception)
        {
            WriteError(exception.ToString());
        }

        public void WriteException(string message, Exception exception)
        {
            WriteError(message + ": " + exception);
        }

        public void WriteError(string message)
        {
            Write(EventSeverity.Warning, "ERROR " + message);
        }

        public void WriteException(string message, Exception exception, bool isError)
        {
            if (isError)
            {
                WriteException(message, exception);
            }
            else
            {
                Write(EventSeverity.Warning, message + ": " + exception);
            }
        }
    }

    /// <summary>A component log with typed events, written like <see cref="FileComponentLogger"/>.</summary>
    public sealed class FileComponentLogger<TEvent> : FileComponentLogger, IComponentLogger<TEvent>
    {
        public FileComponentLogger(string outputFolder, string name)
            : base(outputFolder, name)
        {
        }

        public void Write(TEvent eventType)
        {
            WriteInformation("Event " + eventType);
        }

        /// <summary>Raised for each event written with a message, after it is logged.</summary>
        public event Action<string, TEvent> Written;

        public void Write(string message, TEvent eventType)
        {
            WriteInformation("Event " + eventType + ": " + message);
            Written?.Invoke(message, eventType);
        }
    }

    /// <summary>
    /// A CSV log file in the output folder: one row per entry, the public properties of the entry as
    /// columns, a header row first.
    /// </summary>
    public sealed class CsvFileDataLogger<TEntry> : ICsvDataLogger<TEntry>
    {
        private static readonly object Sync = new object();

        private readonly string _path;

        public CsvFileDataLogger(string outputFolder, string fileName)
        {
            _path = Path.Combine(outputFolder, Path.HasExtension(fileName) ? fileName : fileName + ".csv");
        }

        public void Write(TEntry entry)
        {
            // The runtime type gives the columns, so a logger of object can take any row.
            var properties = entry.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.CanRead && property.GetIndexParameters().Length == 0)
                .ToArray();
            var row = string.Join(",", properties.Select(property => ToCsvField(property.GetValue(entry)))) + Environment.NewLine;
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                var isNew = !File.Exists(_path) || new FileInfo(_path).Length == 0;
                var text = isNew
                    ? string.Join(",", properties.Select(property => ToCsvField(property.Name))) + Environment.NewLine + row
                    : row;
                File.AppendAllText(_path, text);
            }
        }

        private static string ToCsvField(object value)
        {
            string text;
            if (value == null)
            {
                text = string.Empty;
            }
            else if (value is DateTime time)
            {
                text = time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else if (value is IFormattable formattable)
            {
                text = formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            else if (value is IEnumerable items && !(value is string))
            {
                text = string.Join("; ", items.Cast<object>());
            }
            else
            {
                text = value.ToString();
            }

            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return text;
            }

            return new StringBuilder("\"").Append(text.Replace("\"", "\"\"")).Append('"').ToString();
        }
    }
}
