// Stand-in for the namespace Enterprise.Configuration.Subsets of an outside library (shared shapes of settings subsets).
using System.Collections.Generic;

namespace Enterprise.Configuration.Subsets
{
    /// <summary>A list of entities inside a settings subset.</summary>
    public interface IEntityList<T>
    {
        IList<T> List { get; }
    }

    /// <summary>A list of entities that can be switched off as a whole.</summary>
    public interface IEntityListSettings<T> : IEntityList<T>
    {
        bool Enabled { get; set; }
    }

    /// <summary>A file name mask such as "*.exe".</summary>
    public interface IFileMask
    {
        string Item { get; }
    }
}
