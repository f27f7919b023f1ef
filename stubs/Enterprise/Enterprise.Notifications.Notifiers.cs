// Stand-in for the namespace Enterprise.Notifications.Notifiers of an outside library (log targets of notifiers).
namespace Enterprise.Notifications.Notifiers
{
    /// <summary>Writes a notification's text to a log.</summary>
    public interface ILogWriter
    {
        void Write(string message);
    }
}
