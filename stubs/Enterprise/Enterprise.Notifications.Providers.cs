// Stand-in for the namespace Enterprise.Notifications.Providers of an outside library (stacked providers of template values).
using System;
using System.Collections.Generic;
using Enterprise.Common.Localizing;

namespace Enterprise.Notifications.Providers
{
    /// <summary>Provides no values; the bottom of a provider stack.</summary>
    public sealed class EmptyEntitiesProvider : IEntityValueProvider
    {
        public IEntityDictionary GetAllEntities()
        {
            return new EntityDictionary(new Dictionary<string, string>());
        }
    }

    /// <summary>
    /// The values of a base provider with its own values laid on top: where both name the same
    /// entity, the own value wins.
    /// </summary>
    public class EntitiesProviderAggregatorWrapper : IEntityValueProvider
    {
        private readonly IEntityValueProvider _baseProvider;
        private readonly IDictionary<string, string> _entities;

        public EntitiesProviderAggregatorWrapper(IEntityValueProvider baseProvider, IDictionary<string, string> entities)
        {
            _baseProvider = baseProvider;
            _entities = new Dictionary<string, string>(entities ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
        }

        public IEntityDictionary GetAllEntities()
        {
            return new EntityDictionary(_entities, _baseProvider?.GetAllEntities());
        }
    }

    /// <summary>
    /// Adds the common information every notification may show (SERVER_NAME, the name of this
    /// computer) below the given values.
    /// </summary>
    public abstract class CommonInformationEntityProviderBase : EntitiesProviderAggregatorWrapper
    {
        private const string ServerName = "SERVER_NAME";

        protected CommonInformationEntityProviderBase(IEntityValueProvider baseProvider, IResourceProvider resourceProvider, IDictionary<string, string> entities)
            : base(new EntitiesProviderAggregatorWrapper(baseProvider, new Dictionary<string, string> { { ServerName, Environment.MachineName } }), entities)
        {
            ResourceProvider = resourceProvider;
        }

        protected IResourceProvider ResourceProvider { get; }
    }

    /// <summary>The common information alone.</summary>
    public sealed class EnvironmentEntityProvider : CommonInformationEntityProviderBase
    {
        public EnvironmentEntityProvider(IEntityValueProvider baseProvider, IResourceProvider resourceProvider)
            : base(baseProvider, resourceProvider, new Dictionary<string, string>())
        {
        }
    }
}
