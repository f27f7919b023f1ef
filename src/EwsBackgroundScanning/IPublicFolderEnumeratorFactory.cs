/*
 * Creates a public folder enumerator for one public folder and its scan parameters.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;

namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    public interface IPublicFolderEnumeratorFactory {

        PublicFolderEnumerator Create(PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters);
    }
}
