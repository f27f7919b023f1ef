/*
 * Keeps the stored VSAPI version setting in step with licensing and the antivirus update issue
 * date. The version is recomputed on request and on each licensing status change. A non-functional
 * license forces version 1. Otherwise the value comes from VersionCalculator applied to the stored
 * update issue date.
 */
using System;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common;
using Enterprise.Common.Licensing;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Licensing.LicensingStatus;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.VersionProcessor
{
	public sealed class LicensingAwareVsapiVersionUpdater : IVsapiVersionUpdater
	{
		private readonly IConfigurationManager _configurationManager;

		private readonly Func<ILicensingStatusProvider> _getLicensingProvider;

		public LicensingAwareVsapiVersionUpdater(IConfigurationManager configurationManager, [NotNull] ILicensingStatusChangedEventProvider licensingStatusChangedEventProvider, [NotNull] Func<ILicensingStatusProvider> getLicensingStatusProvider)
		{
			// The handler is never removed, so the event provider keeps this instance reachable
			// for as long as the provider lives.
			licensingStatusChangedEventProvider.LicensingStatusChanged += UpdateVsapiVersion;
			_configurationManager = configurationManager;
			// The factory is resolved on every calculation rather than once, so the current
			// licensing status provider is used each time.
			_getLicensingProvider = getLicensingStatusProvider.ToNotNullResultGuarded();
		}

		public void UpdateVsapiVersion()
		{
			IVsapiVersionSettings vsapiVersionSettings = ((IConfigurationLoader)_configurationManager).Load<IVsapiVersionSettings>();
			uint version = CalculateAntivirusVersion();
			// Saving only on a change avoids rewriting configuration when licensing or update runs
			// leave the version unchanged.
			if (vsapiVersionSettings.Version != version)
			{
				vsapiVersionSettings.Version = version;
				_configurationManager.Save(vsapiVersionSettings);
			}
		}

		private uint CalculateAntivirusVersion()
		{
			ILicensingStatusProvider licensingStatusProvider = _getLicensingProvider.Invoke();
			if (!licensingStatusProvider.GetLicensingStatusInfo().IsFunctional)
			{
				return 1u;
			}
			return VersionCalculator.CalculateVersion(((IConfigurationLoader)_configurationManager).Load<IAntivirusUpdateStatusSubset>().IssueDate);
		}
	}
}
