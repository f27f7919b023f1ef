/*
 * Read-only configuration storage that exposes the current scannable public folder paths as an
 * IOnDemandMailboxScanningPublicFolderPaths subset. Each Load queries the folder provider again
 * and builds a fresh subset through the object creator. The subset holds the full names of
 * available folders only. Save and Delete throw NotSupportedException.
 */
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common.Collections;
using Enterprise.Configuration;
using Enterprise.Configuration.Storage;
using System;
using System.Linq;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  public sealed class OnDemandMailboxScanningPublicFolderPathsSubsetStorage : ISubsetStorage
  {
    public OnDemandMailboxScanningPublicFolderPathsSubsetStorage(IPublicFolderListProvider publicFolderListProvider, IObjectCreator objectCreator)
    {
      _publicFolderListProvider = publicFolderListProvider;
      _objectCreator = objectCreator;
    }

    public Type SettingsType
    {
      get { return typeof (IOnDemandMailboxScanningPublicFolderPaths); }
    }

    public SubsetLoadingResult Load()
    {
      return new SubsetLoadingResult(CreateSubset());
    }

    public void Save(object settings)
    {
      throw new NotSupportedException();
    }

    public void Delete()
    {
      throw new NotSupportedException();
    }

    private IOnDemandMailboxScanningPublicFolderPaths CreateSubset()
    {
      var subset = _objectCreator.CreateObject<IOnDemandMailboxScanningPublicFolderPaths>();

      // Skipped folders are dropped here without logging, unlike the background task, which logs
      // each one.
      subset.PublicFolderPaths.AddRange(_publicFolderListProvider.GetPublicFolders().AvailableForScanningFolders.Select(publicFolder => publicFolder.FullFolderName));

      return subset;
    }

    private readonly IPublicFolderListProvider _publicFolderListProvider;
    private readonly IObjectCreator _objectCreator;
  }
}
