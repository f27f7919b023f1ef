/*
 * Attachment that wraps a whole EWS item instead of file content.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    public interface IEwsItemAttachment : IEwsAttachment {

        IEwsItem Item { get; }
    }
}
