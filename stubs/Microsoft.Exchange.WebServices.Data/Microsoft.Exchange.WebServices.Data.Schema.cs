// Stand-in for the property definitions, property sets, views and search filters of the EWS Managed API.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data.Server;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A property of an item that can be loaded or searched on.</summary>
    public class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Properties of every item.</summary>
    public static class ItemSchema
    {
        public static readonly PropertyDefinitionBase Subject = new PropertyDefinitionBase("Subject");
        public static readonly PropertyDefinitionBase Body = new PropertyDefinitionBase("Body");
        public static readonly PropertyDefinitionBase DateTimeCreated = new PropertyDefinitionBase("DateTimeCreated");
        public static readonly PropertyDefinitionBase DateTimeReceived = new PropertyDefinitionBase("DateTimeReceived");
        public static readonly PropertyDefinitionBase DateTimeSent = new PropertyDefinitionBase("DateTimeSent");
        public static readonly PropertyDefinitionBase ItemClass = new PropertyDefinitionBase("ItemClass");
        public static readonly PropertyDefinitionBase Size = new PropertyDefinitionBase("Size");
        public static readonly PropertyDefinitionBase LastModifiedTime = new PropertyDefinitionBase("LastModifiedTime");
        public static readonly PropertyDefinitionBase ParentFolderId = new PropertyDefinitionBase("ParentFolderId");
        public static readonly PropertyDefinitionBase IsDraft = new PropertyDefinitionBase("IsDraft");
        public static readonly PropertyDefinitionBase InternetMessageHeaders = new PropertyDefinitionBase("InternetMessageHeaders");
        public static readonly PropertyDefinitionBase Attachments = new PropertyDefinitionBase("Attachments");
        public static readonly PropertyDefinitionBase HasAttachments = new PropertyDefinitionBase("HasAttachments");
    }

    /// <summary>Properties of e-mail messages.</summary>
    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinitionBase From = new PropertyDefinitionBase("From");
        public static readonly PropertyDefinitionBase ToRecipients = new PropertyDefinitionBase("ToRecipients");
        public static readonly PropertyDefinitionBase CcRecipients = new PropertyDefinitionBase("CcRecipients");
        public static readonly PropertyDefinitionBase BccRecipients = new PropertyDefinitionBase("BccRecipients");
        public static readonly PropertyDefinitionBase InternetMessageId = new PropertyDefinitionBase("InternetMessageId");
    }

    /// <summary>The properties a bind or search loads: the id plus the listed ones, or every first-class property.</summary>
    public sealed class PropertySet
    {
        public static readonly PropertySet IdOnly = new PropertySet(BasePropertySet.IdOnly);

        public static readonly PropertySet FirstClassProperties = new PropertySet(true, Array.Empty<PropertyDefinitionBase>());

        /// <summary>
        /// This stub ignores basePropertySet and always passes false, so a set built from
        /// BasePropertySet.FirstClassProperties includes only the listed properties. In EWS, that
        /// base set loads every first-class property as well as the listed ones. Here, only the
        /// static FirstClassProperties field makes Includes true for every property.
        /// </summary>
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
            : this(false, additionalProperties)
        {
        }

        private PropertySet(bool firstClassProperties, PropertyDefinitionBase[] additionalProperties)
        {
            _firstClassProperties = firstClassProperties;
            _properties = new HashSet<PropertyDefinitionBase>(additionalProperties ?? Array.Empty<PropertyDefinitionBase>());
        }

        internal bool Includes(PropertyDefinitionBase property)
        {
            return _firstClassProperties || _properties.Contains(property);
        }

        private readonly bool _firstClassProperties;
        private readonly HashSet<PropertyDefinitionBase> _properties;
    }

    /// <summary>Paging and properties of a search.</summary>
    public abstract class ViewBase
    {
        internal ViewBase(int pageSize)
        {
            if (pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pageSize));
            }

            PageSize = pageSize;
        }

        /// <summary>Properties loaded on each returned object.</summary>
        public PropertySet PropertySet { get; set; }

        /// <summary>Index of the first object of the page.</summary>
        public int Offset { get; set; }

        internal int PageSize { get; }

        /// <summary>Takes the page of <paramref name="all"/> this view asks for.</summary>
        internal List<T> TakePage<T>(IReadOnlyList<T> all, out bool moreAvailable)
        {
            var page = all.Skip(Offset).Take(PageSize).ToList();
            moreAvailable = Offset + page.Count < all.Count;
            return page;
        }
    }

    /// <summary>Paged view of a folder search.</summary>
    public sealed class FolderView : ViewBase
    {
        public FolderView(int pageSize) : base(pageSize)
        {
        }

        public FolderTraversal Traversal { get; set; }
    }

    /// <summary>Paged view of an item search.</summary>
    public sealed class ItemView : ViewBase
    {
        public ItemView(int pageSize) : base(pageSize)
        {
        }

        public ItemTraversal Traversal { get; set; }
    }

    /// <summary>A restriction of an item search, evaluated by the store on each item.</summary>
    public abstract class SearchFilter
    {
        internal abstract bool IsMatch(StoreItem item);

        /// <summary>Filters joined by a logical operator; an empty collection matches everything.</summary>
        public sealed class SearchFilterCollection : SearchFilter
        {
            public SearchFilterCollection(LogicalOperator logicalOperator)
            {
                _logicalOperator = logicalOperator;
            }

            public int Count => _filters.Count;

            public void Add(SearchFilter searchFilter)
            {
                _filters.Add(searchFilter ?? throw new ArgumentNullException(nameof(searchFilter)));
            }

            /// <summary>
            /// With LogicalOperator.Or, this stub matches no item, even one that some filter would
            /// match. In EWS, an Or collection matches an item when any of its filters matches it.
            /// </summary>
            internal override bool IsMatch(StoreItem item)
            {
                // And is the only operator: every filter must match.
                return _logicalOperator == LogicalOperator.And && _filters.All(filter => filter.IsMatch(item));
            }

            private readonly LogicalOperator _logicalOperator;
            private readonly List<SearchFilter> _filters = new List<SearchFilter>();
        }

        /// <summary>Matches items whose property is greater than the value; dates are compared in UTC.</summary>
        public sealed class IsGreaterThan : SearchFilter
        {
            public IsGreaterThan(PropertyDefinitionBase propertyDefinition, object value)
            {
                _property = propertyDefinition;
                _value = value;
            }

            internal override bool IsMatch(StoreItem item)
            {
                var compared = Compare(item.GetPropertyValue(_property.Name), _value);
                return compared.HasValue && compared.Value > 0;
            }

            private readonly PropertyDefinitionBase _property;
            private readonly object _value;
        }

        /// <summary>Matches items whose property equals the value.</summary>
        public sealed class IsEqualTo : SearchFilter
        {
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                _property = propertyDefinition;
                _value = value;
            }

            internal override bool IsMatch(StoreItem item)
            {
                var compared = Compare(item.GetPropertyValue(_property.Name), _value);
                return compared.HasValue && compared.Value == 0;
            }

            private readonly PropertyDefinitionBase _property;
            private readonly object _value;
        }

        /// <summary>Compares a property value with a filter value; null when they cannot be compared (absent property).</summary>
        private static int? Compare(object propertyValue, object filterValue)
        {
            if (propertyValue == null || filterValue == null)
            {
                return null;
            }

            if (propertyValue is DateTime propertyDate && filterValue is DateTime filterDate)
            {
                return ToUtc(propertyDate).CompareTo(ToUtc(filterDate));
            }

            if (propertyValue is string text)
            {
                return string.Compare(text, Convert.ToString(filterValue), StringComparison.OrdinalIgnoreCase);
            }

            var converted = Convert.ChangeType(filterValue, propertyValue.GetType());
            return ((IComparable)propertyValue).CompareTo(converted);
        }

        private static DateTime ToUtc(DateTime value)
        {
            return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }
    }
}
