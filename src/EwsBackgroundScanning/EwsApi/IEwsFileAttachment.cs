/*
 * File attachment whose content is loaded into a caller-supplied stream.
 */
using System.IO;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    public interface IEwsFileAttachment : IEwsAttachment {

        void Load(Stream stream);
    }
}
