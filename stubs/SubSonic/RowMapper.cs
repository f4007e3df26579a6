// Stand-in for the SubSonic ORM: filling typed objects from result rows (columns to properties, case-insensitive).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using SubSonic.Repository;
using SubSonic.Schema;

namespace SubSonic.Extensions
{
    public static class RowMapper
    {
        // One T per row: a simple T takes the first column, otherwise each column fills the property of its name
        // (unmatched columns and properties are left alone). Objects implementing IRecordLoaded are told they were loaded.
        public static List<T> Load<T>(IDataReader reader)
        {
            var list = new List<T>();
            var type = typeof(T);
            if (EntityMap.IsColumnType(type))
            {
                while (reader.Read())
                    list.Add((T)ChangeType(reader.GetValue(0), type));
                return list;
            }
            var map = EntityMap.Get(type);
            var props = new PropertyInfo[reader.FieldCount];
            for (int i = 0; i < props.Length; i++)
            {
                PropertyInfo p;
                if (map.ByName.TryGetValue(reader.GetName(i), out p))
                    props[i] = p;
            }
            while (reader.Read())
            {
                var item = Activator.CreateInstance<T>();
                for (int i = 0; i < props.Length; i++)
                    if (props[i] != null)
                        props[i].SetValue(item, ChangeType(reader.GetValue(i), props[i].PropertyType), null);
                var loaded = item as IRecordLoaded;
                if (loaded != null)
                    loaded.OnLoaded();
                list.Add(item);
            }
            return list;
        }

        // A database value converted to a property type (Nullable<>, enums, numeric widths, bool from numbers, Guid).
        public static object ChangeType(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (target == typeof(bool))
                return value is string ? ((string)value == "1" || bool.Parse((string)value)) : Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
            if (target == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            if (target == typeof(string))
                return value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target == typeof(byte[]) && value is string)
                return Encoding.UTF8.GetBytes((string)value);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
