using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using BusinessRules.Antivirus.EwsBackgroundScanning;
using BusinessRules.Antivirus.PreprocessFilters;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.ExchangeServer;
using Configuration.SecurityForExchange.ExchangeWebServices;
using Common.Logging;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;
using Enterprise.Common.Threading;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Antivirus;
using Enterprise.Scheduling;
using Microsoft.Exchange.WebServices.Data.Server;
using MimeKit;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    /// <summary>EWS background and on-demand scanning and the tasks manager, through the start's own classes.</summary>
    public class EwsScanningTests
    {
        private readonly AntivirusStart _start;
        private readonly ExchangeStore _store = new ExchangeStore();
        private readonly StoreMailbox _ann;
        private readonly StoreMailbox _bob;

        public EwsScanningTests()
        {
            // Each test writes to its own folder, so eventlog.txt only holds that test's events.
            var output = Path.Combine(Path.GetTempPath(), "ews-tests-" + Guid.NewGuid().ToString("N"));
            _start = new AntivirusStart(Path.Combine(AppContext.BaseDirectory, "antivirus.settings.json"), output);
            _ann = _store.AddMailbox("ann@example.com");
            _bob = _store.AddMailbox("bob@example.com");
            _ann.Inbox.AddItem(Item("Hello", "Hi Ann."));
            _bob.Inbox.AddItem(Item("Meeting", "At noon."));
            // Every container starts with one clean item, and Shared is the only public folder
            // holding items.
            _store.PublicFolderRoot.GetOrAddFolder("Shared").AddItem(Item("Notice", "Closed on Friday."));
        }

        private IConfigurationManager Configuration => _start.Configuration;

        [Theory]
        [InlineData(AntivirusAction.Replace)]
        [InlineData(AntivirusAction.DeleteMessage)]
        public void Behind_the_licence_check_a_background_pass_replaces_an_eicar_attachment_or_deletes_its_message_as_the_settings_say(AntivirusAction infected)
        {
            _start.MailboxSettings.MailboxActionSettings.Infected = infected;
            var invoice = _ann.Inbox.AddItem(Item("Invoice", "See the attachment.", Messages.Eicar));
            // An empty public folder is logged and skipped, so the scanned public folder count
            // stays at 1.
            _store.PublicFolderRoot.GetOrAddFolder("Empty");

            // The licence filter is removed and the rest of the filter chain still runs.
            var information = Scan(_start.CreateEwsScanning(BehindLicence()).Background);

            Assert.Equal(EwsBackgroundScanTaskState.ScanningCompleted, information.Status);
            Assert.Equal(2, information.ScannedMailboxesCount);
            // Only the first mailbox holds the infected item.
            Assert.Equal(1, information.ThreatInMailboxesCount);
            Assert.Equal(1, information.ScannedPublicFoldersCount);
            Assert.Equal("Hi Ann.", _ann.Inbox.Items[0].BodyText.Trim());
            Assert.Contains(@"The public folder \Empty was not scanned: it holds no items.", File.ReadAllText(Path.Combine(_start.OutputFolder, "eventlog.txt")));
            if (infected == AntivirusAction.DeleteMessage)
            {
                Assert.DoesNotContain(invoice, _ann.Inbox.Items);
                return;
            }

            Assert.Contains(invoice, _ann.Inbox.Items);
            Assert.DoesNotContain(invoice.Attachments, attachment => Encoding.ASCII.GetString(attachment.Content).Contains("EICAR"));
            // Replace keeps the message. The new attachment no longer holds the test string but
            // still names the original file.
            Assert.Contains(invoice.Attachments, attachment => Encoding.UTF8.GetString(attachment.Content).Contains("eicar.com"));
        }

        [Fact]
        public void Behind_the_licence_check_on_demand_scans_only_what_the_settings_name_and_logs_and_skips_an_unknown_mailbox_guid()
        {
            var annInvoice = _ann.Inbox.AddItem(Item("Invoice", "See the attachment.", Messages.Eicar));
            var bobInvoice = _bob.Inbox.AddItem(Item("Invoice", "See the attachment.", Messages.Eicar));
            // The objects are the first mailbox, a GUID that no mailbox in the store has, and the
            // Shared folder. The second mailbox is not named, so its infected item must stay
            // untouched.
            Configuration.Modify<IOnDemandMailboxScanningSubset>(subset => subset.ObjectsToScan = new List<IOnDemandMailboxScanningObject>
            {
                OnDemandObject(true, _ann.Guid, "ann@example.com", null),
                OnDemandObject(true, Guid.NewGuid(), "nobody@example.com", null),
                OnDemandObject(false, Guid.Empty, null, @"\Shared")
            });

            var information = Scan(_start.CreateEwsScanning(BehindLicence()).OnDemand);

            Assert.Equal(EwsBackgroundScanTaskState.ScanningCompleted, information.Status);
            // Both named mailboxes count toward the total, but only the one that was found is
            // scanned.
            Assert.Equal(2, information.TotalMailboxesCount);
            Assert.Equal(1, information.ScannedMailboxesCount);
            Assert.Equal(1, information.ThreatInMailboxesCount);
            Assert.Equal(1, information.ScannedPublicFoldersCount);
            Assert.DoesNotContain(annInvoice.Attachments, attachment => Encoding.ASCII.GetString(attachment.Content).Contains("EICAR"));
            Assert.Contains(bobInvoice.Attachments, attachment => Encoding.ASCII.GetString(attachment.Content).Contains("EICAR"));
            Assert.Contains("The mailbox nobody@example.com was not found.", File.ReadAllText(Path.Combine(_start.OutputFolder, "eventlog.txt")));
            Assert.Equal(new[] { @"\Shared" }, WithStore(() => Configuration.Load<IOnDemandMailboxScanningPublicFolderPaths>().PublicFolderPaths));
        }

        [Fact]
        public void The_tasks_manager_scans_a_mailbox_task_to_its_report_in_process_and_through_the_pool_then_removes_it()
        {
            var scanning = _start.CreateEwsScanning(_start.Vsapi);
            var mailbox = new MailboxDescriptor(_ann.Guid, _ann.SmtpAddress, _ann.Sid, _ann.DatabaseName);
            var parameters = new MailBoxScanParameters("https://localhost/EWS/Exchange.asmx", false, 0, true);

            // The in-process manager and the pool adapter must give the same result.
            foreach (var manager in new IMailboxScanningTasksManager[] { scanning.Manager, scanning.Pool })
            {
                var report = WithStore(() =>
                {
                    var id = manager.AddMailboxScanningTask(mailbox, parameters);
                    var polled = manager.GetTaskReport(id);
                    // Polls at most 200 times at 50 ms each, about 10 s. The assertion below fails
                    // if the report is still not completed by then.
                    for (var tries = 0; !polled.IsCompleted && tries < 200; tries++)
                    {
                        Thread.Sleep(50);
                        polled = manager.GetTaskReport(id);
                    }

                    manager.RemoveTask(id);
                    // After removal, the id gives a report with nothing scanned.
                    Assert.Equal(0, manager.GetTaskReport(id).ScannedItemsCount);
                    return polled;
                });

                Assert.True(report.IsCompleted);
                // One item, since the first inbox holds only its clean message.
                Assert.Equal(1, report.ScannedItemsCount);
                Assert.Empty(report.CriticalException);
            }
        }

        [Theory]
        [InlineData(EwsBackgroundScanTaskState.Started, 0, "ann@example.com;bob@example.com")]
        [InlineData(EwsBackgroundScanTaskState.MailboxScanningInProgress, 1, "bob@example.com")]
        public void A_background_pass_resumes_after_the_stored_processed_count_unless_a_new_pass_was_started(
            EwsBackgroundScanTaskState stored, int processed, string scanned)
        {
            // Started with 0 processed starts over from the first mailbox.
            // MailboxScanningInProgress with 1 processed resumes at the second mailbox.
            Configuration.Modify<IBackgroundScanningInformationSubset2>(subset =>
            {
                subset.Status = stored;
                subset.ProcessedMailboxCount = processed;
                subset.ScannedMailboxesCount = processed;
            });
            var names = new List<string>();
            _start.EwsScanProgress.Written += (name, stage) => names.Add(name);

            var information = Scan(_start.CreateEwsScanning(_start.Vsapi).Background);

            // Progress names include public folders, so only mailbox names, those with '@', are
            // compared.
            Assert.Equal(scanned, string.Join(";", names.Where(name => name.Contains('@'))));
            Assert.Equal(EwsBackgroundScanTaskState.ScanningCompleted, information.Status);
            // The stored count carries over: 1 from before plus 1 scanned now gives 2.
            Assert.Equal(2, information.ProcessedMailboxCount);
            Assert.Equal(2, information.ScannedMailboxesCount);
            Assert.Equal(1, information.ScannedPublicFoldersCount);
        }

        [Theory]
        [InlineData("time limit", 0)]
        [InlineData("impersonation denied", 1)]
        public void A_pass_stops_with_TaskStopped_when_its_time_is_up_or_a_report_asks_to_abort(string cause, int processed)
        {
            if (cause == "time limit")
            {
                // With stopping on, an interval of 0 ends the pass before any container is
                // processed.
                Configuration.Modify<IVsapiScanningSettings2>(settings =>
                {
                    settings.EnableStopping = true;
                    settings.StoppingInterval = 0;
                });
            }
            else
            {
                // Impersonation is refused at the first mailbox. That mailbox still counts as
                // processed, giving 1, but none counts as scanned.
                _store.IsImpersonationAllowed = false;
            }

            var information = Scan(_start.CreateEwsScanning(_start.Vsapi).Background);

            Assert.Equal(EwsBackgroundScanTaskState.TaskStopped, information.Status);
            Assert.Equal(processed, information.ProcessedMailboxCount);
            Assert.Equal(0, information.ScannedMailboxesCount);
            Assert.Equal(0, information.ProcessedPublicFolderCount);
            // The event with this id is written only when a report asks to abort, not when time
            // runs out.
            Assert.Equal(cause != "time limit", File.ReadAllText(Path.Combine(_start.OutputFolder, "eventlog.txt")).Contains("id=1024"));
        }

        [Fact]
        public void Without_a_time_limit_a_pass_longer_than_the_stopping_interval_scans_every_container()
        {
            // With stopping off, the zero interval has no effect.
            Configuration.Modify<IVsapiScanningSettings2>(settings =>
            {
                settings.EnableStopping = false;
                settings.StoppingInterval = 0;
            });

            var information = Scan(_start.CreateEwsScanning(_start.Vsapi).Background);

            Assert.Equal(EwsBackgroundScanTaskState.ScanningCompleted, information.Status);
            Assert.Equal(2, information.ScannedMailboxesCount);
            Assert.Equal(1, information.ScannedPublicFoldersCount);
        }

        [Theory]
        [InlineData(true, @"\Shared")]
        [InlineData(false, "")]
        public void Public_folders_of_every_server_are_listed_only_from_stores_with_scanning_on(bool scanningOn, string folders)
        {
            // The single store state decides whether that store's public folders are listed.
            Configuration.Modify<IGlobalExchangeStoreStates2>(states => states.StoreStates = new List<ExchangeStoreState>
                { new ExchangeStoreState { StoreName = "Mailbox Database 01", IsScanningEnabled = scanningOn } });
            var provider = new PublicFolderListProvider(new RecordingLogger(), Configuration, new SubsetLogger(new RecordingLogger()), "OTHER", false);

            var set = WithStore(provider.GetPublicFolders);

            Assert.Equal(folders, string.Join(";", set.AvailableForScanningFolders.Select(folder => folder.FullFolderName)));
        }

        [Fact]
        public void A_skipped_folder_record_with_a_wrong_number_of_fields_is_logged_and_leaves_the_skipped_list_empty()
        {
            var store = new ExchangeStore();
            // An empty store name drops one line of the record the script writes for the skipped folder.
            store.AddMailbox("public@example.com").DatabaseName = string.Empty;
            store.PublicFolderRoot.GetOrAddFolder("Empty");
            var logger = new RecordingLogger();

            // The malformed record is logged as one error, and the listing still returns.
            var set = WithStore(new PublicFolderListProvider(logger, Configuration, new SubsetLogger(logger), "EXCHANGE01").GetPublicFolders, store);

            Assert.Empty(set.SkippedPublicFolders);
            Assert.Single(logger.Errors);
        }

        [Fact]
        public void A_report_is_cancelled_while_it_runs_but_one_asking_to_abort_faults_instead()
        {
            // Jobs run only at RunAll, so Cancel lands before the scan starts.
            var jobs = new HeldJobs();
            var manager = new MailboxScanningTasksManager(jobs, new ReportingScanner());
            // The empty SMTP address makes ReportingScanner set a critical exception.
            var mailbox = new MailboxDescriptor(_ann.Guid, "", _ann.Sid, _ann.DatabaseName);
            var parameters = new MailBoxScanParameters("https://localhost/EWS/Exchange.asmx", false, 0, true);

            var cancelled = manager.AddMailboxScanningTask(mailbox, parameters);
            manager.Cancel(cancelled);
            jobs.RunAll();
            Assert.True(manager.GetTaskReport(cancelled).IsCancelRequested);

            // The scanner found a fault that affects every container (here: no SMTP address given).
            var aborted = manager.AddMailboxScanningTask(mailbox, parameters);
            jobs.RunAll();
            // Once a report holds a critical exception, Cancel and GetTaskReport throw the abort
            // fault instead of answering.
            Assert.Throws<FaultException<EwsScanMustBeAbortedError>>(() => manager.Cancel(aborted));
            Assert.Throws<FaultException<EwsScanMustBeAbortedError>>(() => manager.GetTaskReport(aborted));

            manager.RemoveTask(aborted);
            // After removal, the id gives a completed report rather than the fault.
            Assert.True(manager.GetTaskReport(aborted).IsCompleted);
        }

        [Theory]
        [InlineData("blocks", false, "fallback")]
        [InlineData("throws", true, "fallback")]
        [InlineData("throws", false, "throws")]
        public void The_pool_adapter_gives_its_fallback_on_timeout_and_during_shutdown_and_passes_other_failures_on(
            string behaviour, bool shuttingDown, string outcome)
        {
            var pooled = new MisbehavingManager(behaviour == "blocks");
            // A pool of one over the same manager. The 200 ms timeout is far below the 5 s a
            // blocked call waits, so the adapter gives up first.
            var adapter = new MailboxScanningTasksManagerAdapterForPool(new ObjectsPool<IMailboxScanningTasksManager>(() => pooled, 1),
                new OutprocControllerState { IsShuttingDown = shuttingDown }, new FileSupportInformationLogger(_start.OutputFolder),
                TimeSpan.FromMilliseconds(behaviour == "blocks" ? 200 : 10000));

            if (outcome == "throws")
            {
                Assert.Throws<InvalidOperationException>(() => adapter.GetTaskReport(Guid.NewGuid()));
                return;
            }

            // The fallback report is marked as not scannable, and a task added through the
            // fallback gets Guid.Empty.
            Assert.True(adapter.GetTaskReport(Guid.NewGuid()).CanNotBeScanned);
            Assert.Equal(Guid.Empty, adapter.AddMailboxScanningTask(null, null));
            // Release frees the calls still blocked in the pooled manager, so they do not wait out
            // their 5 s.
            pooled.Release();
        }

        private IAntivirusVsapiProcessor BehindLicence()
        {
            return _start.CreateVsapiProcessor(_start.VsapiFilters.Where(filter => !(filter is AntivirusVsapiLicenseBasedFilter)));
        }

        private IOnDemandMailboxScanningObject OnDemandObject(bool isMailbox, Guid userGuid, string userName, string publicFolderPath)
        {
            var scanningObject = ((IObjectCreator)Configuration).CreateObject<IOnDemandMailboxScanningObject>();
            scanningObject.IsMailbox = isMailbox;
            scanningObject.UserGuid = userGuid;
            scanningObject.UserName = userName;
            scanningObject.PublicFolderPath = publicFolderPath;
            return scanningObject;
        }

        private IMailboxScanningInformationBase Scan(ITask task)
        {
            WithStore(() =>
            {
                task.Execute(default);
                return true;
            });
            // On-demand and background passes keep their results in different subsets.
            return task is EwsOnDemandScanningTask
                ? (IMailboxScanningInformationBase)Configuration.Load<IOnDemandScanningInformationSubset>()
                : Configuration.Load<IBackgroundScanningInformationSubset2>();
        }

        [Theory]
        [InlineData("https://mail.invalid/EWS/Exchange.asmx,https://localhost:444/EWS/Exchange.asmx", "https://localhost:444/EWS/Exchange.asmx")]
        [InlineData("https://mail.invalid/EWS/Exchange.asmx", "https://mail.example.com/EWS/Exchange.asmx")]
        public void The_ews_address_is_a_local_web_service_first_else_the_configured_one(string services, string address)
        {
            Configuration.Modify<IEmailSendingSettingsSubset>(settings => settings.WebServiceAddress = "https://mail.example.com/EWS/Exchange.asmx");
            // Local services are tried first. The .invalid name never resolves, so with only that
            // service listed the configured address is used.
            var provider = new EwsServiceAddressProvider(new ExchangeWebServiceListProvider(services.Split(',')), Configuration,
                new FileComponentLogger<EwsScanningLoggerEvent>(_start.OutputFolder, "EwsScanning"), new EnglishResourceProvider());

            Assert.Equal(address, provider.GetEwsServiceAddress());
        }

        /// <summary>Runs the action with the test's store, or the given one, as the Exchange server (the lock the other EWS tests take).</summary>
        private T WithStore<T>(Func<T> action, ExchangeStore store = null)
        {
            // The same lock as ServiceOver, because both swap the static store.
            lock (typeof(ExchangeStore))
            {
                var previous = ExchangeStore.Current;
                ExchangeStore.Current = store ?? _store;
                try
                {
                    return action();
                }
                finally
                {
                    ExchangeStore.Current = previous;
                }
            }
        }

        private static StoreItem Item(string subject, string body, string attachment = null)
        {
            // A multipart message with a text part and, when given, an attachment named eicar.com
            // holding the given text.
            var mime = "From: carol@example.org\r\nTo: ann@example.com\r\nSubject: " + subject + "\r\nDate: Mon, 7 Dec 2026 09:00:00 +0000\r\n"
                       + "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\n" + body + "\r\n"
                       + (attachment == null ? string.Empty
                           : "--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=eicar.com\r\n\r\n" + attachment + "\r\n")
                       + "--b--\r\n";
            return ExchangeStoreFiles.ToStoreItem(MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(mime))), DateTime.UtcNow);
        }

        /// <summary>Keeps the jobs it is given until the test runs them.</summary>
        private sealed class HeldJobs : IJobExecuter
        {
            private readonly List<Action> _jobs = new List<Action>();

            public void Add(Action job) => _jobs.Add(job);

            public void RunAll()
            {
                // Jobs run in the order they were added, on the test's thread.
                _jobs.ForEach(job => job());
                _jobs.Clear();
            }
        }

        /// <summary>Completes each report; a mailbox given without its address faults as a denied impersonation would.</summary>
        private sealed class ReportingScanner : IAntivirusMailboxScanner
        {
            public void ScanMailbox(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters, EwsMessagesScanningReport report)
            {
                // A cancelled report never faults, not even for a mailbox without an address.
                if (!report.IsCancelRequested && !mailbox.IsSmtpAddressValid())
                {
                    report.CriticalException = "The account does not have permission to impersonate the requested user.";
                }

                report.IsCompleted = true;
            }

            public void ScanPublicFolder(PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters, EwsMessagesScanningReport report)
            {
                report.IsCompleted = true;
            }
        }

        /// <summary>A pooled manager that hangs until released, or fails.</summary>
        private sealed class MisbehavingManager : IMailboxScanningTasksManager
        {
            private readonly bool _blocks;
            private readonly ManualResetEventSlim _released = new ManualResetEventSlim();

            public MisbehavingManager(bool blocks)
            {
                _blocks = blocks;
            }

            public void Release() => _released.Set();

            public Guid AddMailboxScanningTask(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters) => Misbehave(Guid.NewGuid());

            public Guid AddPublicFolderScanningTask(PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters) => Misbehave(Guid.NewGuid());

            public void RemoveTask(Guid taskId) => Misbehave(0);

            public void Cancel(Guid taskId) => Misbehave(0);

            public EwsMessagesScanningReport GetTaskReport(Guid taskId) => Misbehave(new EwsMessagesScanningReport { IsCompleted = true });

            private T Misbehave<T>(T result)
            {
                if (!_blocks)
                {
                    throw new InvalidOperationException("The out-of-process scanner went away.");
                }

                // Waits at most 5 s, so a call that is never released still returns.
                _released.Wait(TimeSpan.FromSeconds(5));
                return result;
            }
        }
    }
}
