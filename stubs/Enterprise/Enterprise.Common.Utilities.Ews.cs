// Stand-in for the namespace Enterprise.Common.Utilities of the maker's general utility library: the temporary file the EWS scanning code uses.
using System;
using System.IO;

namespace Enterprise.Common.Utilities
{
    /// <summary>An empty temporary file made on creation and deleted on Dispose.</summary>
    public sealed class TempFileHolder : IDisposable
    {
        public TempFileHolder()
        {
            Filename = Path.GetTempFileName();
        }

        /// <summary>Full path of the file.</summary>
        public string Filename { get; }

        /// <summary>Opens the file for reading (others may still write it).</summary>
        public Stream OpenStream()
        {
            return new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        public void Dispose()
        {
            try
            {
                File.Delete(Filename);
            }
            catch (IOException)
            {
                // A file still held open elsewhere is left for the system's temporary-file cleanup.
            }
        }
    }
}
