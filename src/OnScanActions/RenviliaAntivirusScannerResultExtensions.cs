/*
 * Returns the attachment paths of nested objects that the engine deleted. Root objects, which are
 * whole attachments, are left out, and each path is built with GetAttachmentPath, the same way the
 * action chooser reports deleted nested objects.
 */
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
namespace BusinessRules.Antivirus.OnScanActions
{
    public static class RenviliaAntivirusScannerResultExtensions
    {
        public static string[] GetDeletedAttachments(this AntivirusScannerResult scannerResult)
        {
            return scannerResult.ObjectProcessingInfos
                                 .Where(info => info.IsDeleted && !RenviliaAntivirusEngineObjectNameHelpers.IsRootObjectName(info.ObjectName))
                                 .Select(attachment => attachment.GetAttachmentPath())
                                 .ToArray();
        }
    }
}
