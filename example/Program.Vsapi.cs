/*
 * Plays the Exchange store for VSAPI scanning: loads an .eml, takes its inline body (HTML
 * preferred) and then its attachments, and for each part writes the content into a new object
 * store object, builds the part's properties and calls the VSAPI processor. Each result is printed
 * with the filter that skipped the part, found in the product log from the length it had before
 * the call. Replaced content is read back from the object store and put in place, removed
 * attachments leave the MIME tree, and unless any part's action was DeleteMessage the rebuilt
 * message is written to the output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BusinessRules.Antivirus;
using Common.Emailing;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using MimeKit;

namespace Example
{
    /// <summary>"vsapi" plays the Exchange store: it hands each part of a message to VSAPI scanning in turn.</summary>
    public static partial class Program
    {
        private static int Vsapi(AntivirusStart start, string path)
        {
            var message = MimeMessage.Load(path);
            // Null when the message has no inline text part; Parts then yields only the
            // attachments.
            var body = BodyOf(message);
            var deleted = false;
            var changed = false;
            // Parts returns a finished list, so replacing or removing entities in the message
            // during the loop does not disturb the enumeration.
            foreach (var part in Parts(message, body))
            {
                // A reference comparison decides whether this part is the body or an attachment.
                var properties = CreateVsapiProperties(start, message, part, part == body);
                Guid contentId;
                // The size must be read while the stream is open, and the object is disposed
                // before Process runs.
                using (var content = start.ObjectStore.CreateObject())
                {
                    WriteContent(part, content.Stream);
                    contentId = content.Id;
                    properties.Size = content.Stream.Length;
                }

                // Taken just before the call, so Skipped reads only log lines written while this
                // part was processed.
                var logLength = LogLength(start);
                var result = start.Vsapi.Process(new AntivirusVsapiProcessorRequest(contentId, properties));
                var changes = result.ModifiedProperties;
                // An empty verdict name prints as "none".
                Console.WriteLine(properties.PartType + " '" + properties.FileName + "': action: " + result.ProcessResult.Action
                                  + ", status: " + result.ProcessResult.KashellResult
                                  + ", verdict: " + (result.ProcessResult.VerdictName.Length > 0 ? result.ProcessResult.VerdictName : "none")
                                  + Skipped(start, logLength)
                                  + (changes.UpdateContent ? ", content replaced" : string.Empty)
                                  + (changes.DeletedAttachments.Length > 0 ? ", deleted: " + string.Join(", ", changes.DeletedAttachments) : string.Empty));

                // Both flags only accumulate: a later part cannot clear them, and parts after a
                // deletion are still processed and printed. changed only chooses the "(message
                // unchanged)" note.
                deleted |= result.ProcessResult.Action == FilterAction.DeleteMessage;
                changed |= changes.UpdateContent || changes.RemoveAttachment;
                if (changes.UpdateContent)
                {
                    // Passing the body rewrites its text in place; passing null swaps the
                    // attachment for a new text part; either way the content is what the object
                    // store holds after processing.
                    Replace(message, part == body ? body : null, part, changes, Stored(start, contentId));
                }
                else if (changes.RemoveAttachment && part != body)
                {
                    Remove(message, part);
                }
            }

            if (deleted)
            {
                Console.WriteLine("message deleted: nothing written");
                return 0;
            }

            // For example "in/mail.eml" is written as "mail.vsapi.eml" in the output folder.
            var output = Path.Combine(start.OutputFolder, Path.GetFileNameWithoutExtension(path) + ".vsapi.eml");
            message.WriteTo(output);
            Console.WriteLine("written: " + output + (changed ? string.Empty : " (message unchanged)"));
            return 0;
        }

        /// <summary>The parts the store hands in: the body, then each attachment and attached message.</summary>
        private static IEnumerable<MimeEntity> Parts(MimeMessage message, TextPart body)
        {
            // Attachments other than MessagePart and MimePart are not handed in.
            var parts = message.Attachments.Where(entity => entity is MessagePart || entity is MimePart).ToList();
            return body == null ? parts : new MimeEntity[] { body }.Concat(parts).ToList();
        }

        private static TextPart BodyOf(MimeMessage message)
        {
            // Only inline text parts; the first HTML one wins, then the first of any subtype, else
            // null.
            var texts = message.BodyParts.OfType<TextPart>().Where(part => !part.IsAttachment).ToList();
            return texts.FirstOrDefault(part => part.IsHtml) ?? texts.FirstOrDefault();
        }

        /// <summary>The properties the store sets for one part of a message delivered to the first recipient's mailbox.</summary>
        private static MessageProperties CreateVsapiProperties(AntivirusStart start, MimeMessage message, MimeEntity part, bool isBody)
        {
            // The first To address stands for the receiving mailbox; with no To it is empty, and
            // MailboxName below is then empty too.
            var mailbox = message.To.Mailboxes.FirstOrDefault()?.Address ?? string.Empty;
            var from = message.From.Mailboxes.FirstOrDefault()?.Address ?? string.Empty;
            // An attached message takes its disposition file name, else its subject plus ".eml",
            // else "message.eml"; the body has no name; other parts use their file name or empty.
            var fileName = part is MessagePart attached
                ? attached.ContentDisposition?.FileName ?? (attached.Message?.Subject ?? "message") + ".eml"
                : isBody ? string.Empty : ((MimePart)part).FileName ?? string.Empty;
            return new MessageProperties
            {
                From = from,
                To = EmailHelper.JoinRecipients(message.To.Mailboxes.Select(address => address.Address).ToArray()),
                Cc = EmailHelper.JoinRecipients(message.Cc.Mailboxes.Select(address => address.Address).ToArray()),
                AllRecipientEmailAddresses = EmailHelper.JoinRecipients(message.To.Mailboxes.Concat(message.Cc.Mailboxes).Select(address => address.Address).ToArray()),
                SentRepresentingEmailAddress = from,
                SentRepresentingName = message.From.Mailboxes.FirstOrDefault()?.Name ?? string.Empty,
                ReceivedByEmailAddress = mailbox,
                Subject = message.Subject ?? string.Empty,
                MessageId = message.MessageId ?? string.Empty,
                SubmitTime = message.Date.UtcDateTime,
                DeliveryTime = DateTime.UtcNow,
                OriginalHeaders = message.Headers.Select(header => new MessageHeader(header.Field, header.Value)).ToArray(),
                ServerName = start.StartSettings.ServerName,
                DatabaseName = "Mailbox Database",
                MailboxName = mailbox.Split('@')[0],
                FolderName = "\\Top of Information Store\\Inbox",
                PartType = isBody ? MessagePartType.Body : MessagePartType.Attachment,
                FileName = fileName,
                DisplayName = fileName,
                MimeType = part.ContentType.MimeType,
                InterceptorType = InterceptorType.MAC,
                MessageType = MessageType.Email
            };
        }

        private static void WriteContent(MimeEntity part, Stream stream)
        {
            // The text case must stay before the MimePart case, since a TextPart is also a
            // MimePart; a text attachment falls to the MimePart case and is written as decoded
            // bytes.
            switch (part)
            {
                case TextPart text when !text.IsAttachment:
                    // The decoded text as UTF-8 without a byte order mark.
                    var bytes = Encoding.UTF8.GetBytes(text.Text);
                    stream.Write(bytes, 0, bytes.Length);
                    break;
                case MessagePart attached:
                    // An attached message is written as its whole MIME form; null content writes
                    // nothing.
                    attached.Message?.WriteTo(stream);
                    break;
                case MimePart file:
                    file.Content?.DecodeTo(stream);
                    break;
            }
        }

        /// <summary>Puts the part's new content (and name and type) in its place in the message.</summary>
        private static void Replace(MimeMessage message, TextPart body, MimeEntity part, VsapiMessageChangedPropertySet changes, string content)
        {
            if (body != null)
            {
                // The subtype is the last segment of the new type, e.g. "text/html" gives "html".
                body.ContentType.MediaSubtype = changes.MimeType.Split('/').Last();
                body.SetText(Encoding.UTF8, content);
                return;
            }

            // The new part carries the file name both in its disposition and as the content type's
            // name parameter.
            var notice = new TextPart(changes.MimeType.Split('/').Last())
            {
                Text = content,
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = changes.FileName }
            };
            notice.ContentType.Name = changes.FileName;
            ReplaceEntity(message.Body, part, notice);
        }

        private static void Remove(MimeMessage message, MimeEntity part)
        {
            ReplaceEntity(message.Body, part, null);
        }

        /// <summary>
        /// Searches depth-first from the parent and returns whether it acted.
        /// </summary>
        private static bool ReplaceEntity(MimeEntity parent, MimeEntity part, MimeEntity replacement)
        {
            // Leaves, including attached messages, are not searched.
            if (!(parent is Multipart multipart))
            {
                return false;
            }

            var index = multipart.IndexOf(part);
            if (index < 0)
            {
                // Recurses into each child; Any stops at the first subtree where the part was
                // found.
                return multipart.Any(child => ReplaceEntity(child, part, replacement));
            }

            // Inserting at the same index keeps the replacement where the old part stood; a null
            // replacement only removes it. A part not found changes nothing.
            multipart.RemoveAt(index);
            if (replacement != null)
            {
                multipart.Insert(index, replacement);
            }

            return true;
        }

        /// <summary>The content of a part as the object store holds it after processing (without the byte order mark).</summary>
        private static string Stored(AntivirusStart start, Guid contentId)
        {
            using (var content = start.ObjectStore.OpenObject(contentId))
            {
                // Read from the start; StreamReader drops a UTF-8 byte order mark when it finds
                // one.
                content.Stream.Position = 0;
                return new StreamReader(content.Stream, Encoding.UTF8).ReadToEnd();
            }
        }

        private static long LogLength(AntivirusStart start)
        {
            var log = new FileInfo(Path.Combine(start.OutputFolder, "product.log"));
            // A missing log counts as length 0.
            return log.Exists ? log.Length : 0;
        }

        /// <summary>Which filter skipped the part, as the product log says since <paramref name="from"/>.</summary>
        private static string Skipped(AntivirusStart start, long from)
        {
            const string marker = "Message skipped by ";
            var log = Path.Combine(start.OutputFolder, "product.log");
            if (!File.Exists(log))
            {
                return string.Empty;
            }

            // ReadWrite sharing lets the log be opened while another handle holds it for writing.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Starts at the length taken before the call, so only lines written since then are
                // read.
                stream.Position = from;
                var line = new StreamReader(stream).ReadToEnd().Split('\n').FirstOrDefault(text => text.Contains(marker));
                // The text after the marker up to the first colon, e.g. "Message skipped by X:
                // reason" gives ", skipped by X".
                return line == null ? string.Empty : ", skipped by " + line.Substring(line.IndexOf(marker) + marker.Length).Split(':')[0];
            }
        }
    }
}
