/*
 * Builds a fresh stack of entity value providers for each VSAPI scan context, for use in
 * notification templates. The stack starts from an empty provider and adds environment values that
 * depend on the update status subset. It then adds generic antivirus message values formatted with
 * the regional culture, and puts the VSAPI-specific values on top. The inherited
 * UpdateStatusSubset must be assigned before CreateValueProvider is called.
 */
using InterceptorContext;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Notifications;
using Enterprise.Notifications.Providers;
using System;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class AntivirusVsapiMessageEntityProviderFactory : AntivirusUpdateStatusAware, IAntivirusMessageEntityValueProviderFactory<IVsapiMessage, IVsapiMessageScanContext>
    {
        private readonly IResourceProvider _resourceProvider;
        private readonly IFormatProvider _regionalSettingsCulture;

        public AntivirusVsapiMessageEntityProviderFactory(IResourceProvider resourceProvider, IFormatProvider regionalSettingsCulture)
        {
            _resourceProvider = resourceProvider;
            _regionalSettingsCulture = regionalSettingsCulture;
        }

        #region IAntivirusMessageEntityValueProviderFactory<IVsapiMessage,IVsapiMessageScanContext> Members


        public IEntityValueProvider CreateValueProvider(IVsapiMessageScanContext context)
        {
            // This fails when UpdateStatusSubset has not been set yet, which stops the environment
            // provider from being built without update status data.
            Guard.EnsureNotNull(UpdateStatusSubset, "UpdateStatusSubset");

            // The environment values are wrapped by the message values, which are wrapped by the
            // VSAPI values. No provider instance is reused between contexts.
            return new AntivirusVsapiMessageEntityProvider(new AntivirusMessageEntityProvider<IVsapiMessage, IVsapiMessageScanContext>(new AntivirusEnvironmentEntityProvider(new EmptyEntitiesProvider(), UpdateStatusSubset, _resourceProvider), context, _resourceProvider, _regionalSettingsCulture), context, _resourceProvider);
        }

        #endregion
    }
}
