// Stand-in for part of Nolics.ORMapper.Base, the ORM, which can't be had: the mapping attributes
// that the replacement reads to find tables, columns, keys, links and query conditions.
using System;

namespace Nolics.ORMapper.Base
{
    /// <summary>Maps a class to a table.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NObjectAttribute : Attribute
    {
        public string ClassName { get; set; }
        public string TableName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DataSourceAttribute : Attribute
    {
    }

    /// <summary>Maps a property to a column, named by FieldName or else by the property.</summary>
    public abstract class ValueAttribute : Attribute
    {
        public string FieldName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StringValueAttribute : ValueAttribute
    {
        public int Length { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class GuidValueAttribute : ValueAttribute
    {
        public bool AutoGenGUID { get; set; }

        /// <summary>Guid.Empty is stored as DBNull.</summary>
        public static object ValueToDS(Guid value)
        {
            return value == Guid.Empty ? (object)DBNull.Value : value;
        }

        /// <summary>DBNull (read back as null) is Guid.Empty.</summary>
        public static Guid ValueFromDS(object value)
        {
            return value is Guid ? (Guid)value : Guid.Empty;
        }
    }

    public enum NControlPropertyTypes
    {
        PrimaryKey,
        Key,
        Hidden
    }

    /// <summary>Marks a part of the primary key; Ordinal gives its place.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NControlPropertyAttribute : Attribute
    {
        public NControlPropertyAttribute(NControlPropertyTypes type)
        {
            Type = type;
        }

        public NControlPropertyTypes Type { get; private set; }
        public int Ordinal { get; set; }
    }

    /// <summary>None: the link blocks no delete of its target.</summary>
    public enum ConstraintModes
    {
        None
    }

    /// <summary>Links a child to its parent through the child's LinkFields, in the parent key's order.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LinkToAttribute : Attribute
    {
        public string LinkFields { get; set; }
        public bool Indexed { get; set; }
        public ConstraintModes Constraint { get; set; }

        /// <summary>No object is loaded as part of a group: a link resolves when it is read, so
        /// preloading it here would load parents and their children without end.</summary>
        public static bool LoadedInGroup(GroupLoader loader, object group)
        {
            return false;
        }

        /// <summary>Reading the link has resolved it already.</summary>
        public static void PreloadLink(object value)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RelationToAttribute : Attribute
    {
        public string ChildLinkProperty { get; set; }
        public bool Transient { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class QueryProcedureAttribute : Attribute
    {
        public QueryProcedureAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public enum QueryCondition
    {
        Equal
    }

    /// <summary>A query property compared with ConditionField; an Optional one left null is left out.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class QueryConditionAttribute : Attribute
    {
        public QueryConditionAttribute(QueryCondition condition)
        {
            Condition = condition;
        }

        public QueryCondition Condition { get; private set; }
        public string ConditionField { get; set; }
        public bool Optional { get; set; }
    }
}

namespace Nolics.ORMapper.Base.Designer
{
    /// <summary>A typed box of the designer, standing for a query class.</summary>
    public abstract class Query
    {
        public abstract Type ActualType();
    }

    /// <summary>The designer's toolbox item for typed query boxes; no designer runs here.</summary>
    public class QueryToolBoxItem
    {
    }
}
