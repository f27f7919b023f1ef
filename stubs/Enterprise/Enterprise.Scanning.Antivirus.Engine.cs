// Stand-in for the anti-virus engine service of the namespace Enterprise.Scanning.Antivirus (finds the EICAR test string, applies content filtering rules).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Configuration.FormatRecognizer;
using Enterprise.ObjectStore;
using MimeKit;

namespace Enterprise.Scanning.Antivirus
{
    /// <summary>
    /// A small engine over the object store. A MIME message is walked part by part (attached messages
    /// and zip archives are entered too); anything else is one file. Objects are named by their file
    /// names joined with "//" below the name of the scanned object ("a.zip//b.exe"); a part without a
    /// file name is named "body.txt", "body.html", "part.bin" and so on. The EICAR test string is a
    /// threat that cannot be cured, so in both cleaning modes the object holding it is deleted. The
    /// cleaned copy is the scanned content without the deleted objects.
    /// </summary>
    public sealed class ProductAntivirusScanner : IProductAntivirusScanner
    {
        /// <summary>The name the engine gives the EICAR test string.</summary>
        public const string EicarThreatName = "EICAR-Test-File";

        /// <summary>The 68-byte anti-virus test file string, put together here so this file is not itself a test file.</summary>
        public static readonly string EicarTestString =
            "X5O!P%@AP[4\\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-" + "TEST-FILE!$H+H*";

        private static readonly byte[] EicarBytes = Encoding.ASCII.GetBytes(EicarTestString);

        private readonly IObjectStore _store;

        public ProductAntivirusScanner(IObjectStore store)
        {
            _store = store;
        }

        public AntivirusScannerResult Scan(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor, Guid modifiedCopy)
        {
            var original = ReadObject(scanObjectDescriptor.ObjectId);
            var run = new ScanRun(scanningParameters, contentFilteringParameters);
            var cleaned = run.ScanObject(original, scanObjectDescriptor.ObjectName) ?? original;

            using (var copy = _store.OpenObject(modifiedCopy))
            {
                copy.Stream.SetLength(0);
                copy.Stream.Write(cleaned, 0, cleaned.Length);
                copy.Stream.Position = 0;
            }

            return new AntivirusScannerResult(run.Infos);
        }

        public AntivirusScannerResult ScanWithoutCopy(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor)
        {
            var run = new ScanRun(scanningParameters, contentFilteringParameters);
            run.ScanObject(ReadObject(scanObjectDescriptor.ObjectId), scanObjectDescriptor.ObjectName);
            return new AntivirusScannerResult(run.Infos);
        }

        private byte[] ReadObject(Guid id)
        {
            using (var storeObject = _store.OpenObject(id))
            using (var buffer = new MemoryStream())
            {
                storeObject.Stream.Position = 0;
                storeObject.Stream.CopyTo(buffer);
                storeObject.Stream.Position = 0;
                return buffer.ToArray();
            }
        }

        /// <summary>One scan: its parameters, its clock and the records found so far.</summary>
        private sealed class ScanRun
        {
            private static readonly AntivirusExclusionChecker MaskChecker = new AntivirusExclusionChecker(null);

            private static readonly HashSet<string> MessageHeaders = new HashSet<string>(
                new[] { "From", "To", "Subject", "Date", "Message-ID", "MIME-Version", "Content-Type", "Received", "Return-Path" },
                StringComparer.OrdinalIgnoreCase);

            private readonly AntivirusScanningParameters _parameters;
            private readonly ContentFilteringPerRuleParameters[] _rules;
            private bool _timedOut;

            public ScanRun(AntivirusScanningParameters parameters, ContentFilteringParameters contentFilteringParameters)
            {
                _parameters = parameters;
                _rules = contentFilteringParameters?.PerRuleParameters ?? new ContentFilteringPerRuleParameters[0];
            }

            /// <summary>Objects with something to report (threat, rule detect or exclusion, error, timeout).</summary>
            public List<ObjectProcessingInfo> Infos { get; } = new List<ObjectProcessingInfo>();

            /// <summary>Scans the object; returns the cleaned content, or null when nothing changed.</summary>
            public byte[] ScanObject(byte[] content, string name)
            {
                var message = TryLoadMessage(content);
                if (message != null)
                {
                    return ScanMessage(message, name, 0) ? Serialize(message) : null;
                }

                var outcome = ScanFile(content, name, name, 0, !string.IsNullOrEmpty(name));
                return outcome.Deleted ? new byte[0] : outcome.Replacement;
            }

            private bool ScanMessage(MimeMessage message, string prefix, int depth)
            {
                if (message.Body == null)
                {
                    return false;
                }

                return ScanEntity(message.Body, null, message, prefix, depth, new Dictionary<string, int>());
            }

            /// <summary>Scans one MIME entity; returns true when the message changed.</summary>
            private bool ScanEntity(MimeEntity entity, Multipart parent, MimeMessage owner, string prefix, int depth, Dictionary<string, int> unnamedCounts)
            {
                switch (entity)
                {
                    case Multipart multipart:
                        var changed = false;
                        foreach (var child in multipart.ToArray())
                        {
                            changed |= ScanEntity(child, multipart, owner, prefix, depth, unnamedCounts);
                        }

                        return changed;

                    case MessagePart messagePart:
                        var messageName = messagePart.ContentDisposition?.FileName ?? NameUnnamed("message", ".eml", unnamedCounts);
                        return messagePart.Message != null && CanEnter(depth + 2)
                               && ScanMessage(messagePart.Message, Join(prefix, messageName), depth + 1);

                    case MimePart part:
                        var isFile = !string.IsNullOrEmpty(part.FileName) || part.IsAttachment;
                        var leafName = !string.IsNullOrEmpty(part.FileName)
                            ? part.FileName
                            : NameUnnamed(part.ContentType.MediaType.Equals("text", StringComparison.OrdinalIgnoreCase) ? "body" : "part", GetExtension(part), unnamedCounts);
                        var outcome = ScanFile(Decode(part), Join(prefix, leafName), leafName, depth + 1, isFile);
                        if (outcome.Deleted)
                        {
                            if (parent != null)
                            {
                                parent.Remove(part);
                            }
                            else
                            {
                                owner.Body = new TextPart("plain") { Text = string.Empty };
                            }

                            return true;
                        }

                        if (outcome.Replacement != null)
                        {
                            part.Content = new MimeContent(new MemoryStream(outcome.Replacement));
                            return true;
                        }

                        return false;

                    default:
                        return false;
                }
            }

            /// <summary>
            /// Scans one file: exclusion masks, timeout, the EICAR string, the content filtering rules
            /// (files only, not message bodies), then the entries of a zip archive.
            /// </summary>
            private FileOutcome ScanFile(byte[] data, string objectName, string leafName, int depth, bool isFile)
            {
                if (_timedOut || (isFile && MaskChecker.IsItemExcluded(leafName, _parameters.FileMasksToExclude)))
                {
                    return FileOutcome.Unchanged;
                }

                var info = new ObjectProcessingInfo(objectName);
                if (_parameters.Timeout > TimeSpan.Zero && _parameters.Elapsed > _parameters.Timeout)
                {
                    _timedOut = true;
                    info.IsTimedOut = true;
                    Infos.Add(info);
                    return FileOutcome.Unchanged;
                }

                try
                {
                    var format = Recognize(data);
                    var delete = false;
                    if (Contains(data, EicarBytes))
                    {
                        // The test file cannot be cured: CleanOrDelete deletes it, as Delete does.
                        info.Threats = new[] { new ThreatInfo(EicarThreatName) };
                        delete = true;
                    }

                    if (isFile)
                    {
                        delete |= ApplyRules(info, data, leafName, format);
                    }

                    if (info.Threats.Any() || info.ContentFilteringPerRuleDetects.Any() || info.ContentFilteringPerRuleExclusions.Any())
                    {
                        info.IsDeleted = delete;
                        Infos.Add(info);
                    }

                    if (delete)
                    {
                        return FileOutcome.Delete;
                    }

                    return format == RecognizerFormat.Zip && !_parameters.ExcludeArchivedObjects && CanEnter(depth + 1)
                        ? new FileOutcome(false, ScanZip(data, objectName, depth))
                        : FileOutcome.Unchanged;
                }
                catch (Exception exception) when (!exception.IsCriticalException())
                {
                    info.IsErrorOccurred = true;
                    Infos.Add(info);
                    return FileOutcome.Unchanged;
                }
            }

            /// <summary>Fills the rule detects and exclusions of the object; true when a matching rule deletes it.</summary>
            private bool ApplyRules(ObjectProcessingInfo info, byte[] data, string leafName, RecognizerFormat format)
            {
                var detects = new List<ContentFilteringPerRuleDetectInfo>();
                var exclusions = new List<ContentFilteringPerRuleExclusionInfo>();
                var delete = false;
                foreach (var rule in _rules)
                {
                    var formatKnown = format != RecognizerFormat.Unknown;
                    if (MaskChecker.IsItemExcluded(leafName, rule.ExcludedFileMasks)
                        || (formatKnown && (rule.ExcludedFormatIds?.Contains((uint)format) ?? false)))
                    {
                        exclusions.Add(new ContentFilteringPerRuleExclusionInfo(rule.RuleId));
                        continue;
                    }

                    var detect = new ContentFilteringPerRuleDetectInfo(rule.RuleId)
                    {
                        IsDetectedByMask = MaskChecker.IsItemExcluded(leafName, rule.FileMasks),
                        IsDetectedByFormat = formatKnown && (rule.FormatIds?.Contains((uint)format) ?? false),
                        IsDetectedAsDocumentWithMacros = rule.IsFilteringByDocumentsWithMacrosEnabled && HasMacros(data, format),
                        IsDetectedAsPasswordProtected = rule.IsFilteringByPasswordProtectedEnabled && IsPasswordProtected(data, format)
                    };
                    if (detect.IsDetectedByFormat)
                    {
                        detect.TriggeredFormatId = (uint)format;
                    }

                    if (detect.IsDetectedByMask || detect.IsDetectedByFormat || detect.IsDetectedAsDocumentWithMacros || detect.IsDetectedAsPasswordProtected)
                    {
                        detects.Add(detect);
                        delete |= rule.DeleteDetectedObject;
                    }
                }

                info.ContentFilteringPerRuleDetects = detects;
                info.ContentFilteringPerRuleExclusions = exclusions;
                return delete;
            }

            /// <summary>Scans the entries of a zip archive; returns the archive without deleted entries, or null when nothing changed.</summary>
            private byte[] ScanZip(byte[] data, string objectName, int depth)
            {
                var deleted = new List<string>();
                var replaced = new Dictionary<string, byte[]>();
                try
                {
                    using (var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    {
                        foreach (var entry in archive.Entries.Where(entry => !string.IsNullOrEmpty(entry.Name) && !entry.IsEncrypted))
                        {
                            var outcome = ScanFile(ReadEntry(entry), objectName + AntivirusEngineObjectNameHelpers.SubobjectSeparator + entry.FullName, entry.Name, depth + 1, true);
                            if (outcome.Deleted)
                            {
                                deleted.Add(entry.FullName);
                            }
                            else if (outcome.Replacement != null)
                            {
                                replaced[entry.FullName] = outcome.Replacement;
                            }
                        }
                    }
                }
                catch (InvalidDataException)
                {
                    // A damaged archive is left as it is: its entries cannot be reached.
                    return null;
                }

                if (!deleted.Any() && !replaced.Any())
                {
                    return null;
                }

                using (var output = new MemoryStream())
                {
                    output.Write(data, 0, data.Length);
                    using (var archive = new ZipArchive(output, ZipArchiveMode.Update, true))
                    {
                        foreach (var name in deleted.Concat(replaced.Keys))
                        {
                            archive.GetEntry(name)?.Delete();
                        }

                        foreach (var pair in replaced)
                        {
                            using (var entryStream = archive.CreateEntry(pair.Key).Open())
                            {
                                entryStream.Write(pair.Value, 0, pair.Value.Length);
                            }
                        }
                    }

                    return output.ToArray();
                }
            }

            private bool CanEnter(int depth)
            {
                return !_parameters.UseMaximumDepth || depth <= _parameters.MaximumDepth;
            }

            private static MimeMessage TryLoadMessage(byte[] content)
            {
                var firstLine = Encoding.ASCII.GetString(content, 0, Math.Min(content.Length, 1000)).Split('\n')[0];
                if (!Regex.IsMatch(firstLine, @"^[\x21-\x39\x3B-\x7E]+:"))
                {
                    return null;
                }

                try
                {
                    var message = MimeMessage.Load(new MemoryStream(content));
                    return message.Headers.Any(header => MessageHeaders.Contains(header.Field)) ? message : null;
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            private static byte[] Serialize(MimeMessage message)
            {
                using (var output = new MemoryStream())
                {
                    message.WriteTo(output);
                    return output.ToArray();
                }
            }

            private static byte[] Decode(MimePart part)
            {
                using (var output = new MemoryStream())
                {
                    part.Content?.DecodeTo(output);
                    return output.ToArray();
                }
            }

            private static string GetExtension(MimePart part)
            {
                return MimeTypes.TryGetExtension(part.ContentType.MimeType, out var extension) ? extension : ".bin";
            }

            private static string NameUnnamed(string kind, string extension, Dictionary<string, int> counts)
            {
                counts.TryGetValue(kind, out var count);
                counts[kind] = ++count;
                return kind + (count > 1 ? count.ToString() : string.Empty) + extension;
            }

            private static string Join(string prefix, string name)
            {
                return string.IsNullOrEmpty(prefix) ? name : prefix + AntivirusEngineObjectNameHelpers.SubobjectSeparator + name;
            }
        }

        private sealed class FileOutcome
        {
            public static readonly FileOutcome Unchanged = new FileOutcome(false, null);

            public static readonly FileOutcome Delete = new FileOutcome(true, null);

            public FileOutcome(bool deleted, byte[] replacement)
            {
                Deleted = deleted;
                Replacement = replacement;
            }

            public bool Deleted { get; }

            /// <summary>The cleaned content, or null when unchanged.</summary>
            public byte[] Replacement { get; }
        }

        /// <summary>Recognizes a format by the leading bytes (RecognizerFormat values).</summary>
        private static RecognizerFormat Recognize(byte[] data)
        {
            if (StartsWith(data, 0, 0x50, 0x4B, 0x03, 0x04) || StartsWith(data, 0, 0x50, 0x4B, 0x05, 0x06))
            {
                return ZipEntryNames(data).Any(name => name.Equals("[Content_Types].xml", StringComparison.OrdinalIgnoreCase))
                    ? RecognizerFormat.OfficeOpenXml
                    : RecognizerFormat.Zip;
            }

            if (StartsWith(data, 0, 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07)) return RecognizerFormat.Rar;
            if (StartsWith(data, 0, 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C)) return RecognizerFormat.SevenZip;
            if (StartsWith(data, 0, 0x1F, 0x8B)) return RecognizerFormat.Gzip;
            if (StartsWith(data, 0, 0x4D, 0x53, 0x43, 0x46)) return RecognizerFormat.Cab;
            if (StartsWith(data, 257, 0x75, 0x73, 0x74, 0x61, 0x72)) return RecognizerFormat.Tar;
            if (StartsWith(data, 0, 0x4D, 0x5A)) return IsDll(data) ? RecognizerFormat.Dll : RecognizerFormat.Exe;
            if (StartsWith(data, 0, 0x7F, 0x45, 0x4C, 0x46)) return RecognizerFormat.Elf;
            if (StartsWith(data, 0, 0xFE, 0xED, 0xFA, 0xCE) || StartsWith(data, 0, 0xFE, 0xED, 0xFA, 0xCF)
                || StartsWith(data, 0, 0xCE, 0xFA, 0xED, 0xFE) || StartsWith(data, 0, 0xCF, 0xFA, 0xED, 0xFE)) return RecognizerFormat.MachO;
            if (StartsWith(data, 0, 0xCA, 0xFE, 0xBA, 0xBE)) return RecognizerFormat.JavaClass;
            if (StartsWith(data, 0, 0x25, 0x50, 0x44, 0x46)) return RecognizerFormat.Pdf;
            if (StartsWith(data, 0, 0x7B, 0x5C, 0x72, 0x74, 0x66)) return RecognizerFormat.Rtf;
            if (StartsWith(data, 0, 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1)) return RecognizerFormat.MsOffice;
            return RecognizerFormat.Unknown;
        }

        /// <summary>A PE file whose characteristics carry the DLL flag.</summary>
        private static bool IsDll(byte[] data)
        {
            if (data.Length < 0x40)
            {
                return false;
            }

            var peOffset = BitConverter.ToInt32(data, 0x3C);
            return peOffset > 0 && peOffset + 24 <= data.Length
                   && StartsWith(data, peOffset, 0x50, 0x45, 0x00, 0x00)
                   && (BitConverter.ToUInt16(data, peOffset + 22) & 0x2000) != 0;
        }

        /// <summary>An Office Open XML file with a VBA project, or an Office binary file with one.</summary>
        private static bool HasMacros(byte[] data, RecognizerFormat format)
        {
            switch (format)
            {
                case RecognizerFormat.OfficeOpenXml:
                    return ZipEntryNames(data).Any(name => name.EndsWith("vbaProject.bin", StringComparison.OrdinalIgnoreCase));
                case RecognizerFormat.MsOffice:
                    return Contains(data, Encoding.Unicode.GetBytes("_VBA_PROJECT"));
                default:
                    return false;
            }
        }

        /// <summary>A zip archive with an encrypted entry, or an encrypted Office file.</summary>
        private static bool IsPasswordProtected(byte[] data, RecognizerFormat format)
        {
            switch (format)
            {
                case RecognizerFormat.Zip:
                case RecognizerFormat.OfficeOpenXml:
                    return ZipEntries(data, entry => entry.IsEncrypted).Any(encrypted => encrypted);
                case RecognizerFormat.MsOffice:
                    return Contains(data, Encoding.Unicode.GetBytes("EncryptedPackage"));
                default:
                    return false;
            }
        }

        private static IEnumerable<string> ZipEntryNames(byte[] data)
        {
            return ZipEntries(data, entry => entry.FullName);
        }

        /// <summary>A value of every entry; none when the data is not a readable zip archive.</summary>
        private static IReadOnlyList<T> ZipEntries<T>(byte[] data, Func<ZipArchiveEntry, T> select)
        {
            try
            {
                using (var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    return archive.Entries.Select(select).ToArray();
                }
            }
            catch (InvalidDataException)
            {
                return new T[0];
            }
        }

        private static byte[] ReadEntry(ZipArchiveEntry entry)
        {
            using (var input = entry.Open())
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        private static bool StartsWith(byte[] data, int offset, params byte[] prefix)
        {
            return data.Length >= offset + prefix.Length && data.AsSpan(offset, prefix.Length).SequenceEqual(prefix);
        }

        private static bool Contains(byte[] data, byte[] pattern)
        {
            return data.AsSpan().IndexOf(pattern) >= 0;
        }
    }
}
