// Stand-in for the namespace Enterprise.Common.PerformanceCounters of the maker's general utility library.
using System;
using Enterprise.Common.Localizing;

namespace Enterprise.Common.PerformanceCounters
{
    /// <summary>Name and (lazily localized) description of one performance counter.</summary>
    public sealed class PerformanceCounterDescriptor
    {
        private readonly Func<IResourceProvider, string> _descriptionGetter;

        public PerformanceCounterDescriptor(string name, Func<IResourceProvider, string> descriptionGetter)
        {
            Name = name;
            _descriptionGetter = descriptionGetter;
        }

        public string Name { get; }

        public string GetDescription(IResourceProvider resourceProvider)
        {
            return _descriptionGetter(resourceProvider);
        }
    }
}
