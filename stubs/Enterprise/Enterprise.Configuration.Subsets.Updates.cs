// Stand-in for the namespace Enterprise.Configuration.Subsets.Updates of an outside library (bases update settings).
using System;

namespace Enterprise.Configuration.Subsets.Updates
{
    /// <summary>The state of a set of bases after the last update.</summary>
    public interface IUpdateStatus
    {
        /// <summary>Release date (UTC) of the bases in use; null while no bases are installed.</summary>
        DateTime? IssueDate { get; set; }
    }

    /// <summary>The update status of the anti-virus bases.</summary>
    public interface IAntivirusUpdateStatusSubset : IUpdateStatus
    {
    }
}
