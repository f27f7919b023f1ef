// Stand-in for the namespace Configuration.SecurityForExchange.ScanExcludedItem of the product's configuration library (address list entries).
namespace Configuration.SecurityForExchange.ScanExcludedItem
{
    /// <summary>One entry of an address list as configured: a user, a group or an address.</summary>
    public interface IScanExcludedItem
    {
        string Email { get; set; }

        string DisplayName { get; set; }

        /// <summary>The mailbox folder the entry stands for, when it is a folder.</summary>
        string MailboxFolderName { get; set; }
    }

    /// <summary>One address of a list after groups were expanded to their members.</summary>
    public interface IExpandedScanExcludedItem
    {
        string Email { get; set; }

        string DisplayName { get; set; }

        /// <summary>The mailbox folder the entry stands for, when it is a folder.</summary>
        string MailboxFolderName { get; set; }
    }
}
