/*
 * Fills in full path names for a mailbox's folders by walking each folder's parent chain up to a
 * given root. Calculate indexes every descriptor by unique id, adds the root to that index, then
 * for each folder repeatedly looks up its parent and prepends the parent's display name. The walk
 * stops once the root has been reached. When a parent id is absent from the index, it logs the
 * error with a dump of every known folder and leaves that folder's path partly built.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.Folders
{
	internal sealed class FullFolderNameCalculator
	{
		public FullFolderNameCalculator(IComponentLogger componentLogger)
		{
			_componentLogger = componentLogger;
		}

		public void Calculate(FolderDescriptor[] allFolders, FolderDescriptor rootFolder) 
		{
			// ToDictionary throws if two descriptors share a unique id.
			var folders = allFolders.ToDictionary(folder => folder.EwsFolder.UniqueId);
			// The root is added or overwritten here so that the walk can find it, even when
			// allFolders does not contain it.
			folders[rootFolder.EwsFolder.UniqueId] = rootFolder;
			allFolders.ForEach(folder => ProcessFolder(rootFolder, folder, folders));
		}
		private void ProcessFolder(FolderDescriptor rootFolder, FolderDescriptor folder, IDictionary<string, FolderDescriptor> allFolders)
		{
			var parentFolder = folder;
			// The root's own name is prepended before the loop ends. Example: Inbox under root Top
			// yields "\Top\Inbox". A folder that is itself the root keeps just its own name.
			while (parentFolder.EwsFolder.UniqueId != rootFolder.EwsFolder.UniqueId)
			{
				var folderForErrorLog = parentFolder;
				var parentId = parentFolder.EwsFolder.ParentUniqueId;
				if (!allFolders.TryGetValue(parentId, out parentFolder))
				{
					LogParentFolderNotFoundError(allFolders.Values, $"Parent id={parentId} not found for folder id={folderForErrorLog.EwsFolder.Id} " );
					return;
				}
				folder.AppendParentDirectoryName(parentFolder.EwsFolder.DisplayName);
			}
		}

		private void LogParentFolderNotFoundError(IEnumerable<FolderDescriptor> allFolders, string errorMessage)
		{
			_componentLogger.WriteInformation($"Folder names calculation failed. {errorMessage}");
			_componentLogger.WriteInformation("Mailbox folders structure:");
			allFolders.ForEach(folder => _componentLogger.WriteInformation(GetEwsFolderString(folder.EwsFolder)));
		}

		private static string GetEwsFolderString(IEwsFolder folder)
		{
			return $"folder info:{Environment.NewLine}\tname {folder.DisplayName + Environment.NewLine} \tid {folder.UniqueId + Environment.NewLine} \tparentId: {folder.ParentUniqueId + Environment.NewLine}";
		}

		private readonly IComponentLogger _componentLogger;
	}
}
