// Stand-in for the namespace Enterprise.Common.Helpers of the maker's general utility library: the resource helper the EWS scanning code uses.
using System.IO;
using System.Text;

namespace Enterprise.Common.Helpers
{
    /// <summary>Reads embedded resources.</summary>
    public static class EmbeddedResourcesHelper
    {
        /// <summary>The text of a resource held as bytes (UTF-8, or the encoding its byte-order mark names).</summary>
        public static string GetResourceString(byte[] resource)
        {
            using (var reader = new StreamReader(new MemoryStream(resource), Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
