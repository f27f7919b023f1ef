// Stand-in for the namespace Common.Emailing of the product's common library (message headers, address lists, e-mail sending).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Enterprise.Common.Mailing;

namespace Common.Emailing
{
    /// <summary>One header of a message: a name and a value.</summary>
    public sealed class MessageHeader
    {
        public MessageHeader()
        {
        }

        public MessageHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }

    /// <summary>Helpers for message headers.</summary>
    public static class MessageHeaderExtensions
    {
        /// <summary>The headers as notification text: one "Name: Value" line each.</summary>
        public static string ToNotificationText(this IEnumerable<MessageHeader> headers)
        {
            return string.Join(Environment.NewLine, (headers ?? Enumerable.Empty<MessageHeader>()).Select(header => header.ToString()));
        }
    }

    /// <summary>Helpers for recipient lists ("a@x; b@y") and addresses.</summary>
    public static class EmailHelper
    {
        private const char RecipientSeparator = ';';

        /// <summary>The entries of a ';'-separated list, trimmed; blank entries are dropped, null gives none.</summary>
        public static string[] SplitRecipients(string recipients)
        {
            if (string.IsNullOrWhiteSpace(recipients))
            {
                return new string[0];
            }

            return recipients.Split(RecipientSeparator)
                .Select(recipient => recipient.Trim())
                .Where(recipient => recipient.Length > 0)
                .ToArray();
        }

        /// <summary>Joins the entries into a list that <see cref="SplitRecipients"/> reads back.</summary>
        public static string JoinRecipients(string[] recipients)
        {
            return string.Join(RecipientSeparator + " ", recipients ?? new string[0]);
        }

        /// <summary>True for a plain SMTP address such as "user@example.com" (not for an Exchange DN or a display name).</summary>
        public static bool IsValidEmailAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }

            var trimmed = address.Trim();
            MailAddress parsed;
            return MailAddress.TryCreate(trimmed, out parsed)
                && string.Equals(parsed.Address, trimmed, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Queues e-mails for sending without waiting for delivery (a service).</summary>
    public interface IAsyncEmailSender
    {
        void AsyncSendEmail(IEmailMessage message);
    }
}
