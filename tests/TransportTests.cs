/*
 * Runs messages through transport scanning and its pre-process filters end to end, using an
 * AntivirusStart that each test instance builds from the settings file beside the test binaries
 * and a fresh output folder, so counters, logs and backups never carry over between tests. Process
 * writes the raw MIME into the start's object store, keeps the object's id in _contentId, and
 * sends a request whose recipient is read from the MIME To line. Stored then reopens that object
 * to show what the processor wrote back. BehindLicence builds a processor from the start's filters
 * minus the licence filter, and FixedScanner forces one engine result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BusinessRules.Antivirus.PreprocessFilters;
using BusinessRules.Antivirus.VersionProcessor;
using BusinessRules.Scanning;
using Common.Emailing;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Kashell;
using Enterprise.Common.Utilities;
using Enterprise.Configuration.Subsets.Antivirus;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    /// <summary>Transport scanning and the pre-process filters, through the start's own classes.</summary>
    public class TransportTests
    {
        /// <summary>
        /// Each test gets its own instance, so every test starts with zeroed counters and an empty
        /// output folder.
        /// </summary>
        private readonly AntivirusStart _start;
        /// <summary>
        /// Set by Process and read by Stored; it holds only the last message's id, so Stored checks
        /// whatever the most recent Process call wrote.
        /// </summary>
        private Guid _contentId;

        public TransportTests()
        {
            // The "N" format gives 32 hex digits with no hyphens, which keeps every run's folder
            // name unique and plain.
            var output = Path.Combine(Path.GetTempPath(), "transport-tests-" + Guid.NewGuid().ToString("N"));
            _start = new AntivirusStart(Path.Combine(AppContext.BaseDirectory, "antivirus.settings.json"), output);
        }

        [Fact]
        public void Behind_the_licence_check_an_eicar_attachment_is_removed_listed_prefixed_notified_backed_up_and_with_Delete_dropped()
        {
            // The start's own Transport processor stops at the licence check (see the next test),
            // so the whole infected path is only reachable with that filter left out.
            var processor = BehindLicence();

            var result = Process(processor, Message(Messages.Eicar));

            var changes = result.ModifiedProperties;
            // Pass together with OBJECT_INFECTED means the message goes on with the threat taken
            // out rather than being dropped; the Delete case at the end of this test gives
            // DeleteMessage instead.
            Assert.Equal(FilterAction.Pass, result.ProcessResult.Action);
            Assert.Equal(KashellResult.OBJECT_INFECTED, result.ProcessResult.KashellResult);
            Assert.True(changes.UpdateContent);
            // The stored content lost the attachment body but kept the plain text part, so only
            // the infected part was cut out.
            Assert.DoesNotContain("EICAR", Stored());
            Assert.Contains("Hi", Stored());
            Assert.Contains("eicar.com", Assert.Single(changes.AttachmentsToAdd).Contents);
            Assert.StartsWith("[Infected] ", changes.Subject);
            Assert.Contains(changes.NewHeaders, header => header.Name == _start.StartSettings.InterceptorStatusHeaderName);
            Assert.Equal(1, _start.Counters.GetCount(BusinessRulesAntivirusVerdict.Infected));

            // Searched recursively so the check doesn't depend on which subfolder under the output
            // folder each notification or backup lands in.
            var files = Directory.GetFiles(_start.OutputFolder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
            Assert.Contains(files, name => name.StartsWith("notification-") && name.EndsWith(".eml"));
            Assert.Contains(files, name => name.EndsWith(".metadata.txt"));
            // The detect log row pairs the message's Message-ID with the threat name, and the
            // statistics row reads source, server, verdict.
            Assert.Contains("<1@example.com>,EICAR-Test-File", File.ReadAllText(Path.Combine(_start.OutputFolder, "detectlog.csv")));
            Assert.Contains(",Hello,", File.ReadAllText(Path.Combine(_start.OutputFolder, "scanlog.csv")));
            Assert.Contains("Gateway,EXCHANGE01,Infected", File.ReadAllText(Path.Combine(_start.OutputFolder, "statistics.csv")));

            // The same processor is reused, so this assertion shows the infected action is read
            // from the settings on each call, not fixed when the processor was built.
            _start.Settings.TransportActionSettings.Infected = AntivirusAction.Delete;
            Assert.Equal(FilterAction.DeleteMessage, Process(processor, Message(Messages.Eicar)).ProcessResult.Action);
        }

        [Fact]
        public void Through_the_start_the_licence_filter_skips_the_scan_and_says_the_key_is_invalid()
        {
            // The full filter chain, licence filter included; with the licence not valid here,
            // nothing is scanned and the status header reports the invalid key.
            var result = Process(_start.Transport, Message(Messages.Eicar));

            Assert.Equal(FilterAction.None, result.ProcessResult.Action);
            Assert.Empty(result.ModifiedProperties.AttachmentNamesToRemove);
            Assert.Empty(result.ModifiedProperties.AttachmentsToAdd);
            Assert.Equal(InterceptorStatus.AntivirusKeyIsInvalid.TryGet(), Status(result));
            // The sum over every verdict is zero, not one for None, which shows the engine never
            // ran at all.
            Assert.Equal(0, _start.Counters.GetCounts().Values.Sum());
        }

        [Fact]
        public void The_antivirus_filters_come_in_the_order_licence_address_bases_stamp()
        {
            // Assert.Collection checks both the count (exactly four) and the order, so the licence
            // check always runs before the address, bases and stamp checks.
            Assert.Collection(_start.AntivirusFilters,
                filter => Assert.IsType<AntivirusTransportLicenseBasedFilter>(filter),
                filter => Assert.IsType<AntivirusTransportAddressBasedFilter>(filter),
                filter => Assert.IsType<AntivirusTransportBasesStatusBasedFilter>(filter),
                filter => Assert.IsType<AntivirusTransportStampBasedFilter>(filter));
        }

        [Fact]
        public void The_switch_stops_the_scan_before_the_licence_filter()
        {
            // Uses the full chain with the licence filter; NoStatus instead of
            // AntivirusKeyIsInvalid shows the switch ends processing before the licence filter can
            // set its status.
            _start.Settings.TransportGeneralSettings.ProtectionEnabled = false;

            var result = Process(_start.Transport, Message(Messages.Eicar));

            Assert.Equal(InterceptorStatus.NoStatus.TryGet(), Status(result));
            Assert.Empty(result.ModifiedProperties.AttachmentsToAdd);
        }

        [Fact]
        public void An_excluded_recipient_is_not_scanned_and_other_recipients_are()
        {
            var excluded = _start.Settings.ExclusionSettings.ExcludedEmailAddresses;
            // Exclusion items are created through the configuration's ISubsetTypeManager rather
            // than constructed directly.
            var item = ((Common.UserScanExclusion.ISubsetTypeManager)_start.Configuration).CreateObject<IScanExcludedItem>();
            item.Email = "user@example.com";
            excluded.List.Add(item);
            excluded.Enabled = true;
            // The list is edited and enabled first, then expanded, then the processor built; the
            // filter works from the expanded list.
            _start.ExpandAddressLists();
            var processor = BehindLicence();

            var skipped = Process(processor, Message(Messages.Eicar));
            // Process reads the recipient from the MIME To line, so this one argument changes both
            // the message and its properties.
            var scanned = Process(processor, Message(Messages.Eicar, to: "other@example.com"));

            Assert.Equal(InterceptorStatus.NoStatus.TryGet(), Status(skipped));
            Assert.Empty(skipped.ModifiedProperties.AttachmentsToAdd);
            Assert.Single(scanned.ModifiedProperties.AttachmentsToAdd);
        }

        [Fact]
        public void Outdated_bases_skip_the_scan_with_their_status()
        {
            // With no issue date the bases count as outdated, and the skip is reported through the
            // status header rather than silently.
            _start.Settings.UpdateStatus.IssueDate = null;

            var result = Process(BehindLicence(), Message(Messages.Eicar));

            Assert.Equal(InterceptorStatus.BasesAreOutdated.TryGet(), Status(result));
            Assert.Empty(result.ModifiedProperties.AttachmentsToAdd);
        }

        [Fact]
        public void A_message_stamped_with_the_current_bases_is_not_scanned_again_and_an_older_stamp_is()
        {
            var processor = BehindLicence();
            // The stamp is derived from the same issue date the filter uses, so an equal stamp
            // means the message was already scanned with the current bases; one less stands for
            // any older bases.
            var current = VersionCalculator.CalculateVersion(_start.Settings.UpdateStatus.IssueDate);

            var stamped = Process(processor, Message(Messages.Eicar), properties => properties.AntivirusStamp = current);
            var older = Process(processor, Message(Messages.Eicar), properties => properties.AntivirusStamp = current - 1);

            Assert.Empty(stamped.ModifiedProperties.AttachmentsToAdd);
            Assert.Single(older.ModifiedProperties.AttachmentsToAdd);
        }

        [Fact]
        public void A_message_with_the_signature_header_passes_untouched()
        {
            // Unlike the other skips, a signature header leaves not even a status header behind:
            // NewHeaders stays empty.
            var result = Process(BehindLicence(), Message(Messages.Eicar),
                properties => properties.OriginalHeaders = new[] { new MessageHeader(_start.StartSettings.SignatureHeaderName, "1") });

            Assert.Equal(FilterAction.None, result.ProcessResult.Action);
            Assert.Empty(result.ModifiedProperties.NewHeaders);
            Assert.Empty(result.ModifiedProperties.AttachmentsToAdd);
        }

        [Fact]
        public void A_message_without_content_gets_the_fallback_action()
        {
            // Set after construction, yet the processor built next picks it up.
            _start.StartSettings.FallbackAction = FilterAction.Quarantine;
            var properties = Properties("user@example.com");

            // Guid.Empty names no stored object, so the processor has no content to read and
            // answers with the fallback action; Process is bypassed so nothing is written to the
            // store.
            var result = BehindLicence().Process(new AntivirusTransportProcessorRequest(Guid.Empty, properties));

            Assert.Equal(FilterAction.Quarantine, result.ProcessResult.Action);
        }

        /// <summary>
        /// Each row is engine info, expected verdict, expected Kashell result. A threat counts as
        /// Infected only when the object was deleted, and otherwise as Detected; a suspicious
        /// threat is Suspicious; a password-protected detect is Protected. An error outranks both
        /// timeout and threat, as the last row shows.
        /// </summary>
        public static IEnumerable<object[]> Verdicts()
        {
            yield return new object[] { Info(), BusinessRulesAntivirusVerdict.None, KashellResult.SUCCESS };
            yield return new object[] { Info(threat: true, deleted: true), BusinessRulesAntivirusVerdict.Infected, KashellResult.OBJECT_INFECTED };
            yield return new object[] { Info(threat: true), BusinessRulesAntivirusVerdict.Detected, KashellResult.OBJECT_FAILED };
            yield return new object[] { Info(threat: true, suspicious: true), BusinessRulesAntivirusVerdict.Suspicious, KashellResult.OBJECT_SUSPICIOUS };
            yield return new object[] { Info(protectedObject: true), BusinessRulesAntivirusVerdict.Protected, KashellResult.OBJECT_ENCRYPTED };
            yield return new object[] { Info(timedOut: true), BusinessRulesAntivirusVerdict.Timeout, KashellResult.ERR_SCAN_TIMEOUT };
            yield return new object[] { Info(error: true, timedOut: true, threat: true), BusinessRulesAntivirusVerdict.Error, KashellResult.ERR_UNKNOWN };
        }

        [Theory]
        [MemberData(nameof(Verdicts))]
        public void The_engine_result_maps_to_one_verdict_status_and_counter(ObjectProcessingInfo info, BusinessRulesAntivirusVerdict verdict, KashellResult status)
        {
            // The content is irrelevant because FixedScanner decides the result; the attachment is
            // still named eicar.com by Message.
            var result = Process(BehindLicence(new FixedScanner(info)), Message("harmless"));

            Assert.Equal(status, result.ProcessResult.KashellResult);
            // Exactly one message was processed, so its verdict counter must read exactly one.
            Assert.Equal(1, _start.Counters.GetCount(verdict));
        }

        /// <summary>
        /// Rows are infected action, engine finding, expected action, and whether eicar.com is
        /// removed. Under Replace a threat passes with the attachment removed, but a threat with an
        /// error deletes the whole message instead of taking the error action.
        /// </summary>
        [Theory]
        [InlineData(AntivirusAction.Replace, "threat", FilterAction.Pass, true)]
        [InlineData(AntivirusAction.Delete, "threat", FilterAction.DeleteMessage, false)]
        [InlineData(AntivirusAction.Replace, "threat+error", FilterAction.DeleteMessage, false)]
        [InlineData(AntivirusAction.Replace, "error", FilterAction.Quarantine, false)]
        [InlineData(AntivirusAction.Replace, "timeout", FilterAction.ReplaceBody, false)]
        public void The_action_follows_the_infected_action_and_the_error_and_timeout_actions(AntivirusAction infected, string found, FilterAction action, bool removed)
        {
            _start.Settings.TransportActionSettings.Infected = infected;
            // The error and timeout actions get distinct values so each row shows which one
            // applied.
            _start.Settings.ErrorFilterAction = FilterAction.Quarantine;
            _start.Settings.TimeoutFilterAction = FilterAction.ReplaceBody;
            // The finding text is split into flags: "threat+error" starts with "threat" and ends
            // with "error", so both are set; "timeout" sets only timedOut.
            var info = Info(threat: found.StartsWith("threat"), error: found.EndsWith("error"), timedOut: found == "timeout");

            var result = Process(BehindLicence(new FixedScanner(info)), Message("harmless"));

            Assert.Equal(action, result.ProcessResult.Action);
            Assert.Equal(removed, result.ModifiedProperties.AttachmentNamesToRemove.Contains("eicar.com"));
        }

        [Fact]
        public void Errors_and_timeouts_pass_when_their_action_is_None()
        {
            // With their actions left at None, neither an error nor a timeout changes the message.
            Assert.Equal(FilterAction.None, Process(BehindLicence(new FixedScanner(Info(error: true))), Message("harmless")).ProcessResult.Action);
            Assert.Equal(FilterAction.None, Process(BehindLicence(new FixedScanner(Info(timedOut: true))), Message("harmless")).ProcessResult.Action);
        }

        /// <summary>
        /// With no scanner given the start's own engine is used, which the first test shows
        /// detecting Messages.Eicar.
        /// </summary>
        private IAntivirusTransportProcessor BehindLicence(IProductAntivirusScanner scanner = null)
        {
            return _start.CreateProcessor(_start.AntivirusFilters.Where(filter => !(filter is AntivirusTransportLicenseBasedFilter)), scanner);
        }

        /// <summary>
        /// A multipart message with boundary "b": a text part "Hi" and an attachment named
        /// eicar.com carrying the given content. The To header must stay the second line, because
        /// Process reads the recipient from there.
        /// </summary>
        private static string Message(string attachment, string to = "user@example.com")
        {
            return "From: sender@example.com\r\nTo: " + to + "\r\nSubject: Hello\r\nMessage-ID: <1@example.com>\r\nMIME-Version: 1.0\r\n"
                   + "Content-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nHi\r\n"
                   + "--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=eicar.com\r\n\r\n"
                   + attachment + "\r\n--b--\r\n";
        }

        private static AntivirusTransportMessageProperties Properties(string to)
        {
            return new AntivirusTransportMessageProperties
            {
                From = "sender@example.com",
                MimeHeaderFrom = "sender@example.com",
                SentRepresentingEmailAddress = "sender@example.com",
                To = to,
                AllRecipientEmailAddresses = to,
                Subject = "Hello",
                MessageId = "<1@example.com>",
                SubmitTime = DateTime.UtcNow,
                Attachments = new[] { new AttachmentInfo("eicar.com", 68) }
            };
        }

        /// <summary>Plays the transport agent: the content into the object store, the properties into the request.</summary>
        private AntivirusTransportProcessorResult Process(IAntivirusTransportProcessor processor, string mime,
            Action<AntivirusTransportMessageProperties> change = null)
        {
            // The object is disposed before processing; only its id is kept, for the request and
            // for Stored.
            using (var content = _start.ObjectStore.CreateObject())
            {
                // ASCII gives one byte per character, which is why Size can be set from the string
                // length.
                var bytes = Encoding.ASCII.GetBytes(mime);
                content.Stream.Write(bytes, 0, bytes.Length);
                _contentId = content.Id;
            }

            // Split on CRLF makes element 1 the To header, and Substring(4) drops the four
            // characters "To: ", leaving just the address.
            var properties = Properties(mime.Split("\r\n")[1].Substring(4));
            properties.Size = mime.Length;
            // Runs after the defaults are set, so a test can override any property, such as the
            // stamp or the original headers.
            change?.Invoke(properties);
            return processor.Process(new AntivirusTransportProcessorRequest(_contentId, properties));
        }

        /// <summary>The content of the last message as the object store holds it after processing.</summary>
        private string Stored()
        {
            using (var content = _start.ObjectStore.OpenObject(_contentId))
            {
                // Rewinds before reading so the whole stored content is returned.
                content.Stream.Position = 0;
                return new StreamReader(content.Stream).ReadToEnd();
            }
        }

        private string Status(AntivirusTransportProcessorResult result)
        {
            // Single throws when the status header is missing or repeated, so Status also asserts
            // there is exactly one.
            return result.ModifiedProperties.NewHeaders.Single(header => header.Name == _start.StartSettings.InterceptorStatusHeaderName).Value;
        }

        /// <summary>
        /// Builds the engine result for eicar.com: a threat adds one EICAR-Test-File threat, and
        /// protectedObject adds one content filtering detect under a random rule id, marked as
        /// password protected.
        /// </summary>
        private static ObjectProcessingInfo Info(bool threat = false, bool suspicious = false, bool deleted = false, bool protectedObject = false,
            bool error = false, bool timedOut = false)
        {
            return new ObjectProcessingInfo("eicar.com")
            {
                Threats = threat ? new[] { new ThreatInfo("EICAR-Test-File") { IsSuspicious = suspicious } } : new ThreatInfo[0],
                IsDeleted = deleted,
                IsErrorOccurred = error,
                IsTimedOut = timedOut,
                ContentFilteringPerRuleDetects = protectedObject
                    ? new[] { new ContentFilteringPerRuleDetectInfo(Guid.NewGuid()) { IsDetectedAsPasswordProtected = true } }
                    : new ContentFilteringPerRuleDetectInfo[0]
            };
        }

        /// <summary>An engine that gives the same result for every object.</summary>
        private sealed class FixedScanner : IProductAntivirusScanner
        {
            /// <summary>
            /// Returned unchanged by both scan methods; the scanning parameters and the
            /// modified-copy id are ignored.
            /// </summary>
            private readonly ObjectProcessingInfo _info;

            public FixedScanner(ObjectProcessingInfo info)
            {
                _info = info;
            }

            public AntivirusScannerResult Scan(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters,
                ScanObjectDescriptor scanObjectDescriptor, Guid modifiedCopy)
            {
                return new AntivirusScannerResult(new[] { _info });
            }

            public AntivirusScannerResult ScanWithoutCopy(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters,
                ScanObjectDescriptor scanObjectDescriptor)
            {
                return new AntivirusScannerResult(new[] { _info });
            }
        }
    }
}
