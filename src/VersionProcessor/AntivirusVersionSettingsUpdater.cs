/*
 * Wraps an antivirus updater task so every run is followed by recomputing the stored VSAPI
 * version. Progress and abort requests pass straight to the wrapped updater. Execute and TryAbort
 * cast that updater to ITask, so it must implement ITask.
 */
using Enterprise.Scheduling;
using Enterprise.Scheduling.Remote;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.VersionProcessor
{
	public sealed class AntivirusVersionSettingsUpdater : IProgressReporter, ITask
	{
		private readonly IProgressReporter _antivirusUpdater;

		private readonly IVsapiVersionUpdater _vsapiVersionUpdater;

		public AntivirusVersionSettingsUpdater(IProgressReporter antivirusUpdater, IVsapiVersionUpdater vsapiVersionUpdater)
		{
			_antivirusUpdater = antivirusUpdater;
			_vsapiVersionUpdater = vsapiVersionUpdater;
		}

		public object ReportProgress()
		{
			return _antivirusUpdater.ReportProgress();
		}

		public void Execute([NotNull] Enterprise.Common.Scheduling.TaskStartReason taskStartReason)
		{
			((ITask)_antivirusUpdater).Execute(taskStartReason);
			// Runs only if the wrapped Execute returns normally; an exception there skips the
			// version update.
			_vsapiVersionUpdater.UpdateVsapiVersion();
		}

		public void TryAbort()
		{
			((ITask)_antivirusUpdater).TryAbort();
		}
	}
}
