// Stand-in for the namespace Enterprise.Common.Mailing of the maker's general utility library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Enterprise.Common.Text;

namespace Enterprise.Common.Mailing
{
    /// <summary>Format of an e-mail body.</summary>
    public enum EmailMessageBodyType
    {
        Html
    }

    /// <summary>An e-mail to send.</summary>
    public interface IEmailMessage
    {
        ICollection<string> ToRecipients { get; }

        string Subject { get; }

        string Body { get; }

        EmailMessageBodyType BodyType { get; }
    }

    /// <summary>A plain e-mail to send.</summary>
    public class EmailMessage : IEmailMessage
    {
        public ICollection<string> ToRecipients { get; } = new List<string>();

        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailMessageBodyType BodyType { get; set; }
    }

    /// <summary>Tells whether addresses are in an address list.</summary>
    public interface IEmailAddressListMatcher
    {
        /// <summary>True when at least one of the addresses is in the list.</summary>
        bool AnyMatches(params string[] emailAddresses);
    }

    /// <summary>
    /// Matches addresses against a list of addresses or wildcards ("*@example.com"), ignoring
    /// case; the list is taken from the getter on creation and again on each
    /// <see cref="SetEmailWildcards"/>.
    /// </summary>
    public class EmailAddressListMatcher : IEmailAddressListMatcher
    {
        private readonly Func<IEnumerable<string>> _getEmailWildcards;
        private volatile WildcardSequenceMatcher _matcher;

        public EmailAddressListMatcher(Func<IEnumerable<string>> getEmailWildcards)
        {
            _getEmailWildcards = getEmailWildcards;
            SetEmailWildcards();
        }

        public bool AnyMatches(params string[] emailAddresses)
        {
            return _matcher.AnyMatched(emailAddresses);
        }

        /// <summary>Reloads the list from the getter.</summary>
        protected void SetEmailWildcards()
        {
            _matcher = new WildcardSequenceMatcher(_getEmailWildcards());
        }
    }

    /// <summary>Matches addresses against a list of addresses or wildcards fixed on creation, ignoring case.</summary>
    public sealed class ImmutableEmailAddressListMatcher : IEmailAddressListMatcher
    {
        private readonly WildcardSequenceMatcher _matcher;

        public ImmutableEmailAddressListMatcher(IEnumerable<string> emailWildcards)
        {
            _matcher = new WildcardSequenceMatcher(emailWildcards);
        }

        public bool AnyMatches(params string[] emailAddresses)
        {
            return _matcher.AnyMatched(emailAddresses);
        }

        /// <summary>True when there is at least one address and every one is in the list.</summary>
        public bool AllMatches(IEnumerable<string> emailAddresses)
        {
            var addresses = (emailAddresses ?? Enumerable.Empty<string>()).ToArray();
            return addresses.Length > 0 && addresses.All(_matcher.IsMatched);
        }
    }

    /// <summary>Prepares texts for e-mail bodies and attached text files.</summary>
    public static class MessageBodyFormatter
    {
        /// <summary>SMTP allows at most 998 characters per line (RFC 5322).</summary>
        private const int MaxLineLength = 998;

        /// <summary>
        /// Denormalizes the line breaks and breaks lines longer than SMTP allows (at the last
        /// space or tag end before the limit), which mail servers would otherwise cut.
        /// </summary>
        public static string FormatBodyToAvoidKnownBugs(string body)
        {
            if (string.IsNullOrEmpty(body))
            {
                return body;
            }

            var lines = Denormalize(body).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var result = new StringBuilder();
            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    result.Append("\r\n");
                }

                var line = lines[i];
                while (line.Length > MaxLineLength)
                {
                    var cut = line.LastIndexOfAny(new[] { ' ', '>' }, MaxLineLength - 1) + 1;
                    if (cut <= 0)
                    {
                        cut = MaxLineLength;
                    }

                    result.Append(line, 0, cut).Append("\r\n");
                    line = line.Substring(cut);
                }

                result.Append(line);
            }

            return result.ToString();
        }

        /// <summary>Turns every line break (LF, CR or CRLF) into CRLF.</summary>
        public static string Denormalize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
        }
    }
}
