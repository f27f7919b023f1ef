/*
 * Pairs the public folders available for scanning with the folders that were skipped.
 */
using System.Collections.Generic;
using System.Linq;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  public sealed class PublicFoldersSet
  {
    public static readonly PublicFoldersSet EmptySet =
      new PublicFoldersSet(Enumerable.Empty<PublicFolderDescriptor>(), Enumerable.Empty<SkippedPublicFolderDescriptor>());

    /// <summary>
    /// Stores the sequences as given without copying them, so a deferred query passed in runs again
    /// each time a property is enumerated.
    /// </summary>
    public PublicFoldersSet(IEnumerable<PublicFolderDescriptor> availableForScanningFolders, IEnumerable<SkippedPublicFolderDescriptor> skippedPublicFolders)
    {
      AvailableForScanningFolders = availableForScanningFolders;
      SkippedPublicFolders = skippedPublicFolders;
    }

    public IEnumerable<PublicFolderDescriptor> AvailableForScanningFolders { get; private set; }
    public IEnumerable<SkippedPublicFolderDescriptor> SkippedPublicFolders { get; private set; }
  }
}
