/*
 * Runs attachment filtering and bulk messages filtering end to end through AntivirusStart. Start
 * builds it from the antivirus.settings.json in the test output, replaces a section and writes the
 * result into this instance's temporary folder. Process plays the transport agent by storing the
 * MIME message and its text body, filling the properties and calling the processor. Kept then
 * reads the stored message back and drops what the result removes. The two share _contentId, so
 * Kept must follow the Process call whose result it gets.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using BusinessRules.Antivirus.BulkMessagesFiltering;
using Enterprise.Common;
using Enterprise.Common.Threading;
using Enterprise.Common.Utilities;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    /// <summary>
    /// Attachment filtering and bulk messages filtering through the start, which runs them
    /// in front of the licence check; then the rules they rest on.
    /// </summary>
    public class TransportFiltersTests
    {
        /// <summary>
        /// Fixed so that the triggered-rules header value can be compared with the id that Rule
        /// writes.
        /// </summary>
        private const string RuleId = "6f1c2a10-0000-4000-8000-000000000001";

        /// <summary>
        /// Written by each Process call and read by Kept; a later Process call overwrites it.
        /// </summary>
        private Guid _contentId;

        /// <summary>
        /// A fresh folder for each instance. xUnit makes a new instance for each test case, so
        /// files from other cases do not land here.
        /// </summary>
        private readonly string _output = Path.Combine(Path.GetTempPath(), "transport-filters-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// One added attachment reports the removed exe by name. The rule's prefix and a space turn
        /// the subject Offer into [Filtered] Offer.
        /// </summary>
        [Fact]
        public void An_exe_attachment_is_removed_and_named_in_the_notice_and_the_rule_in_a_header()
        {
            var start = Start(Rule("Delete", "\"FileMasks\": {\"Enabled\": true, \"List\": [\"*.exe\"]}"));

            var result = Process(start, WithAttachments(("setup.exe", "MZ binary"), ("readme.txt", "read me")));

            var changes = result.ModifiedProperties;
            Assert.Equal(new[] { "readme.txt" }, Kept(start, result));
            Assert.Contains("setup.exe", Assert.Single(changes.AttachmentsToAdd).Contents);
            Assert.Contains(changes.NewHeaders, header => header.Name == "X-AttachmentFiltering-Triggered-Rules" && header.Value == RuleId);
            Assert.Equal("[Filtered] Offer", changes.Subject);
        }

        /// <summary>
        /// With MaximumMailsCount 2, the first two messages from one sender pass and the third and
        /// fourth exceed the limit. Only one notification file is written for both.
        /// </summary>
        [Fact]
        public void Past_the_limit_a_message_is_caught_with_one_notification_and_a_white_listed_sender_never_is()
        {
            var start = Start(bulk: "\"IsProtectionEnabled\": true, \"MaximumMailsCount\": 2, \"ExcludedEmailAddresses\": {\"Enabled\": true, \"List\": [{\"Email\": \"boss@example.com\"}]}");

            var statuses = Enumerable.Range(0, 4).Select(_ => BulkStatus(start, Process(start, Message()))).ToArray();
            // This query is lazy, so the white-listed sender's messages are processed only when
            // the last assertion enumerates it, after the files are counted.
            var boss = Enumerable.Range(0, 4).Select(_ => BulkStatus(start, Process(start, Message(from: "boss@example.com")))).Distinct();

            Assert.Equal(new[] { "InTheLimit", "InTheLimit", "LimitAchieved", "LimitAchieved" }, statuses);
            Assert.Single(Directory.GetFiles(_output, "notification-*.eml"));
            Assert.Equal(new[] { InterceptorStatus.PassedAsBulkMessage.TryGet() }, boss);
        }

        /// <summary>
        /// The expectations treat a recipient in the sender's domain as internal and the other
        /// domain as external. The excluded sender matches Message's default From, so that rule
        /// does not apply.
        /// </summary>
        [Theory]
        [InlineData("\"Recipients\": {\"Scope\": \"All\"}", "user@example.com", true)]
        [InlineData("\"Recipients\": {\"Scope\": \"External\"}", "user@example.com", false)]
        [InlineData("\"Recipients\": {\"Scope\": \"External\"}", "user@partner.org", true)]
        [InlineData("\"Recipients\": {\"Scope\": \"ContainsInList\", \"List\": [{\"Email\": \"user@example.com\"}]}", "user@example.com", true)]
        [InlineData("\"Recipients\": {\"Scope\": \"ContainsInList\", \"List\": [{\"Email\": \"user@example.com\"}]}", "other@example.com", false)]
        [InlineData("\"ExcludedRecipients\": {\"List\": [{\"Email\": \"user@example.com\"}]}", "user@example.com", false)]
        [InlineData("\"ExcludedSenders\": {\"List\": [{\"Email\": \"bob@example.com\"}]}", "user@example.com", false)]
        [InlineData("\"ExcludedSenders\": {\"List\": [{\"Email\": \"eve@example.com\"}]}", "user@example.com", true)]
        public void A_rule_applies_to_the_users_of_its_scope_less_its_excluded_senders_and_recipients(string users, string to, bool applies)
        {
            var start = Start(Rule("Delete", "\"FileMasks\": {\"Enabled\": true, \"List\": [\"*.exe\"]}, " + users));

            var result = Process(start, WithAttachments(("setup.exe", "MZ binary")), to);

            // The rule counts as applied exactly when setup.exe is no longer kept.
            Assert.Equal(applies, !Kept(start, result).Contains("setup.exe"));
        }

        /// <summary>
        /// Delete removes the attachment and leaves the action at None. Quarantine sets
        /// DeleteMessage and leaves the attachment in place. Skip changes neither. The
        /// triggered-rules header is added in all three cases.
        /// </summary>
        [Theory]
        [InlineData("Delete", FilterAction.None, true)]
        [InlineData("Quarantine", FilterAction.DeleteMessage, false)]
        [InlineData("Skip", FilterAction.None, false)]
        public void The_rule_action_deletes_the_attachment_the_message_or_nothing(string action, FilterAction filterAction, bool removed)
        {
            var start = Start(Rule(action, "\"FileMasks\": {\"Enabled\": true, \"List\": [\"*.exe\"]}"));

            var result = Process(start, WithAttachments(("setup.exe", "MZ binary")));

            Assert.Equal(filterAction, result.ProcessResult.Action);
            Assert.Equal(removed, !Kept(start, result).Contains("setup.exe"));
            Assert.Contains(result.ModifiedProperties.NewHeaders, header => header.Name == "X-AttachmentFiltering-Triggered-Rules");
        }

        /// <summary>
        /// The size limit of 500 catches only big.txt, which is 1000 decoded bytes. Under the
        /// masks, the expectations have open.zip, whose one entry is a.txt, matched as well. The
        /// encrypted-flagged secret.zip is not matched by the masks, and password detection picks
        /// it alone.
        /// </summary>
        [Theory]
        [InlineData("\"BySize\": {\"IsFilteringBySizeEnabled\": true, \"MaximumSizeInBytes\": 500}", "big.txt")]
        [InlineData("\"FileMasks\": {\"Enabled\": true, \"List\": [\"*.txt\"]}, \"ExcludedFileMasks\": {\"Enabled\": true, \"List\": [\"big.*\"]}", "small.txt,open.zip")]
        [InlineData("\"FormatIds\": {\"Enabled\": true, \"List\": [20]}", "app.bin")]
        [InlineData("\"DetectPasswordProtected\": true", "secret.zip")]
        public void Each_detection_picks_only_its_attachments(string detection, string removed)
        {
            var start = Start(Rule("Delete", detection));

            var result = Process(start, WithAttachments(("small.txt", "small"), ("big.txt", new string('x', 1000)), ("app.bin", "MZ binary"),
                ("open.zip", Zip(false)), ("secret.zip", Zip(true))));

            // Except keeps the order of its first list, and Kept returns names in message order,
            // so the names are compared in sequence.
            Assert.Equal(new[] { "small.txt", "big.txt", "app.bin", "open.zip", "secret.zip" }.Except(removed.Split(',')), Kept(start, result));
        }

        /// <summary>
        /// The lowercase keyword matches Offer in the subject and offer inside the body, so
        /// matching ignores case and finds substrings.
        /// </summary>
        [Theory]
        [InlineData("Offer of the week", "Hi", true)]
        [InlineData("Hello", "see the weekly offer", true)]
        [InlineData("Hello", "Hi", false)]
        public void A_keyword_in_the_subject_or_body_triggers_the_rule(string subject, string body, bool triggered)
        {
            var start = Start(Rule("Quarantine", "\"Keywords\": {\"List\": [{\"Item\": \"offer\"}]}"));

            var result = Process(start, Message(subject: subject, body: body));

            Assert.Equal(triggered ? FilterAction.DeleteMessage : FilterAction.None, result.ProcessResult.Action);
        }

        /// <summary>
        /// With a limit of one, the second message in the period is caught only when it counts as
        /// the same as the first. The subject check needs equal subjects. The attachment check
        /// matches because Bulk always adds the same attachment. With neither check, every message
        /// from the sender counts.
        /// </summary>
        [Theory]
        [InlineData(true, false, "Offer", "Other", false)]
        [InlineData(true, false, "Offer", "Offer", true)]
        [InlineData(false, true, "Offer", "Other", true)]
        [InlineData(false, false, "Offer", "Other", true)]
        public void Bulk_counting_compares_the_subject_or_the_attachments_within_the_period(bool subject, bool attachment, string first, string second, bool caught)
        {
            var start = Start(bulk: "\"IsProtectionEnabled\": true, \"MaximumMailsCount\": 1, \"PeriodInMinutes\": 10, "
                                    + "\"DoCheckSubject\": " + subject.ToString().ToLower() + ", \"DoCheckAttachment\": " + attachment.ToString().ToLower());
            var clock = new Clock();
            // Built directly rather than taken from the start, so the clock can be moved; it reads
            // the settings Start wrote.
            var filter = new BulkMessagesFilter(clock, start.Settings, new DelayedJobExecuter(), TimeSpan.FromHours(1));

            Assert.False(filter.IsMessageSendLimitAchieved(Bulk(first)));
            Assert.Equal(caught, filter.IsMessageSendLimitAchieved(Bulk(second)));
            // Eleven minutes on, both earlier messages are older than the ten-minute period, so
            // the same message is within the limit again.
            clock.Now = clock.Now.AddMinutes(11);
            Assert.False(filter.IsMessageSendLimitAchieved(Bulk(second)));
        }

        /// <summary>
        /// A given rule replaces the whole attachment filtering section, with filtering on. Bulk is
        /// a list of JSON properties without braces. A null bulk yields {}, so no bulk property
        /// changes.
        /// </summary>
        private AntivirusStart Start(string rule = null, string bulk = null)
        {
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "antivirus.settings.json")));
            if (rule != null)
            {
                settings["IAttachmentFilteringSettings4"] = JsonNode.Parse("{\"IsAttachmentFilteringEnabled\": true, \"Rules\": [" + rule + "]}");
            }
            foreach (var property in JsonNode.Parse("{" + bulk + "}").AsObject())
            {
                // DeepClone is needed because a JsonNode can have only one parent and the value
                // still belongs to the parsed fragment.
                settings["IBulkMessagesFilteringSettings"][property.Key] = property.Value?.DeepClone();
            }
            Directory.CreateDirectory(_output);
            var path = Path.Combine(_output, "antivirus.settings.json");
            File.WriteAllText(path, settings.ToJsonString());
            return new AntivirusStart(path, _output);
        }

        /// <summary>
        /// The detection text is spliced in as further properties, so it must be comma-separated
        /// JSON properties with no braces of its own.
        /// </summary>
        private static string Rule(string action, string detection)
        {
            return "{\"IsRuleEnabled\": true, \"RuleName\": \"Rule\", \"RuleId\": \"" + RuleId + "\", \"FilteringAction\": \"" + action
                   + "\", \"DoAddSubjectPrefix\": true, \"SubjectPrefix\": \"[Filtered]\", " + detection + "}";
        }

        private static string WithAttachments(params (string Name, string Content)[] attachments)
        {
            return Message(attachments: attachments);
        }

        /// <summary>
        /// Latin-1 maps each char from 0 to 255 to one byte, so a binary string from Zip
        /// round-trips byte for byte. The To header is fixed; Process supplies the recipient the
        /// rules see.
        /// </summary>
        private static string Message(string from = "bob@example.com", string subject = "Offer", string body = "Hi",
            (string Name, string Content)[] attachments = null)
        {
            return "From: " + from + "\r\nTo: user@example.com\r\nSubject: " + subject + "\r\nMessage-ID: <1@example.com>\r\nMIME-Version: 1.0\r\n"
                   + "Content-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\n" + body + "\r\n"
                   + string.Concat((attachments ?? new (string, string)[0]).Select(attachment =>
                       "--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=" + attachment.Name
                       + "\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Encoding.Latin1.GetBytes(attachment.Content)) + "\r\n"))
                   + "--b--\r\n";
        }

        /// <summary>Plays the transport agent: the content and the body into the object store, the properties into the request.</summary>
        private AntivirusTransportProcessorResult Process(AntivirusStart start, string mime, string to = "user@example.com")
        {
            var message = MimeKit.MimeMessage.Load(new MemoryStream(Encoding.Latin1.GetBytes(mime)));
            Guid bodyId;
            // The full MIME message goes into one object, whose id Kept later reopens.
            using (var content = start.ObjectStore.CreateObject())
            {
                message.WriteTo(content.Stream);
                _contentId = content.Id;
            }
            // The plain text body is stored separately as UTF-8 and passed as the only body part.
            using (var body = start.ObjectStore.CreateObject())
            {
                var text = Encoding.UTF8.GetBytes(message.TextBody);
                body.Stream.Write(text, 0, text.Length);
                bodyId = body.Id;
            }

            // Single requires exactly one From mailbox; that address fills all three sender
            // properties.
            var from = message.From.Mailboxes.Single().Address;
            // Recipients come from the to argument rather than the header, so scope cases vary
            // them without changing the MIME. Size is the character count, which equals the
            // Latin-1 byte count.
            return start.Transport.Process(new AntivirusTransportProcessorRequest(_contentId, new AntivirusTransportMessageProperties
            {
                From = from,
                MimeHeaderFrom = from,
                SentRepresentingEmailAddress = from,
                To = to,
                AllRecipientEmailAddresses = to,
                Subject = message.Subject,
                MessageId = message.MessageId,
                SubmitTime = DateTime.UtcNow,
                Size = mime.Length,
                ObjectStoredMailBodies = new[] { new BodyPart(bodyId, BodyPartType.PlainText) },
                Attachments = message.Attachments.OfType<MimeKit.MimePart>().Select(part => new AttachmentInfo(part.FileName, Length(part))).ToArray()
            }));
        }

        /// <summary>The attachments the message keeps once the result is applied as the transport agent applies it.</summary>
        private string[] Kept(AntivirusStart start, AntivirusTransportProcessorResult result)
        {
            // A name equal to an added attachment's is also dropped, so a same-named replacement
            // is not counted as kept.
            using (var content = start.ObjectStore.OpenObject(_contentId))
            {
                content.Stream.Position = 0;
                return MimeKit.MimeMessage.Load(content.Stream).Attachments.OfType<MimeKit.MimePart>().Select(part => part.FileName)
                    .Except(result.ModifiedProperties.AttachmentNamesToRemove).Except(result.ModifiedProperties.AttachmentsToAdd.Select(added => added.Name)).ToArray();
            }
        }

        /// <summary>
        /// Decodes the content to count real bytes. For example, 1000 x characters take 1336 base64
        /// characters but report 1000, the figure the size limit compares.
        /// </summary>
        private static long Length(MimeKit.MimePart part)
        {
            var stream = new MemoryStream();
            part.Content.DecodeTo(stream);
            return stream.Length;
        }

        /// <summary>
        /// Single fails the test if the status header is missing or repeated; its name comes from
        /// the start settings.
        /// </summary>
        private static string BulkStatus(AntivirusStart start, AntivirusTransportProcessorResult result)
        {
            return result.ModifiedProperties.NewHeaders.Single(header => header.Name == start.StartSettings.BulkMessagesFilteringStatusHeaderName).Value;
        }

        /// <summary>
        /// The same sender and the same ten-byte attachment every time, so only the subject tells
        /// these apart.
        /// </summary>
        private static AntivirusTransportMessageProperties Bulk(string subject)
        {
            return new AntivirusTransportMessageProperties
            {
                From = "bob@example.com",
                Subject = subject,
                Attachments = new[] { new AttachmentInfo("offer.pdf", 10) }
            };
        }

        /// <summary>A zip archive with one entry, its encryption flag set or not.</summary>
        private static string Zip(bool encrypted)
        {
            // The archive leaves the stream open, and disposing it writes the central directory,
            // so ToArray afterwards holds the whole file.
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("a.txt", CompressionLevel.NoCompression).Open()))
            {
                writer.Write("text");
            }
            var bytes = stream.ToArray();
            if (encrypted)
            {
                // The general purpose flag of the local header (offset 6) and of the central directory entry (offset 8).
                bytes[6] |= 1;
                // With one entry, the first central directory header is the only one. Only the
                // flags change; the data stays unencrypted.
                bytes[bytes.AsSpan().IndexOf(new byte[] { 0x50, 0x4B, 0x01, 0x02 }) + 8] |= 1;
            }
            // Latin-1 keeps one char per byte, so Message can turn the string back into the same
            // bytes.
            return Encoding.Latin1.GetString(bytes);
        }

        /// <summary>
        /// Both readings return the settable Now, so tests move time by assigning it.
        /// </summary>
        private sealed class Clock : ICurrentTimeProvider
        {
            public DateTime Now { get; set; } = new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc);

            public DateTime GetCurrentUtcTime()
            {
                return Now;
            }

            public DateTime GetCurrentLocalTime()
            {
                return Now;
            }
        }
    }
}
