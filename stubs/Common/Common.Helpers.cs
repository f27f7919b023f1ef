// Stand-in for the namespace Common.Helpers of the product's common library (network set-up helpers).
using System.Net;

namespace Common.Helpers
{
    /// <summary>Process-wide settings of outgoing HTTP connections (used before EWS requests).</summary>
    public static class ServicePointManagerHelper
    {
        /// <summary>Turns TLS 1.2 on for outgoing connections when asked; the other protocols are left as they are.</summary>
        public static void ConfigureServicePointManager(bool enableTls12)
        {
            if (!enableTls12)
            {
                return;
            }

#pragma warning disable SYSLIB0014 // ServicePointManager is what the EWS client library reads.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0014
        }
    }
}
