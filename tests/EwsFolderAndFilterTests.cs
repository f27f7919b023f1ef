/*
 * Checks two parts of the EWS background scan against test doubles. The first is the calculator
 * that turns a flat list of folders with parent ids into backslash paths from a root. The second
 * is the factory that builds the item search filter from scan parameters and the current time. The
 * filter test runs a real FindItems call on an ExchangeService bound to an in-memory
 * ExchangeStore, and a fixed clock makes the age cutoff exact.
 */
using System;
using System.Linq;
using System.Text;
using BusinessRules.Antivirus.EwsBackgroundScanning;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using BusinessRules.Antivirus.EwsBackgroundScanning.Folders;
using Enterprise.Common;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Data.Server;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    /// <summary>Folder paths built from a flat folder list, and the item filter of a mailbox scan.</summary>
    public class EwsFolderAndFilterTests
    {
        /// <summary>
        /// Sub is listed before its parent, so a child ahead of its parent must still get the full
        /// path. The root is passed apart from the list and gives the first segment.
        /// </summary>
        [Fact]
        public void Full_folder_names_run_from_the_root_and_a_broken_chain_keeps_its_partial_path()
        {
            var root = Folder("root", null, "Top");
            var inbox = Folder("inbox", "root", "Inbox");
            var sub = Folder("sub", "inbox", "Sub");
            var orphan = Folder("orphan", "lost", "Orphan");
            var logger = new RecordingLogger();

            new FullFolderNameCalculator(logger).Calculate(new[] { sub, inbox, orphan }, root);

            Assert.Equal(@"\Top\Inbox", inbox.FullFolderName);
            Assert.Equal(@"\Top\Inbox\Sub", sub.FullFolderName);
            // The orphan's parent id matches no folder, so its path holds only its own name and
            // the miss is logged as information.
            Assert.Equal(@"\Orphan", orphan.FullFolderName);
            Assert.Contains(logger.Information, line => line.Contains("Parent id=lost not found"));
        }

        /// <summary>
        /// With body scan off, only items with attachments are kept. The age limit drops the two
        /// items changed one minute before the cutoff. Subjects come back in the order the items
        /// were added.
        /// </summary>
        [Theory]
        [InlineData(false, true, "old plain,old attached,new plain,new attached")]
        [InlineData(true, true, "new plain,new attached")]
        [InlineData(false, false, "old attached,new attached")]
        [InlineData(true, false, "new attached")]
        public void Item_filter_keeps_recent_items_under_an_age_limit_and_only_items_with_attachments_without_body_scan(
            bool ageLimitEnabled, bool bodyScanEnabled, string expectedSubjects)
        {
            var now = new DateTime(2024, 3, 10, 12, 0, 0, DateTimeKind.Utc);
            var store = new ExchangeStore();
            var mailbox = store.AddMailbox("user@example.test");
            // Age limit of 7 days at noon on day 10: items changed before noon on day 3 are left out.
            AddItem(mailbox, "old plain", now.AddDays(-7).AddMinutes(-1), false);
            AddItem(mailbox, "old attached", now.AddDays(-7).AddMinutes(-1), true);
            // One minute after the cutoff, so these two stay inside the age limit.
            AddItem(mailbox, "new plain", now.AddDays(-7).AddMinutes(1), false);
            AddItem(mailbox, "new attached", now.AddDays(-7).AddMinutes(1), true);

            // The factory reads now from the fixed clock, so the cutoff falls exactly seven days
            // before it.
            var filter = new ItemSearchFilterCollectionFactory(new FixedTime(now))
                .Create(new MailBoxScanParameters("https://mail.example.test/EWS/Exchange.asmx", ageLimitEnabled, 7, bodyScanEnabled));
            // A view of ten covers all four items, so paging cannot hide any.
            var found = ServiceOver(store, mailbox).FindItems(mailbox.Inbox.Id, filter, new ItemView(10));

            Assert.Equal(expectedSubjects, string.Join(",", found.Select(item => item.Subject)));
        }

        private static FolderDescriptor Folder(string id, string parentId, string name)
        {
            return new FolderDescriptor(new FakeFolder { UniqueId = id, ParentUniqueId = parentId, DisplayName = name });
        }

        private static void AddItem(StoreMailbox mailbox, string subject, DateTime lastModifiedUtc, bool withAttachment)
        {
            var item = new StoreItem { Subject = subject, LastModifiedTime = lastModifiedUtc };
            if (withAttachment)
            {
                item.Attachments.Add(new StoreAttachment("a.txt", "text/plain", Encoding.ASCII.GetBytes("text"), null));
            }

            mailbox.Inbox.AddItem(item);
        }

        /// <summary>A service bound to <paramref name="store"/> (a service keeps the store current when it is made).</summary>
        private static ExchangeService ServiceOver(ExchangeStore store, StoreMailbox mailbox)
        {
            // The lock stops other callers in the process from swapping the static Current while
            // the service is made. The service takes the store when it is constructed, so
            // restoring the previous store in finally leaves this service bound to the test store.
            lock (typeof(ExchangeStore))
            {
                var previous = ExchangeStore.Current;
                ExchangeStore.Current = store;
                try
                {
                    return new ExchangeService(ExchangeVersion.Exchange2013, TimeZoneInfo.Utc)
                    {
                        ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox.SmtpAddress)
                    };
                }
                finally
                {
                    ExchangeStore.Current = previous;
                }
            }
        }

        /// <summary>
        /// The calculator needs only the two ids to link folders and the display name for path
        /// segments. Id is built from the same unique id string.
        /// </summary>
        private sealed class FakeFolder : IEwsFolder
        {
            public string DisplayName { get; set; }
            public FolderId Id => UniqueId;
            public string UniqueId { get; set; }
            public string ParentUniqueId { get; set; }
        }

        /// <summary>
        /// Local time comes from the same fixed UTC instant, so both readings name one moment.
        /// </summary>
        private sealed class FixedTime : ICurrentTimeProvider
        {
            private readonly DateTime _utcNow;

            public FixedTime(DateTime utcNow)
            {
                _utcNow = utcNow;
            }

            public DateTime GetCurrentUtcTime() => _utcNow;
            public DateTime GetCurrentLocalTime() => _utcNow.ToLocalTime();
        }
    }
}
