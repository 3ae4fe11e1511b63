// Stand-in for the maker's ORM (SelteRo.Common.Orm.ActiveTable.Attributes): how a row class maps onto its table.
using System;

namespace SelteRo.Common.Orm.ActiveTable.Attributes
{
    /// <summary>The table a row class is stored in.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
    }

    /// <summary>A column; Name is the column name when it differs from the property's.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class FieldAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>A key column; identity keys are given by the table on insert.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class PrimaryKeyAttribute : FieldAttribute
    {
        public PrimaryKeyAttribute(bool identity)
        {
            Identity = identity;
        }

        public bool Identity { get; }
    }
}
