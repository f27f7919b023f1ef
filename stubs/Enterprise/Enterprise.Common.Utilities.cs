// Stand-in for the namespace Enterprise.Common.Utilities of the maker's general utility library.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Enterprise.Common.Utilities
{
    /// <summary>Reads the <see cref="DescriptionAttribute"/> text of an enum value.</summary>
    public static class EnumDescription
    {
        /// <summary>The value's description when it has one, otherwise its name.</summary>
        public static string TryGet(this Enum value)
        {
            if (value == null)
            {
                return null;
            }

            var field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
