// Stand-in for the namespace Enterprise.Notifications of an outside library (values for notification templates).
using System;
using System.Collections.Generic;

namespace Enterprise.Notifications
{
    /// <summary>Supplies the named values (entities) a template can refer to.</summary>
    public interface IEntityValueProvider
    {
        IEntityDictionary GetAllEntities();
    }

    /// <summary>A set of named template values.</summary>
    public interface IEntityDictionary
    {
        /// <summary>The value of the entity, or null when there is none of that name.</summary>
        string GetValue(string entityName);
    }

    /// <summary>Supplies a fixed set of values.</summary>
    public sealed class EntityValueProvider : IEntityValueProvider
    {
        private readonly IDictionary<string, string> _entities;

        public EntityValueProvider(IDictionary<string, string> entities)
        {
            _entities = new Dictionary<string, string>(entities ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
        }

        public IEntityDictionary GetAllEntities()
        {
            return new EntityDictionary(_entities);
        }
    }

    /// <summary>Named values, optionally laid over another dictionary whose values show where these have none. Names are compared without case.</summary>
    internal sealed class EntityDictionary : IEntityDictionary
    {
        private readonly Dictionary<string, string> _entities;
        private readonly IEntityDictionary _below;

        public EntityDictionary(IDictionary<string, string> entities, IEntityDictionary below = null)
        {
            _entities = new Dictionary<string, string>(entities ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            _below = below;
        }

        public string GetValue(string entityName)
        {
            if (entityName == null)
            {
                return null;
            }

            string value;
            if (_entities.TryGetValue(entityName, out value))
            {
                return value;
            }

            return _below?.GetValue(entityName);
        }
    }
}
