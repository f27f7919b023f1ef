/*
 * Common id, settable name and content type shared by EWS attachments.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    public interface IEwsAttachment {

        string Id { get; }

        string Name { get; set; }

        string ContentType { get; }
    }
}
