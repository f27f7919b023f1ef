// Stand-in for the namespace Enterprise.Configuration.Storage of an outside library (sources of settings subsets).
using System;

namespace Enterprise.Configuration.Storage
{
    /// <summary>A source the configuration store reads one settings subset from.</summary>
    public interface ISubsetStorage
    {
        /// <summary>The subset interface this storage serves.</summary>
        Type SettingsType { get; }

        SubsetLoadingResult Load();

        void Save(object settings);

        void Delete();
    }

    /// <summary>The subset a storage loaded.</summary>
    public sealed class SubsetLoadingResult
    {
        public SubsetLoadingResult(object subset)
        {
            Subset = subset;
        }

        public object Subset { get; }
    }
}
