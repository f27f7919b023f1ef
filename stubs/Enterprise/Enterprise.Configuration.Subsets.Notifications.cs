// Stand-in for the namespace Enterprise.Configuration.Subsets.Notifications of an outside library (notification settings).
namespace Enterprise.Configuration.Subsets.Notifications
{
    /// <summary>Whether one kind of notification e-mail is sent, and its templates.</summary>
    public interface IEmailMessageSettings
    {
        bool IsEnabled { get; }

        string SubjectTemplate { get; }

        string BodyTemplate { get; }
    }
}
