// Stand-in for the namespace Enterprise.Common.Aop of the maker's general utility library.
using System;

namespace Enterprise.Common.Aop
{
    /// <summary>Marks a string parameter that must not be null or empty.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NotEmptyAttribute : Attribute
    {
    }
}
