using System.Collections.Generic;
using InterceptorContext;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// The start's own settings (section "IAntivirusStartSettings" of the settings file): where the
    /// run writes its files, who this server is and the names and actions the host decides.
    /// </summary>
    public interface IAntivirusStartSettings
    {
        /// <summary>Folder for the logs, notifications, backup and the processed messages (relative to the current folder).</summary>
        string OutputFolder { get; set; }

        /// <summary>The name of this Exchange server, as statistics and notifications show it.</summary>
        string ServerName { get; set; }

        /// <summary>The domains of the organization; other addresses are external.</summary>
        IList<string> AcceptedDomains { get; set; }

        /// <summary>The header that carries the anti-virus status of a message.</summary>
        string InterceptorStatusHeaderName { get; set; }

        /// <summary>The header that carries the attachment filtering status of a message.</summary>
        string AttachmentFilteringStatusHeaderName { get; set; }

        /// <summary>The header that carries the bulk filtering status of a message.</summary>
        string BulkMessagesFilteringStatusHeaderName { get; set; }

        /// <summary>The header the product's own notifications carry; messages with it are not processed.</summary>
        string SignatureHeaderName { get; set; }

        /// <summary>The action for a message whose content could not be put into the object store.</summary>
        FilterAction FallbackAction { get; set; }

        /// <summary>The action for a message the engine failed to scan (None: no action).</summary>
        FilterAction ErrorFilterAction { get; set; }

        /// <summary>The action for a message whose scan timed out (None: no action).</summary>
        FilterAction TimeoutFilterAction { get; set; }

        /// <summary>How long one scan may take, in seconds.</summary>
        int ScanTimeoutSeconds { get; set; }

        /// <summary>When set, a message already stamped with the current bases version is not scanned again.</summary>
        bool SkipRepeatedScanning { get; set; }
    }
}
