// Stand-in for the maker's ORM (SelteRo.Common.Orm.ActiveTable.Properties): a mapped property and its column.
using System;
using System.Reflection;
using SelteRo.Common.Orm.ActiveTable.Attributes;

namespace SelteRo.Common.Orm.ActiveTable.Properties
{
    public interface IEntityProperty
    {
        PropertyInfo Property { get; }
        string ColumnName { get; }
    }

    public class EntityPropertyBase<TAttribute> : IEntityProperty where TAttribute : FieldAttribute
    {
        public EntityPropertyBase(PropertyInfo property, TAttribute attribute)
        {
            Property = property;
            Attribute = attribute;
        }

        public PropertyInfo Property { get; }
        public TAttribute Attribute { get; }
        public string ColumnName => string.IsNullOrEmpty(Attribute.Name) ? Property.Name : Attribute.Name;
    }
}
