// Stand-in for the namespace Configuration.SecurityForExchange.Notifications of the product's configuration library (notification settings).
using System.Collections.Generic;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Configuration.Subsets.Notifications;

namespace Configuration.SecurityForExchange.Notifications
{
    /// <summary>Which notifications are sent, per kind of event.</summary>
    public interface INotificationListSubset5
    {
        IProcessedEmailNotificationSettings InfectedEmailNotificationSettings { get; set; }

        IProcessedEmailNotificationSettings AttachmentFilteringEmailNotificationSettings { get; set; }

        IBulkMessagesFilteringNotificationSettings BulkMessagesFilteringNotificationSettings { get; set; }

        /// <summary>When set, recipients and senders outside the accepted domains get no notification.</summary>
        bool SendNotificationsToInternalUsersOnly { get; set; }
    }

    /// <summary>The notifications about one processed message, per kind of addressee.</summary>
    public interface IProcessedEmailNotificationSettings
    {
        IEmailMessageSettings AdministratorEmailMessageSettings { get; set; }

        IAdditionalAddressesEmailMessageSettings AdditionalAddressesEmailMessageSettings { get; set; }

        IEmailMessageSettings ReceiversEmailMessageSettings { get; set; }

        IEmailMessageSettings SenderEmailMessageSettings { get; set; }

        bool DoSaveToEventLog { get; set; }
    }

    /// <summary>The notification to additional addresses, with those addresses.</summary>
    public interface IAdditionalAddressesEmailMessageSettings : IEmailMessageSettings
    {
        /// <summary>Addresses separated the way EmailHelper.SplitRecipients reads them.</summary>
        string AdditionalAddresses { get; set; }
    }

    /// <summary>Who is told when a sender exceeds the bulk mail limit.</summary>
    public interface IBulkMessagesFilteringNotificationSettings
    {
        bool DoSaveToEventLog { get; set; }

        bool DoSendToAdministrator { get; set; }

        bool DoSendToAdditionalAddresses { get; set; }

        IList<IScanExcludedItem> AdditionalAddresses { get; set; }
    }
}
