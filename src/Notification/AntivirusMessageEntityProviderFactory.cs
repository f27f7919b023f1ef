/*
 * Builds the entity value provider used to fill notification templates for an antivirus scan
 * context. The environment values are layered under the message values.
 */
using System;
using Enterprise.Common.Localizing;
using Enterprise.Notifications;
using Enterprise.Notifications.Providers;
using InterceptorContext;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class AntivirusMessageEntityProviderFactory<TMessage, TScanContext> : AntivirusUpdateStatusAware,
        IAntivirusMessageEntityValueProviderFactory<TMessage, TScanContext>
        where TScanContext : IAntivirusMessageScanContext<TMessage>
        where TMessage : class, IMessage
    {
        private readonly IResourceProvider _resourceProvider;
        private readonly IFormatProvider _regionalSettingsCulture;

        /// <summary>
        /// The culture is passed to the message provider and is not applied to the environment
        /// values.
        /// </summary>
        public AntivirusMessageEntityProviderFactory(
            IResourceProvider resourceProvider,
            IFormatProvider regionalSettingsCulture)
        {
            _resourceProvider = resourceProvider;
            _regionalSettingsCulture = regionalSettingsCulture;
        }

        /// <summary>
        /// Builds a new provider chain on every call: an empty provider, then the issue-date
        /// provider, then the message provider on top. UpdateStatusSubset comes from the inherited
        /// settable property and must be assigned before this method is called.
        /// </summary>
        public IEntityValueProvider CreateValueProvider(TScanContext context)
        {
            var baseValueProvider = new AntivirusEnvironmentEntityProvider(new EmptyEntitiesProvider(),
                UpdateStatusSubset, _resourceProvider);
          
            return new AntivirusMessageEntityProvider<TMessage, TScanContext>(baseValueProvider, context, _resourceProvider, _regionalSettingsCulture);
        }
    }
}
