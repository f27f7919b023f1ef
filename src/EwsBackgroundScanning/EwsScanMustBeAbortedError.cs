/*
 * Empty data contract used as the detail of the FaultException that MailboxScanningTasksManager
 * throws when a scan must be aborted.
 */
using System.Runtime.Serialization;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  [DataContract]
  public sealed class EwsScanMustBeAbortedError
  {
    public EwsScanMustBeAbortedError()
    {
    }
  }
}
