/*
 * Serializable, immutable settings for scanning one mailbox or public folder. They hold the EWS
 * address, the optional item age limit in days and whether message bodies are scanned.
 */
using System.Runtime.Serialization;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  [DataContract]
  public sealed class MailBoxScanParameters
  {
    public MailBoxScanParameters(string ewsServiceAddress, bool scanningAgeLimitEnabled, int scanningAgeLimitDaysCount, bool bodyScanEnabled)
    {
      EwsServiceAddress = ewsServiceAddress;
      ScanningAgeLimitEnabled = scanningAgeLimitEnabled;
      ScanningAgeLimitDaysCount = scanningAgeLimitDaysCount;
      BodyScanEnabled = bodyScanEnabled;
    }

    [DataMember]
    public string EwsServiceAddress { get; private set; }

    [DataMember]
    public bool ScanningAgeLimitEnabled { get; private set; }

    [DataMember]
    public int ScanningAgeLimitDaysCount { get; private set; }

    [DataMember]
    public bool BodyScanEnabled { get; private set; }

    public override string ToString()
    {
      // The first part ends with ", " so the two halves join into one list, e.g.
      // "EwsServiceAddress: s, ScanningAgeLimitEnabled: True, ScanningAgeLimitDaysCount: 30,
      // BodyScanEnabled: False".
      return string.Format("{0}: {1}, {2}: {3}, ", "EwsServiceAddress", EwsServiceAddress, "ScanningAgeLimitEnabled", ScanningAgeLimitEnabled)
        + string.Format("{0}: {1}, {2}: {3}", "ScanningAgeLimitDaysCount", ScanningAgeLimitDaysCount, "BodyScanEnabled", BodyScanEnabled);
    }
  }
}
