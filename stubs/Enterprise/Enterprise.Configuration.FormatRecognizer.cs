// Stand-in for the namespace Enterprise.Configuration.FormatRecognizer of an outside library (file formats the engine recognizes).
using System.Collections.Generic;

namespace Enterprise.Configuration.FormatRecognizer
{
    /// <summary>File formats the engine recognizes by content; the values are the format ids of the filtering rules.</summary>
    public enum RecognizerFormat : uint
    {
        Unknown = 0,

        // Archives
        Zip = 1,
        Rar = 2,
        SevenZip = 3,
        Gzip = 4,
        Cab = 5,
        Tar = 6,

        // Executables with an MZ header
        Exe = 20,
        Dll = 21,

        // Other executables
        Elf = 30,
        MachO = 31,
        JavaClass = 32,

        // Documents
        Pdf = 40,
        Rtf = 41,
        MsOffice = 42,
        OfficeOpenXml = 43
    }

    /// <summary>Groups of recognized formats.</summary>
    public static class RecognizedFormatsHierarchyProvider
    {
        public static readonly IReadOnlySet<RecognizerFormat> ArchiveFormats = new HashSet<RecognizerFormat>
        {
            RecognizerFormat.Zip, RecognizerFormat.Rar, RecognizerFormat.SevenZip, RecognizerFormat.Gzip, RecognizerFormat.Cab, RecognizerFormat.Tar
        };

        public static readonly IReadOnlySet<RecognizerFormat> MzExecutableFormats = new HashSet<RecognizerFormat>
        {
            RecognizerFormat.Exe, RecognizerFormat.Dll
        };

        public static readonly IReadOnlySet<RecognizerFormat> NonMzExecutableFormats = new HashSet<RecognizerFormat>
        {
            RecognizerFormat.Elf, RecognizerFormat.MachO, RecognizerFormat.JavaClass
        };
    }
}
