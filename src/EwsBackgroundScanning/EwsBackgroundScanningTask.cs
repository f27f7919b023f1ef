/*
 * Background scanning task that supplies the shared EWS scanning base with settings and scan
 * targets. Two settings objects are assigned through write-only properties, and every enabled,
 * time-limit, age-limit and body-scan override reads them, so both must be set before the base
 * reads any override. Mailboxes come from the injected list provider. Public folders come from the
 * parameters' provider, and skipped folders are logged first. Turning scanning off through the
 * settings setter also calls TryAbort.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning.Mailboxes;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Collections;
using System;
using System.Collections.Generic;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  public sealed class EwsBackgroundScanningTask : EwsScanningTaskBase<IBackgroundScanningInformationSubset2>
  {
    public EwsBackgroundScanningTask(EwsScanningTaskParameters parameters, IMailboxListProvider mailboxListProvider)
      : base(parameters)
    {
      _mailboxListProvider = mailboxListProvider;
    }

    /// <summary>
    /// Reading throws NotSupportedException. Assigning settings with Enabled false stores them and
    /// then calls TryAbort. A null value is stored first and then throws NullReferenceException at
    /// the Enabled check.
    /// </summary>
    public IVsapiScanningSettings2 MailBoxAntivirusSettings
    {
      get { throw new NotSupportedException(); }
      set
      {
        _mailboxScanningSettings = value;
        if (!_mailboxScanningSettings.Enabled)
        {
          TryAbort();
        }
      }
    }

    public IVsapiBackgroundScanningLowerAgeLimitSettings MailboxLowerAgeLimitSettings
    {
      get { throw new NotSupportedException(); }
      set { _mailboxLowerAgeLimitSettings = value; }
    }

    protected override string TaskName
    {
      get { return "Background"; }
    }

    protected override bool IsEnabled
    {
      get { return _mailboxScanningSettings.Enabled; }
    }

    protected override bool DoLimitScanningByTime
    {
      get { return _mailboxScanningSettings.EnableStopping; }
    }

    protected override int ScanningTimeLimitInHours
    {
      get { return _mailboxScanningSettings.StoppingInterval; }
    }

    protected override bool DoScanOnlyRecentMessages
    {
      get { return _mailboxLowerAgeLimitSettings.Enabled;}
    }

    protected override int MessageAgeLimitInDays
    {
      get { return _mailboxLowerAgeLimitSettings.DayCount; }
    }

    /// <summary>
    /// Body scanning is off when the settings ask for attachment-carrying messages only.
    /// </summary>
    protected override bool DoScanMessageBody
    {
      get { return !_mailboxScanningSettings.BackgroundScanningAttachmentMessagesOnly; }
    }

    protected override IEnumerable<MailboxDescriptor> GetMailboxesForScanning()
    {
      return _mailboxListProvider.GetScannableMailboxes();
    }

    /// <summary>
    /// Skipped folders are logged one by one before the available ones are returned. The returned
    /// sequence is the provider's own and is not copied.
    /// </summary>
    protected override IEnumerable<PublicFolderDescriptor> GetPublicFoldersForScanning()
    {
      var foldersSet = Parameters.PublicFolderListProvider.GetPublicFolders();

      foldersSet.SkippedPublicFolders.ForEach(Parameters.EwsScanningLogger.LogSkippedPublicFolder);

      return foldersSet.AvailableForScanningFolders;
    }
    
    /// <summary>
    /// Totals are refreshed on every call. The progress and threat counters are zeroed only when
    /// the subset status is Started, so other statuses keep their earlier counts.
    /// </summary>
    protected override void InitializeScanningInformationSubset(IBackgroundScanningInformationSubset2 subset, int availableMailboxesCount, int availablePublicFoldersCount)
    {
      subset.TotalMailboxesCount = availableMailboxesCount;
      subset.TotalPublicFoldersCount = availablePublicFoldersCount;

      if (subset.Status == EwsBackgroundScanTaskState.Started)
      {
        subset.ScannedMailboxesCount = 0;
        subset.ScannedPublicFoldersCount = 0;
        subset.ProcessedPublicFolderCount = 0;
        subset.ProcessedMailboxCount = 0;
        subset.ThreatInMailboxesCount = 0;
        subset.ThreatInPublicFoldersCount = 0;
      }
    }

    /// <summary>
    /// Volatile, so each override reads the settings object assigned most recently rather than a
    /// cached one.
    /// </summary>
    private volatile IVsapiBackgroundScanningLowerAgeLimitSettings _mailboxLowerAgeLimitSettings;
    private volatile IVsapiScanningSettings2 _mailboxScanningSettings;

    private readonly IMailboxListProvider _mailboxListProvider;
  }
}
