// Stand-in for the Active Directory global catalog of Enterprise.Common.ActiveDirectory (a directory without entries: no group is expanded).
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Common.ActiveDirectory
{
    /// <summary>A directory that finds nothing, so address lists keep their entries as they are.</summary>
    public sealed class EmptyDirectoryEntryFactory : IDirectoryEntryFactory
    {
        public IEnumerable<IDictionary<string, AdPropertyValue[]>> SearchGlobalCatalog(string ldapFilter, string[] propertiesToLoad)
        {
            return Enumerable.Empty<IDictionary<string, AdPropertyValue[]>>();
        }
    }
}
