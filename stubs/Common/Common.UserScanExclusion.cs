// Stand-in for the namespace Common.UserScanExclusion of the product's common library (address lists with groups expanded to their members).
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Common.ActiveDirectory;
using Enterprise.Configuration.Storage;
using Enterprise.Configuration.Subsets;

namespace Common.UserScanExclusion
{
    /// <summary>Creates empty settings objects of a subset interface (a service; the configuration store provides it).</summary>
    public interface ISubsetTypeManager
    {
        T CreateObject<T>();
    }

    /// <summary>Holds the current value of a settings subset; whoever follows the configuration replaces it.</summary>
    public sealed class SubsetHolder<TSubset>
    {
        public SubsetHolder(TSubset value)
        {
            Value = value;
        }

        public TSubset Value { get; set; }
    }

    /// <summary>What a group-expanding provider needs: the source subset, the object factory and the directory.</summary>
    public sealed class GroupExpandedUserScanExclusionsProviderArguments<TSubset>
    {
        public GroupExpandedUserScanExclusionsProviderArguments(
            SubsetHolder<TSubset> userScanExclusionSubsetHolder,
            ISubsetTypeManager subsetTypeManager,
            IDirectoryEntryFactory directoryEntryFactory)
        {
            UserScanExclusionSubsetHolder = userScanExclusionSubsetHolder ?? throw new ArgumentNullException(nameof(userScanExclusionSubsetHolder));
            SubsetTypeManager = subsetTypeManager ?? throw new ArgumentNullException(nameof(subsetTypeManager));
            DirectoryEntryFactory = directoryEntryFactory ?? throw new ArgumentNullException(nameof(directoryEntryFactory));
        }

        /// <summary>The subset whose address lists are expanded.</summary>
        public SubsetHolder<TSubset> UserScanExclusionSubsetHolder { get; }

        /// <summary>Creates the result subset and its entries.</summary>
        public ISubsetTypeManager SubsetTypeManager { get; }

        /// <summary>Finds the members of the groups in the lists.</summary>
        public IDirectoryEntryFactory DirectoryEntryFactory { get; }
    }

    /// <summary>
    /// A read-only settings source that builds a subset (<typeparamref name="TResult"/>) from the
    /// address lists of another one (<typeparamref name="TSubset"/>), with every group expanded to
    /// its members. Subclasses fill the result in <see cref="ExpandExclusionList"/>.
    /// </summary>
    public abstract class GroupExpandedUserScanSettingsProviderBase<TSubset, TResult> : ISubsetStorage
        where TSubset : class
        where TResult : class
    {
        private readonly object _cacheLock = new object();
        private TSubset _cachedSource;
        private TResult _cachedResult;

        protected GroupExpandedUserScanSettingsProviderBase(GroupExpandedUserScanExclusionsProviderArguments<TSubset> arguments)
        {
            Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
        }

        protected GroupExpandedUserScanExclusionsProviderArguments<TSubset> Arguments { get; }

        public Type SettingsType
        {
            get { return typeof(TResult); }
        }

        /// <summary>Expands the groups of the current source subset anew.</summary>
        public virtual SubsetLoadingResult Load()
        {
            return new SubsetLoadingResult(CreateParsedExclusionSet());
        }

        public void Save(object settings)
        {
            throw new NotSupportedException(GetType().Name + " is read-only: it is built from " + typeof(TSubset).Name + ".");
        }

        public void Delete()
        {
            throw new NotSupportedException(GetType().Name + " is read-only: it is built from " + typeof(TSubset).Name + ".");
        }

        /// <summary>The expanded set, built again only when the holder holds another source subset than last time.</summary>
        protected TResult GetCachedParsedExclusionSet()
        {
            lock (_cacheLock)
            {
                var source = Arguments.UserScanExclusionSubsetHolder.Value;
                if (_cachedResult == null || !ReferenceEquals(source, _cachedSource))
                {
                    _cachedResult = CreateParsedExclusionSet();
                    _cachedSource = source;
                }

                return _cachedResult;
            }
        }

        /// <summary>Fills the new, empty result from <see cref="GroupExpandedUserScanExclusionsProviderArguments{TSubset}.UserScanExclusionSubsetHolder"/>.</summary>
        protected abstract void ExpandExclusionList(TResult result);

        /// <summary>
        /// Adds each entry to the target; an entry whose address is a group in the directory is
        /// followed by one entry per member of the group (members get the address and display
        /// name from the directory).
        /// </summary>
        protected void ExpandUsersToTargetList(IEnumerable<IScanExcludedItem> users, ICollection<IExpandedScanExcludedItem> target)
        {
            foreach (var user in users ?? Enumerable.Empty<IScanExcludedItem>())
            {
                var item = CreateExpandedItem(user.Email, user.DisplayName);
                item.MailboxFolderName = user.MailboxFolderName;
                target.Add(item);

                foreach (var member in GetGroupMembers(user.Email))
                {
                    target.Add(member);
                }
            }
        }

        private TResult CreateParsedExclusionSet()
        {
            var result = Arguments.SubsetTypeManager.CreateObject<TResult>();
            ExpandExclusionList(result);
            return result;
        }

        private IEnumerable<IExpandedScanExcludedItem> GetGroupMembers(string groupEmail)
        {
            if (string.IsNullOrWhiteSpace(groupEmail))
            {
                return Enumerable.Empty<IExpandedScanExcludedItem>();
            }

            var directory = Arguments.DirectoryEntryFactory;
            var groups = directory.QueryInGlobalCatalog(
                "(&(objectClass=group)(mail=" + ActiveDirectoryHelper.EscapeLdapString(groupEmail.Trim()) + "))",
                "distinguishedName").Items;

            return groups
                .SelectMany(group => GetValues(group, "distinguishedName"))
                .SelectMany(groupDn => directory.QueryInGlobalCatalog(
                    "(memberOf=" + ActiveDirectoryHelper.EscapeLdapString(groupDn) + ")",
                    "mail", "proxyAddresses", "displayName").Items)
                .Select(member => CreateExpandedItem(member.GetEmailAddress(), GetValues(member, "displayName").FirstOrDefault()))
                .Where(member => !string.IsNullOrEmpty(member.Email))
                .ToArray();
        }

        private IExpandedScanExcludedItem CreateExpandedItem(string email, string displayName)
        {
            var item = Arguments.SubsetTypeManager.CreateObject<IExpandedScanExcludedItem>();
            item.Email = email;
            item.DisplayName = displayName;
            return item;
        }

        private static IEnumerable<string> GetValues(IDictionary<string, AdPropertyValue[]> entry, string attribute)
        {
            AdPropertyValue[] values;
            return entry.TryGetValue(attribute, out values)
                ? values.Select(value => value.GetString()).Where(value => !string.IsNullOrEmpty(value))
                : Enumerable.Empty<string>();
        }
    }

    /// <summary>
    /// Builds a group-expanded copy of one address list of a subset (subclasses say which list):
    /// the same Enabled switch and every entry with its groups expanded.
    /// </summary>
    public abstract class GroupExpandedAntivirusUserScanExclusionsProvider<TSubset, TResult> : GroupExpandedUserScanSettingsProviderBase<TSubset, TResult>
        where TSubset : class
        where TResult : class, IEntityListSettings<IExpandedScanExcludedItem>
    {
        protected GroupExpandedAntivirusUserScanExclusionsProvider(GroupExpandedUserScanExclusionsProviderArguments<TSubset> arguments)
            : base(arguments)
        {
        }

        /// <summary>The address list of the subset that is expanded.</summary>
        protected abstract IEntityListSettings<IScanExcludedItem> GetExclusionListProperty(TSubset userScanExclusionSubset);

        protected override void ExpandExclusionList(TResult result)
        {
            var source = GetExclusionListProperty(Arguments.UserScanExclusionSubsetHolder.Value);
            if (source == null)
            {
                result.Enabled = false;
                return;
            }

            result.Enabled = source.Enabled;
            ExpandUsersToTargetList(source.List, result.List);
        }
    }

    /// <summary>Helpers for address list entries.</summary>
    public static class ScanExcludedItemExtensions
    {
        /// <summary>The e-mail addresses of the entries, blank ones left out.</summary>
        public static IEnumerable<string> GetEmails(this IEnumerable<IScanExcludedItem> items)
        {
            return (items ?? Enumerable.Empty<IScanExcludedItem>())
                .Where(item => item != null)
                .Select(item => item.Email)
                .Where(email => !string.IsNullOrWhiteSpace(email));
        }
    }
}
