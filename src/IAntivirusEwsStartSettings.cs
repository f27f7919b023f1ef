using System.Collections.Generic;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// The host's settings of EWS scanning (section "IAntivirusEwsStartSettings" of the settings file): where EWS is
    /// and how the scanner calls it.
    /// </summary>
    public interface IAntivirusEwsStartSettings
    {
        /// <summary>The EWS addresses of the organization's Exchange servers; a local one is used, else the configured one.</summary>
        IList<string> EwsServiceAddresses { get; set; }

        /// <summary>How long one EWS request may take, in seconds.</summary>
        int EwsTimeoutSeconds { get; set; }

        /// <summary>How often a failed EWS request is tried again, and the pause before each try, in seconds.</summary>
        int EwsRetriesCount { get; set; }

        int EwsRetryDelaySeconds { get; set; }

        /// <summary>How many messages of one mailbox or public folder are scanned at once.</summary>
        int EwsScanningThreadsCount { get; set; }

        /// <summary>How long a call to the pooled tasks manager may take before its fallback answer is used, in seconds.</summary>
        int TasksManagerCallTimeoutSeconds { get; set; }
    }
}
