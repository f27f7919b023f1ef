/*
 * Scans mailbox message parts and checks the VSAPI filters. Each part's content goes into the
 * start's object store, and a MessageProperties describing one part delivered to a single mailbox
 * goes into the request. Stored reads the part back to check the notice written in its place.
 * BehindLicence drops the VSAPI licence filter from the start's filters, and RecordingScanner
 * forces one engine result while keeping the object name it was given. The filter theory changes
 * one setting or part property per row and judges a skip by whether any verdict was counted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BusinessRules.Antivirus.PreprocessFilters;
using Common.Emailing;
using Common.UserScanExclusion;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Kashell;
using Enterprise.Configuration.Subsets;
using Enterprise.Configuration.Subsets.Antivirus;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    /// <summary>Mailbox (VSAPI) scanning of message parts and the VSAPI filters, through the start's own classes.</summary>
    public class VsapiTests
    {
        /// <summary>
        /// One per test instance, so counters and output files start empty for every test.
        /// </summary>
        private readonly AntivirusStart _start;
        /// <summary>
        /// Set by Process and read by Stored; only the latest part's id is kept.
        /// </summary>
        private Guid _contentId;

        public VsapiTests()
        {
            // A unique folder name per instance, so no two tests share output files.
            var output = Path.Combine(Path.GetTempPath(), "vsapi-tests-" + Guid.NewGuid().ToString("N"));
            _start = new AntivirusStart(Path.Combine(AppContext.BaseDirectory, "antivirus.settings.json"), output);
        }

        [Fact]
        public void Behind_the_licence_check_an_eicar_attachment_is_replaced_by_the_notice_backed_up_and_notified()
        {
            // The start's own Vsapi processor stops at the licence check, so the licence filter is
            // left out to reach the infected path.
            var result = Process(BehindLicence(), Part(MessagePartType.Attachment, "eicar.com"), Messages.Eicar);

            Assert.Equal(KashellResult.OBJECT_INFECTED, result.ProcessResult.KashellResult);
            // Action None with OBJECT_INFECTED: the part is replaced in place while the message
            // itself stays.
            Assert.Equal(FilterAction.None, result.ProcessResult.Action);
            Assert.True(result.ModifiedProperties.UpdateContent);
            // The replacement keeps the original name with ".deleted.txt" appended.
            Assert.Equal("eicar.com.deleted.txt", result.ModifiedProperties.FileName);
            // The notice quotes the part's file name and goes on to name the threat found.
            Assert.Matches("^The object \"eicar.com\" was deleted .* it contains EICAR-Test-File", Stored());

            var files = Directory.GetFiles(_start.OutputFolder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
            Assert.Contains(files, name => name.StartsWith("notification-") && name.EndsWith(".eml"));
            // The backup's metadata file is named after the part's file name.
            Assert.Contains(files, name => name.EndsWith("-eicar.com.metadata.txt"));
            // The same statistics line as for transport, but with Mailbox as the source.
            Assert.Contains("Mailbox,EXCHANGE01,Infected", File.ReadAllText(Path.Combine(_start.OutputFolder, "statistics.csv")));
        }

        /// <summary>
        /// An HTML body gets an HTML-wrapped notice with the quotes encoded and stays text/html. An
        /// RTF body gets a plain notice and becomes text/plain, as does an attachment. Bodies have
        /// no file name, so the quoted name is empty.
        /// </summary>
        [Theory]
        [InlineData(MessagePartType.Body, "text/html", "<HTML><BODY><PRE>The object &quot;&quot; was deleted", "text/html")]
        [InlineData(MessagePartType.Body, "text/rtf", "The object \"\" was deleted", "text/plain")]
        [InlineData(MessagePartType.Attachment, "application/octet-stream", "The object \"eicar.com\" was deleted", "text/plain")]
        public void The_notice_follows_the_part_type(MessagePartType type, string mimeType, string notice, string newMimeType)
        {
            // Body parts carry an empty file name, which is why the quoted name in their notice is
            // empty.
            var part = Part(type, type == MessagePartType.Body ? string.Empty : "eicar.com");
            part.MimeType = mimeType;

            var result = Process(BehindLicence(), part, Messages.Eicar);

            Assert.StartsWith(notice, Stored());
            Assert.Contains("EICAR-Test-File", Stored());
            Assert.Equal(newMimeType, result.ModifiedProperties.MimeType);
        }

        [Fact]
        public void The_html_notice_shows_the_senders_file_name_as_text()
        {
            // A file name with markup in it, to check how the HTML notice writes it.
            var part = Part(MessagePartType.Body, "<b>a</b>.htm");
            part.MimeType = "text/html";

            Process(BehindLicence(), part, Messages.Eicar);

            // The angle brackets and quotes are HTML-encoded, so the name shows as text rather
            // than as markup.
            Assert.StartsWith("<HTML><BODY><PRE>The object &quot;&lt;b&gt;a&lt;/b&gt;.htm&quot; was deleted", Stored());
        }

        [Fact]
        public void Through_the_start_the_licence_filter_skips_every_part()
        {
            // With the licence filter in place the part is left byte for byte as stored and no
            // verdict is counted.
            var result = Process(_start.Vsapi, Part(MessagePartType.Attachment, "eicar.com"), Messages.Eicar);

            Assert.Equal(KashellResult.SUCCESS, result.ProcessResult.KashellResult);
            Assert.False(result.ModifiedProperties.UpdateContent);
            Assert.Equal(Messages.Eicar, Stored());
            Assert.Equal(0, _start.Counters.GetCounts().Values.Sum());
        }

        [Fact]
        public void An_attached_message_has_its_infected_attachment_reported_deleted()
        {
            // An attached message whose own attachment eicar.com carries the test content.
            var mime = "From: a@example.com\r\nSubject: Fwd\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\n"
                       + "Content-Type: text/plain\r\n\r\nHi\r\n--b\r\nContent-Type: application/octet-stream\r\n"
                       + "Content-Disposition: attachment; filename=eicar.com\r\n\r\n" + Messages.Eicar + "\r\n--b--\r\n";

            var result = Process(BehindLicence(), Part(MessagePartType.Attachment, "fwd.eml"), mime);

            // The deleted item is reported as the container name, a slash, and the inner
            // attachment name.
            Assert.Equal(new[] { "fwd.eml/eicar.com" }, result.ModifiedProperties.DeletedAttachments);
        }

        /// <summary>
        /// Rows are infected action, protected action, finding, expected action, and whether the
        /// part is replaced. DeleteMessage also replaces the part's content; LogOnly leaves it
        /// untouched. For a protected object only the protected setting counts, and Skip leaves the
        /// part as it is.
        /// </summary>
        [Theory]
        [InlineData(AntivirusAction.Replace, AntivirusRestrictedAction.Skip, "threat", FilterAction.None, true)]
        [InlineData(AntivirusAction.DeleteMessage, AntivirusRestrictedAction.Skip, "threat", FilterAction.DeleteMessage, true)]
        [InlineData(AntivirusAction.LogOnly, AntivirusRestrictedAction.Skip, "threat", FilterAction.None, false)]
        [InlineData(AntivirusAction.Replace, AntivirusRestrictedAction.DeleteMessage, "protected", FilterAction.DeleteMessage, true)]
        [InlineData(AntivirusAction.Replace, AntivirusRestrictedAction.Skip, "protected", FilterAction.None, false)]
        public void The_mailbox_action_follows_the_infected_and_protected_settings(AntivirusAction infected, AntivirusRestrictedAction protectedAction,
            string found, FilterAction action, bool replaced)
        {
            _start.MailboxSettings.MailboxActionSettings.Infected = infected;
            _start.MailboxSettings.MailboxActionSettings.Protected = protectedAction;
            var info = new ObjectProcessingInfo("a.zip")
            {
                Threats = found == "threat" ? new[] { new ThreatInfo("EICAR-Test-File") } : new ThreatInfo[0],
                ContentFilteringPerRuleDetects = found == "protected"
                    ? new[] { new ContentFilteringPerRuleDetectInfo(Guid.NewGuid()) { IsDetectedAsPasswordProtected = true } }
                    : new ContentFilteringPerRuleDetectInfo[0]
            };

            // The content "zip" is never examined; RecordingScanner supplies the finding.
            var result = Process(BehindLicence(new RecordingScanner(info)), Part(MessagePartType.Attachment, "a.zip"), "zip");

            Assert.Equal(action, result.ProcessResult.Action);
            Assert.Equal(replaced, result.ModifiedProperties.UpdateContent);
        }

        [Fact]
        public void A_part_without_content_gets_the_fallback_action()
        {
            _start.StartSettings.FallbackAction = FilterAction.Quarantine;

            // Guid.Empty names no stored object, so the processor answers with the fallback
            // action; Process is bypassed so nothing is stored.
            var result = BehindLicence().Process(new AntivirusVsapiProcessorRequest(Guid.Empty, Part(MessagePartType.Attachment, "a.txt")));

            Assert.Equal(FilterAction.Quarantine, result.ProcessResult.Action);
        }

        [Theory]
        [InlineData(MessagePartType.Attachment, "a.zip", "a.zip")]
        [InlineData(MessagePartType.Body, "", "")]
        public void The_engine_is_given_the_part_file_name_as_object_name(MessagePartType type, string fileName, string objectName)
        {
            var scanner = new RecordingScanner(new ObjectProcessingInfo(fileName));

            // A body part has an empty file name, and the engine receives that same empty name.
            Process(BehindLicence(scanner), Part(type, fileName), "content");

            Assert.Equal(objectName, scanner.ObjectName);
        }

        [Theory]
        [InlineData("bases", true)]
        [InlineData("signature header", true)]
        [InlineData("draft of the notification mailbox", true)]
        [InlineData("draft of another mailbox", false)]
        [InlineData("inbox of the notification mailbox", false)]
        [InlineData("internal public folder message", true)]
        [InlineData("public folder message to a mailbox", false)]
        [InlineData("attachment matching the mask", true)]
        [InlineData("attachment not matching the mask", false)]
        [InlineData("excluded mailbox", true)]
        [InlineData("mailbox not excluded", false)]
        [InlineData("excluded folder", true)]
        [InlineData("excluded address of an EWS part", true)]
        [InlineData("excluded address of a store part", false)]
        public void Each_filter_skips_only_the_parts_its_settings_name(string setting, bool skipped)
        {
            // Every row starts from the same scannable eicar.com attachment in the user's Inbox
            // and changes one thing.
            var part = Part(MessagePartType.Attachment, "eicar.com");
            var exclusions = _start.MailboxSettings.ExclusionSettings;
            switch (setting)
            {
                case "bases":
                    _start.MailboxSettings.UpdateStatus.IssueDate = null;
                    break;
                case "signature header":
                    part.OriginalHeaders = new[] { new MessageHeader(_start.StartSettings.SignatureHeaderName, "1") };
                    break;
                case "draft of the notification mailbox":
                case "draft of another mailbox":
                case "inbox of the notification mailbox":
                    // Only the Drafts folder of the mailbox named antivirus is skipped; the Drafts
                    // of the user's mailbox, and antivirus's own Inbox, are still scanned.
                    part.MailboxName = setting.Contains("another") ? "user" : "antivirus";
                    part.FolderName = setting.StartsWith("draft") ? "\\Top of Information Store\\Drafts" : "\\Top of Information Store\\Inbox";
                    break;
                case "internal public folder message":
                case "public folder message to a mailbox":
                    // A public-folder sender with MessageType.Other: with no received-by address
                    // the part is skipped, while a part received by a mailbox is scanned.
                    part.MessageType = MessageType.Other;
                    part.ReceivedByEmailAddress = setting.EndsWith("mailbox") ? "user@example.com" : string.Empty;
                    part.SentRepresentingEmailAddress = "/O=ORG/OU=EXCHANGE/CN=CONFIGURATION/CN=SERVERS/CN=EX01/CN=MICROSOFT PUBLIC MDB";
                    break;
                case "attachment matching the mask":
                case "attachment not matching the mask":
                    exclusions.ExcludedFileMasks.Enabled = true;
                    // "*.com" matches eicar.com and so skips it; "*.exe" does not match it.
                    exclusions.ExcludedFileMasks.List.Add(new FileMask { Item = setting.Contains("not") ? "*.exe" : "*.com" });
                    // The edited exclusions are written back through the ExclusionSettings setter.
                    _start.MailboxSettings.ExclusionSettings = exclusions;
                    break;
                default:
                    var item = ((ISubsetTypeManager)_start.Configuration).CreateObject<IScanExcludedItem>();
                    item.Email = "user@example.com";
                    // The display name equals the mailbox name only for the rows whose names
                    // contain "mailbox". The folder row still skips with a different display name
                    // because its folder matches. For the address rows the display name differs,
                    // so only the EWS part is skipped and the store (MAC) part is scanned.
                    item.DisplayName = setting.Contains("mailbox") ? "user" : "User Name";
                    item.MailboxFolderName = setting == "excluded folder" ? "\\Top of Information Store\\Inbox" : string.Empty;
                    part.MailboxName = setting == "mailbox not excluded" ? "other" : "user";
                    part.InterceptorType = setting.Contains("EWS") ? InterceptorType.EWS : InterceptorType.MAC;
                    exclusions.ExcludedEmailAddresses.List.Add(item);
                    exclusions.ExcludedEmailAddresses.Enabled = true;
                    _start.ExpandAddressLists();
                    break;
            }

            var result = Process(BehindLicence(), part, Messages.Eicar);

            // A scanned part always counts one verdict, so a zero sum means the filters skipped
            // it.
            Assert.Equal(skipped, _start.Counters.GetCounts().Values.Sum() == 0);
            // The infected attachment is replaced only when it was scanned.
            Assert.Equal(!skipped, result.ModifiedProperties.UpdateContent);
        }

        private IAntivirusVsapiProcessor BehindLicence(IProductAntivirusScanner scanner = null)
        {
            // With no scanner given, the start's own engine is used, which detects Messages.Eicar
            // in the first test.
            return _start.CreateVsapiProcessor(_start.VsapiFilters.Where(filter => !(filter is AntivirusVsapiLicenseBasedFilter)), scanner);
        }

        /// <summary>The properties the store sets for one part of a message delivered to user@example.com.</summary>
        private static MessageProperties Part(MessagePartType type, string fileName)
        {
            // An attachment gets application/octet-stream, a body gets text/plain, and the file
            // name doubles as the display name.
            return new MessageProperties
            {
                From = "sender@example.com",
                SentRepresentingEmailAddress = "sender@example.com",
                To = "user@example.com",
                AllRecipientEmailAddresses = "user@example.com",
                ReceivedByEmailAddress = "user@example.com",
                Subject = "Hello",
                MessageId = "<1@example.com>",
                SubmitTime = DateTime.UtcNow,
                MailboxName = "user",
                DatabaseName = "Mailbox Database",
                FolderName = "\\Top of Information Store\\Inbox",
                MessageType = MessageType.Email,
                PartType = type,
                FileName = fileName,
                DisplayName = fileName,
                MimeType = type == MessagePartType.Body ? "text/plain" : "application/octet-stream"
            };
        }

        /// <summary>Plays the Exchange store: the part's content into the object store, its properties into the request.</summary>
        private AntivirusVsapiProcessorResult Process(IAntivirusVsapiProcessor processor, MessageProperties part, string content)
        {
            using (var stored = _start.ObjectStore.CreateObject())
            {
                var bytes = Encoding.ASCII.GetBytes(content);
                stored.Stream.Write(bytes, 0, bytes.Length);
                _contentId = stored.Id;
            }

            // ASCII content has one byte per character, so the string length is also the stored
            // size.
            part.Size = content.Length;
            return processor.Process(new AntivirusVsapiProcessorRequest(_contentId, part));
        }

        /// <summary>The content of the last part as the object store holds it after processing.</summary>
        private string Stored()
        {
            using (var content = _start.ObjectStore.OpenObject(_contentId))
            {
                content.Stream.Position = 0;
                // Read as UTF-8 so encoded characters in a notice come back intact; the ASCII
                // content stored by Process reads back unchanged.
                return new StreamReader(content.Stream, Encoding.UTF8).ReadToEnd();
            }
        }

        /// <summary>
        /// The smallest IFileMask the exclusion list accepts: just the mask text.
        /// </summary>
        private sealed class FileMask : IFileMask
        {
            public string Item { get; set; }
        }

        /// <summary>An engine that gives the same result for every object and keeps the name it was given.</summary>
        private sealed class RecordingScanner : IProductAntivirusScanner
        {
            private readonly ObjectProcessingInfo _info;

            public RecordingScanner(ObjectProcessingInfo info)
            {
                _info = info;
            }

            /// <summary>
            /// The name from the last scan; it stays null until something is scanned.
            /// </summary>
            public string ObjectName { get; private set; }

            public AntivirusScannerResult Scan(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters,
                ScanObjectDescriptor scanObjectDescriptor, Guid modifiedCopy)
            {
                ObjectName = scanObjectDescriptor.ObjectName;
                return new AntivirusScannerResult(new[] { _info });
            }

            public AntivirusScannerResult ScanWithoutCopy(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters,
                ScanObjectDescriptor scanObjectDescriptor)
            {
                // Goes through Scan so the object name is recorded on either path, with Guid.Empty
                // as the unused copy id.
                return Scan(scanningParameters, contentFilteringParameters, scanObjectDescriptor, Guid.Empty);
            }
        }
    }
}
