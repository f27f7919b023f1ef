// Stand-in for the namespace BusinessRules.Scanning.Keywords of the maker's shared pipeline library (keyword scanning).
using System;
using System.Collections.Generic;

namespace BusinessRules.Scanning.Keywords
{
    /// <summary>Searches a message for keywords (a service).</summary>
    public interface IKeywordsScanner
    {
        KeywordsScanResult Scan(MessageToScan message, string[] keywords, KeywordsScanSettings settings);
    }

    /// <summary>Settings of a keyword scan.</summary>
    public class KeywordsScanSettings
    {
        /// <summary>How long a scan of one message may take.</summary>
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>What the keyword scanner searches: the subject and the bodies kept in the object store.</summary>
    public sealed class MessageToScan
    {
        public MessageToScan(string subject, BodyPart[] bodyParts)
        {
            Subject = subject;
            BodyParts = bodyParts ?? new BodyPart[0];
        }

        public string Subject { get; }

        public IReadOnlyList<BodyPart> BodyParts { get; }
    }

    /// <summary>A body of the message kept in the object store, with its text format.</summary>
    public sealed class BodyPart
    {
        public BodyPart(Guid objectStoreId, EmailTextFormat format)
        {
            ObjectStoreId = objectStoreId;
            Format = format;
        }

        public Guid ObjectStoreId { get; }

        public EmailTextFormat Format { get; }
    }

    public enum EmailTextFormat
    {
        PlainText,
        Rtf,
        Html
    }

    /// <summary>The outcome of a keyword scan: one result per keyword, and whether the whole scan timed out.</summary>
    public sealed class KeywordsScanResult
    {
        public KeywordsScanResult(IEnumerable<KeywordScanResult> resultsPerKeyword, bool isTimeout)
        {
            ResultsPerKeyword = resultsPerKeyword ?? new KeywordScanResult[0];
            IsTimeout = isTimeout;
        }

        public IEnumerable<KeywordScanResult> ResultsPerKeyword { get; }

        public bool IsTimeout { get; }
    }

    /// <summary>The outcome for one keyword: its verdict and the texts where it was found.</summary>
    public sealed class KeywordScanResult
    {
        public KeywordScanResult(string keyword, KeywordsScanVerdict verdict, IEnumerable<string> detects)
        {
            Keyword = keyword;
            Verdict = verdict;
            Detects = detects ?? new string[0];
        }

        public string Keyword { get; }

        public KeywordsScanVerdict Verdict { get; }

        public IEnumerable<string> Detects { get; }
    }

    public enum KeywordsScanVerdict
    {
        /// <summary>The keyword was not found.</summary>
        Clean,
        /// <summary>The keyword was found.</summary>
        Infected,
        Timeout
    }
}
