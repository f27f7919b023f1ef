// Stand-in for the enumerations of the EWS Managed API (Microsoft.Exchange.WebServices.Data).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>Exchange version a request is written for; later versions compare greater.</summary>
    public enum ExchangeVersion
    {
        Exchange2010_SP2,
        Exchange2013,
    }

    /// <summary>What the service traces to its <see cref="ITraceListener"/>.</summary>
    public enum TraceFlags
    {
        All,
    }

    /// <summary>How an impersonated user is named.</summary>
    public enum ConnectingIdType
    {
        SID,
        SmtpAddress,
    }

    /// <summary>Folders every mailbox has.</summary>
    public enum WellKnownFolderName
    {
        MsgFolderRoot,
        Outbox,
    }

    /// <summary>Folder search depth: Deep returns every folder below the root.</summary>
    public enum FolderTraversal
    {
        Deep,
    }

    /// <summary>Item search depth: Shallow returns the items of the folder itself.</summary>
    public enum ItemTraversal
    {
        Shallow,
    }

    /// <summary>Base of a property set.</summary>
    public enum BasePropertySet
    {
        IdOnly,
    }

    /// <summary>Formats of an id for ConvertId.</summary>
    public enum IdFormat
    {
        HexEntryId,
        EwsId,
    }

    /// <summary>Format of a message body.</summary>
    public enum BodyType
    {
        HTML,
        Text,
    }

    /// <summary>How Update treats changes made on the server since the item was bound.</summary>
    public enum ConflictResolutionMode
    {
        AlwaysOverwrite,
    }

    /// <summary>How Delete removes an item.</summary>
    public enum DeleteMode
    {
        HardDelete,
    }

    /// <summary>How a filter collection joins its filters.</summary>
    public enum LogicalOperator
    {
        And,
    }

    /// <summary>Error codes of failed EWS responses.</summary>
    public enum ServiceError
    {
        NoError,
        ErrorNonExistentMailbox,
        ErrorItemNotFound,
        ErrorInvalidAttachmentId,
        ErrorMessageSizeExceeded,
        ErrorMimeContentConversionFailed,
        ErrorContentConversionFailed,
        ErrorAttachmentNotFound,
        ErrorImpersonationDenied,
    }
}
