// Stand-in for the namespace Enterprise.Statistics of an outside library (statistics schema attributes).
using System;

namespace Enterprise.Statistics
{
    /// <summary>Marks a class as a statistics row of the named schema.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class StatisticsComponentAttribute : Attribute
    {
        public StatisticsComponentAttribute(string schemaName)
        {
            SchemaName = schemaName;
        }

        public string SchemaName { get; }
    }

    /// <summary>Marks a property as part of the grouping key: rows with equal keys are merged.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class KeyAttribute : Attribute
    {
    }

    /// <summary>Marks a property whose values are added up when rows are merged.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AccumulatorAttribute : Attribute
    {
    }
}
