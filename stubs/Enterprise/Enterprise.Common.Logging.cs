// Stand-in for the namespace Enterprise.Common.Logging of the maker's general utility library.
using System;

namespace Enterprise.Common.Logging
{
    /// <summary>Importance of a log or event-log entry.</summary>
    public enum EventSeverity
    {
        Verbose,
        Informational,
        Warning,
        Debug
    }

    /// <summary>A component's diagnostic log (a service).</summary>
    public interface IComponentLogger
    {
        void Write(EventSeverity severity, string message);

        void WriteVerbose(string message);

        void WriteInformation(string message);

        void WriteException(Exception exception);

        void WriteException(string message, Exception exception);

        void WriteError(string message);

        /// <param name="isError">False writes the failure as a warning rather than an error.</param>
        void WriteException(string message, Exception exception, bool isError);
    }

    /// <summary>A component log that also records typed events (a service).</summary>
    public interface IComponentLogger<TEvent> : IComponentLogger
    {
        void Write(TEvent eventType);

        void Write(string message, TEvent eventType);
    }

    /// <summary>Appends rows to a CSV log (a service).</summary>
    public interface ICsvDataLogger<TEntry>
    {
        void Write(TEntry entry);
    }

    /// <summary>Writes to the Windows event log (a service).</summary>
    public interface IEventLogLogger
    {
        void Write(string message, EventSeverity severity, string category, int eventId);
    }

    /// <summary>Events of the message processing pipeline.</summary>
    public enum MessageProcessorEvents
    {
        ScanningAttachment
    }

    /// <summary>Events of the anti-virus engine logger.</summary>
    public enum AntivirusEngineLoggerEvents
    {
        ErrorOccured
    }
}
