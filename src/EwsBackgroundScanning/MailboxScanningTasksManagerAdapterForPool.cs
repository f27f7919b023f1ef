/*
 * Exposes IMailboxScanningTasksManager on top of a pool of such managers, routing every call
 * through the base class's Execute with one fixed timeout. Each value-returning method also gives
 * Execute a default value: Guid.Empty for the two task-adding methods, and a report flagged
 * CanNotBeScanned for GetTaskReport. RemoveTask and Cancel use the overload without a default.
 */
using System;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class MailboxScanningTasksManagerAdapterForPool :
		TolerantToShutdownObjectsPoolAdapterBase<IMailboxScanningTasksManager>, IMailboxScanningTasksManager
	{
		public MailboxScanningTasksManagerAdapterForPool(IObjectsPool<IMailboxScanningTasksManager> objectsPool,
			IOutprocControllerStateProvider outprocControllerStateProvider, ISupportInformationLogger supportInformationLogger, TimeSpan scanTimeout)
			: base(objectsPool, outprocControllerStateProvider, supportInformationLogger)
		{
			// This single timeout applies to every operation, not only to scans.
			_scanTimeout = scanTimeout;
		}

		#region IMailboxScanningTasksManager members

		public Guid AddMailboxScanningTask(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters)
		{
			return Execute(adaptee => adaptee.AddMailboxScanningTask(mailbox, scanParameters), _scanTimeout, Guid.Empty);
		}

		public Guid AddPublicFolderScanningTask(PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters)
		{
			return Execute(adaptee => adaptee.AddPublicFolderScanningTask(publicFolder, scanParameters), _scanTimeout, Guid.Empty);
		}

		public void RemoveTask(Guid taskId)
		{
			Execute(adaptee => adaptee.RemoveTask(taskId), _scanTimeout);
		}

		public void Cancel(Guid taskId)
		{
			Execute(adaptee => adaptee.Cancel(taskId), _scanTimeout);
		}

		public EwsMessagesScanningReport GetTaskReport(Guid taskId)
		{
			// A new default report is allocated on each call, so no instance is shared between
			// callers.
			return Execute(adaptee => adaptee.GetTaskReport(taskId), _scanTimeout, new EwsMessagesScanningReport() { CanNotBeScanned = true });
		}

		#endregion

		#region Fields

		private readonly TimeSpan _scanTimeout;
		#endregion
	}
}
