/*
 * Reads the command line and runs one command; "transport" handles each message in turn by putting
 * its MIME content and each inline text body into object store objects, building the transport
 * properties and calling the transport processor. Unless the action is DeleteMessage, the returned
 * changes are applied in order: content reloaded from the object store, named attachments removed,
 * attachments added, headers added, the stamp header set and the subject set, and then the message
 * is written. Commands return 0, and wrong arguments return the usage code 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BusinessRules.Antivirus;
using Common.Emailing;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using MimeKit;

namespace Example
{
    /// <summary>
    /// Plays the hosts of the business-rules assembly from the command line; "transport" plays the
    /// Exchange transport agent for each message in turn.
    /// </summary>
    public static partial class Program
    {
        /// <summary>The header this agent keeps the anti-virus stamp of a message in.</summary>
        private const string StampHeaderName = "X-Antivirus-Stamp";

        public static int Main(string[] args)
        {
            // Options and their values are excluded, so they may appear anywhere.
            var operands = Operands(args);
            if (operands.Count < 1)
            {
                return Usage();
            }

            // Without --settings, the settings file is looked for beside the executable.
            var settings = Option(args, "--settings") ?? Path.Combine(AppContext.BaseDirectory, "antivirus.settings.json");
            var start = new AntivirusStart(settings, Option(args, "--out"));
            switch (operands[0])
            {
                // Each "when" guard sends a command missing its operand to Usage.
                case "transport" when operands.Count > 1:
                    // Max runs Transport for every path and returns the largest exit code.
                    return operands.Skip(1).Select(path => Transport(start, path)).Max();
                case "update-bases" when operands.Count > 1:
                    return UpdateBases(start, operands[1]);
                case "schedule":
                    return Schedule(start);
                case "vsapi" when operands.Count > 1:
                    return Vsapi(start, operands[1]);
                case "ews-background" when operands.Count > 1:
                    return EwsScan(start, operands[1], false);
                case "ews-ondemand" when operands.Count > 1:
                    return EwsScan(start, operands[1], true);
                default:
                    return Usage();
            }
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- COMMAND ARGUMENTS [--settings PATH] [--out DIR]");
            Console.Error.WriteLine("  transport MESSAGE.eml ...  scans each message in turn as the Exchange transport agent and writes the results into the output folder");
            Console.Error.WriteLine("  update-bases DATE          runs the scheduler's update task with bases issued on DATE (UTC), prints the stored bases date and VSAPI version");
            Console.Error.WriteLine("  schedule                   prints the next run of the background scanning schedule");
            Console.Error.WriteLine("  vsapi MESSAGE.eml          hands each part of the message to mailbox scanning as the Exchange store and writes the rebuilt message into the output folder");
            Console.Error.WriteLine("  ews-background STORE_DIR   runs one pass of the background scan over the mailboxes and public folders of the store folder");
            Console.Error.WriteLine("  ews-ondemand STORE_DIR     runs the on-demand scan of what the settings name; both print the progress and write the store into the output folder");
            return 2;
        }

        private static int Transport(AntivirusStart start, string path)
        {
            var message = MimeMessage.Load(path);
            var properties = CreateProperties(start, message, out var contentId);

            var result = start.Transport.Process(new AntivirusTransportProcessorRequest(contentId, properties));
            Console.WriteLine(Path.GetFileName(path) + ": action: " + result.ProcessResult.Action + ", status: " + result.ProcessResult.KashellResult
                              + ", verdict: " + (result.ProcessResult.VerdictName.Length > 0 ? result.ProcessResult.VerdictName : "none"));

            if (result.ProcessResult.Action == FilterAction.DeleteMessage)
            {
                Console.WriteLine("message deleted: nothing written");
                return 0;
            }

            var changes = result.ModifiedProperties;
            // The processor rewrote the object written in CreateProperties; the message is
            // reloaded from its start, and the later steps apply to that reloaded message.
            if (changes.UpdateContent)
            {
                using (var content = start.ObjectStore.OpenObject(contentId))
                {
                    content.Stream.Position = 0;
                    message = MimeMessage.Load(content.Stream);
                }
            }

            // Names match case-insensitively; an empty set returns at once.
            RemoveAttachments(message.Body, new HashSet<string>(changes.AttachmentNamesToRemove, StringComparer.OrdinalIgnoreCase));
            foreach (var attachment in changes.AttachmentsToAdd)
            {
                AddAttachment(message, attachment);
            }
            foreach (var header in changes.NewHeaders)
            {
                // Add appends, so a header already present gains a second copy; a null value is
                // written as empty.
                message.Headers.Add(header.Name, header.Value ?? string.Empty);
            }
            // The indexer replaces any existing stamp; a stamp of 0 leaves the header as it came
            // in.
            if (changes.AntivirusStamp > 0)
            {
                message.Headers[StampHeaderName] = changes.AntivirusStamp.ToString();
            }
            // The subject is always taken from the result.
            message.Subject = changes.Subject;

            // For example "in/mail.eml" is written as "mail.out.eml" in the output folder.
            var output = Path.Combine(start.OutputFolder, Path.GetFileNameWithoutExtension(path) + ".out.eml");
            message.WriteTo(output);
            Console.WriteLine("written: " + output);
            foreach (var header in changes.NewHeaders)
            {
                Console.WriteLine("  " + header);
            }
            return 0;
        }

        /// <summary>The message as the agent hands it in: its properties, and its content and bodies in the object store.</summary>
        private static AntivirusTransportMessageProperties CreateProperties(AntivirusStart start, MimeMessage message, out Guid contentId)
        {
            long size;
            using (var content = start.ObjectStore.CreateObject())
            {
                // The whole message is written, and the size is its serialized length.
                message.WriteTo(content.Stream);
                contentId = content.Id;
                size = content.Stream.Length;
            }

            var bodies = new List<BodyPart>();
            foreach (var text in message.BodyParts.OfType<TextPart>().Where(part => !part.IsAttachment))
            {
                // leaveOpen keeps the object's stream open when the writer is disposed first.
                using (var body = start.ObjectStore.CreateObject())
                using (var writer = new StreamWriter(body.Stream, leaveOpen: true))
                {
                    writer.Write(text.Text);
                    // HTML maps to Html, rich text to Rtf, and any other text to PlainText.
                    bodies.Add(new BodyPart(body.Id, text.IsHtml ? BodyPartType.Html : text.IsRichText ? BodyPartType.Rtf : BodyPartType.PlainText));
                }
            }

            var from = message.From.Mailboxes.FirstOrDefault()?.Address ?? string.Empty;
            // All recipients include To, Cc and Bcc; the To field below holds only To.
            var recipients = message.To.Mailboxes.Concat(message.Cc.Mailboxes).Concat(message.Bcc.Mailboxes).Select(mailbox => mailbox.Address).ToArray();
            // A missing or unparsable header leaves the stamp at 0.
            uint.TryParse(message.Headers[StampHeaderName], out var stamp);
            return new AntivirusTransportMessageProperties
            {
                From = message.Sender?.Address ?? from,
                MimeHeaderFrom = from,
                SentRepresentingEmailAddress = from,
                To = EmailHelper.JoinRecipients(message.To.Mailboxes.Select(mailbox => mailbox.Address).ToArray()),
                AllRecipientEmailAddresses = EmailHelper.JoinRecipients(recipients),
                Subject = message.Subject ?? string.Empty,
                MessageId = message.MessageId ?? string.Empty,
                SubmitTime = message.Date.UtcDateTime,
                Size = size,
                OriginalHeaders = message.Headers.Select(header => new MessageHeader(header.Field, header.Value)).ToArray(),
                ObjectStoredMailBodies = bodies.ToArray(),
                Attachments = message.Attachments.OfType<MimePart>().Select(part => new AttachmentInfo(part.FileName, Length(part))).ToArray(),
                AntivirusStamp = stamp
            };
        }

        private static long Length(MimePart part)
        {
            // The whole part is decoded in memory to count its bytes; null content counts as 0.
            using (var stream = new MemoryStream())
            {
                part.Content?.DecodeTo(stream);
                return stream.Length;
            }
        }

        private static void RemoveAttachments(MimeEntity entity, ISet<string> names)
        {
            if (names.Count == 0 || !(entity is Multipart multipart))
            {
                return;
            }
            // A copy of the children is iterated so that children can be removed from the
            // multipart during the loop.
            foreach (var child in multipart.ToList())
            {
                // A matching part is removed without descending into it; a part without a file
                // name is never removed.
                if (child is MimePart part && part.FileName != null && names.Contains(part.FileName))
                {
                    multipart.Remove(child);
                }
                else
                {
                    RemoveAttachments(child, names);
                }
            }
        }

        private static void AddAttachment(MimeMessage message, AttachmentToAddInfo attachment)
        {
            // When the body is not multipart/mixed, it is wrapped as the first child of a new
            // mixed part; later calls reuse that part.
            if (!(message.Body is Multipart mixed && mixed.ContentType.IsMimeType("multipart", "mixed")))
            {
                mixed = new Multipart("mixed") { message.Body };
                message.Body = mixed;
            }
            mixed.Add(new TextPart("plain")
            {
                Text = attachment.Contents,
                FileName = attachment.Name,
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = attachment.Name }
            });
        }

        /// <summary>The arguments that are not options or option values.</summary>
        private static IList<string> Operands(string[] args)
        {
            // Drops every "--" argument and the one right after it, e.g. "transport a.eml --out
            // dir b.eml" gives transport, a.eml, b.eml; index 0 is checked first so that args[-1]
            // is never read.
            return args.Where((arg, index) => !arg.StartsWith("--") && (index == 0 || !args[index - 1].StartsWith("--"))).ToList();
        }

        private static string Option(string[] args, string name)
        {
            var index = Array.IndexOf(args, name);
            // The first occurrence counts; its value is the next argument whatever it is, and a
            // trailing option gives null.
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
