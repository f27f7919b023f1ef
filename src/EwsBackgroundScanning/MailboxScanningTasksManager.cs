/*
 * Tracks mailbox and public folder scan jobs by id. Adding a scan creates a fresh report, stores
 * it under a new Guid and queues a job that passes that same report to the scanner. The scanner
 * and later Cancel and GetTaskReport calls therefore share one report object. A report marked for
 * aborting turns those calls into a FaultException, and RemoveTask drops the entry.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning;
using Enterprise.Common.Threading;
using Enterprise.Common.Threading.SynchronizedCollections;
using System;
using System.ServiceModel;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  public sealed class MailboxScanningTasksManager : IMailboxScanningTasksManager
  {
    public MailboxScanningTasksManager(IJobExecuter jobExecuter, IAntivirusMailboxScanner antivirusMailboxScanner)
    {
      _jobExecuter = jobExecuter;
      _antivirusMailboxScanner = antivirusMailboxScanner;
      _runningTasks = new SynchronizedDictionary<Guid, EwsMessagesScanningReport>();
    }

    public Guid AddMailboxScanningTask(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters)
    {
      return AddScanningTaskAndReturnId(scanningReport => _antivirusMailboxScanner.ScanMailbox(mailbox, scanParameters, scanningReport));
    }

    public Guid AddPublicFolderScanningTask(PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters)
    {
      return AddScanningTaskAndReturnId(scanningReport => _antivirusMailboxScanner.ScanPublicFolder(publicFolder, scanParameters, scanningReport));
    }

    public void RemoveTask(Guid taskId)
    {
      _runningTasks.Remove(taskId);
    }

    /// <summary>
    /// The abort check runs first, so an aborted report throws and the cancel flag is never set on
    /// it.
    /// </summary>
    public void Cancel(Guid taskId)
    {
      _runningTasks.ExecuteIfKeyExists(taskId, report =>
                                                   {
                                                     ThrowEwsAbortExceptionTaskIfNeeded(report);
                                                     report.IsCancelRequested = true;
                                                   });
    }

    /// <summary>
    /// For an id not in the dictionary, such as one already removed, the supplied default is a new
    /// report with IsCompleted set, so the caller sees the task as finished.
    /// </summary>
    public EwsMessagesScanningReport GetTaskReport(Guid taskId)
    {
      return _runningTasks.ExecuteIfKeyExists(taskId,
                                              report =>
                                                {
                                                  ThrowEwsAbortExceptionTaskIfNeeded(report);
                                                  return report;
                                                },
                                              new EwsMessagesScanningReport { IsCompleted = true });
    }

    /// <summary>
    /// Throws FaultException with an EwsScanMustBeAbortedError detail and passes the report's
    /// CriticalException as the second constructor argument.
    /// </summary>
    private static void ThrowEwsAbortExceptionTaskIfNeeded(EwsMessagesScanningReport report)
    {
      if (report.ShouldEwsScanningBeAborted)
      {
        throw new FaultException<EwsScanMustBeAbortedError>(new EwsScanMustBeAbortedError(), report.CriticalException);
      }
    }

    /// <summary>
    /// The report is registered before the job is queued, so the id already resolves to it when the
    /// job runs and when the id is returned.
    /// </summary>
    private Guid AddScanningTaskAndReturnId(Action<EwsMessagesScanningReport> task)
    {
      var taskId = Guid.NewGuid();
      var scanningReport = new EwsMessagesScanningReport();
      _runningTasks.Add(taskId, scanningReport);
      _jobExecuter.Add(()=> task(scanningReport));
      return taskId;
    }

    private readonly SynchronizedDictionary<Guid, EwsMessagesScanningReport> _runningTasks;
    private readonly IJobExecuter _jobExecuter;
    private readonly IAntivirusMailboxScanner _antivirusMailboxScanner;
  }
}
