// Stand-in for the keyword scanner service of the namespace BusinessRules.Scanning.Keywords.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.ObjectStore;

namespace BusinessRules.Scanning.Keywords
{
    /// <summary>
    /// Searches the subject and the bodies kept in the object store for each keyword, ignoring case;
    /// HTML and RTF bodies are reduced to their text first. A detect is the text as found.
    /// </summary>
    public sealed class KeywordsScanner : IKeywordsScanner
    {
        private readonly IObjectStore _store;

        public KeywordsScanner(IObjectStore store)
        {
            _store = store;
        }

        public KeywordsScanResult Scan(MessageToScan message, string[] keywords, KeywordsScanSettings settings)
        {
            var stopwatch = Stopwatch.StartNew();
            var timeout = settings?.Timeout ?? TimeSpan.Zero;
            var texts = new[] { message.Subject ?? string.Empty }.Concat(message.BodyParts.Select(ReadText)).ToArray();

            var results = new List<KeywordScanResult>();
            var isTimeout = false;
            foreach (var keyword in (keywords ?? new string[0]).Where(keyword => !string.IsNullOrEmpty(keyword)))
            {
                if (timeout > TimeSpan.Zero && stopwatch.Elapsed > timeout)
                {
                    isTimeout = true;
                    results.Add(new KeywordScanResult(keyword, KeywordsScanVerdict.Timeout, null));
                    continue;
                }

                var detects = texts.SelectMany(text => Find(text, keyword)).Distinct().ToArray();
                results.Add(new KeywordScanResult(keyword, detects.Any() ? KeywordsScanVerdict.Infected : KeywordsScanVerdict.Clean, detects));
            }

            return new KeywordsScanResult(results, isTimeout);
        }

        private static IEnumerable<string> Find(string text, string keyword)
        {
            var index = text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase);
            while (index >= 0)
            {
                yield return text.Substring(index, keyword.Length);
                index = text.IndexOf(keyword, index + keyword.Length, StringComparison.OrdinalIgnoreCase);
            }
        }

        private string ReadText(BodyPart bodyPart)
        {
            string text;
            using (var storeObject = _store.OpenObject(bodyPart.ObjectStoreId))
            {
                var stream = storeObject.Stream;
                stream.Position = 0;
                using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true))
                {
                    text = reader.ReadToEnd();
                }

                stream.Position = 0;
            }

            switch (bodyPart.Format)
            {
                case EmailTextFormat.Html:
                    return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
                case EmailTextFormat.Rtf:
                    return Regex.Replace(text, @"\\[a-z]+-?\d* ?|[{}]", string.Empty, RegexOptions.IgnoreCase);
                default:
                    return text;
            }
        }
    }
}
