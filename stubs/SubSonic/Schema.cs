// Stand-in for the SubSonic ORM: table and column metadata, and the tables built from entity types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using SubSonic.DataProviders;
using SubSonic.SqlGeneration.Schema;

namespace SubSonic.Schema
{
    public interface ITable
    {
        string Name { get; }
        string SchemaName { get; }
        string QualifiedName { get; }
        IList<IColumn> Columns { get; }
        IColumn PrimaryKey { get; }
        IColumn GetColumn(string name);
        IDataProvider Provider { get; }
    }

    public interface IColumn
    {
        string Name { get; }
        string QualifiedName { get; }
        DbType DataType { get; }
        bool IsNullable { get; }
        int MaxLength { get; }
        bool IsPrimaryKey { get; }
        bool AutoIncrement { get; }
        object DefaultSetting { get; }
        ITable Table { get; }
    }

    public class DatabaseSchema
    {
        public DatabaseSchema()
        {
            Tables = new List<ITable>();
        }

        public IList<ITable> Tables { get; private set; }
    }

    public class DatabaseTable : ITable
    {
        public DatabaseTable(string name, IDataProvider provider)
        {
            Name = name;
            Provider = provider;
            Columns = new List<IColumn>();
        }

        public string Name { get; set; }

        // The database of the provider's connection string.
        public string SchemaName
        {
            get { return Provider != null ? Provider.DatabaseName : null; }
        }

        public string QualifiedName
        {
            // In this stub the name is always in backquotes with no schema, whatever the provider,
            // while SubSonic has the provider qualify the name, so each database gets its own
            // quoting.
            get { return "`" + Name + "`"; }
        }

        public IList<IColumn> Columns { get; set; }

        public IColumn PrimaryKey
        {
            get { return Columns.FirstOrDefault(c => c.IsPrimaryKey); }
        }

        public IDataProvider Provider { get; set; }

        public IColumn GetColumn(string name)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class DatabaseColumn : IColumn
    {
        public DatabaseColumn(string name, ITable table)
        {
            Name = name;
            Table = table;
        }

        public string Name { get; set; }

        public string QualifiedName
        {
            get { return Table == null ? "`" + Name + "`" : Table.QualifiedName + ".`" + Name + "`"; }
        }

        public DbType DataType { get; set; }
        public bool IsNullable { get; set; }
        public int MaxLength { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool AutoIncrement { get; set; }
        public object DefaultSetting { get; set; }
        public ITable Table { get; set; }

        public override string ToString()
        {
            return QualifiedName;
        }
    }

    public static class TableFactory
    {
        private static readonly Dictionary<Tuple<Type, string>, ITable> cache = new Dictionary<Tuple<Type, string>, ITable>();

        // The table of an entity type, read from its attributes (one instance per type and connection string).
        public static ITable FromType(Type type, IDataProvider provider)
        {
            var key = Tuple.Create(type, provider != null ? provider.ConnectionString : null);
            lock (cache)
            {
                ITable table;
                if (!cache.TryGetValue(key, out table))
                {
                    table = Build(type, provider);
                    cache[key] = table;
                }
                return table;
            }
        }

        private static ITable Build(Type type, IDataProvider provider)
        {
            var map = EntityMap.Get(type);
            var table = new DatabaseTable(map.TableName, provider);
            foreach (var p in map.Columns)
            {
                var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                var length = p.GetCustomAttribute<SubSonicStringLengthAttribute>(true);
                var def = p.GetCustomAttribute<SubSonicDefaultSettingAttribute>(true);
                var isKey = p == map.Key;
                table.Columns.Add(new DatabaseColumn(p.Name, table)
                {
                    DataType = EntityMap.DbTypeOf(t),
                    IsNullable = !isKey && (t == typeof(string)
                        ? p.IsDefined(typeof(SubSonicNullStringAttribute), true)
                        : !p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null),
                    MaxLength = length != null ? length.Length : 0,
                    IsPrimaryKey = isKey,
                    AutoIncrement = isKey && EntityMap.IsIntegral(t),
                    DefaultSetting = def != null ? def.DefaultSetting : null
                });
            }
            return table;
        }
    }

    // Reflection view of an entity or row type: table name, key and column properties.
    internal class EntityMap
    {
        private static readonly Dictionary<Type, EntityMap> maps = new Dictionary<Type, EntityMap>();

        public string TableName;
        public PropertyInfo Key;
        public List<PropertyInfo> Columns;
        public Dictionary<string, PropertyInfo> ByName;

        public static EntityMap Get(Type type)
        {
            lock (maps)
            {
                EntityMap map;
                if (!maps.TryGetValue(type, out map))
                {
                    map = new EntityMap();
                    var name = type.GetCustomAttribute<SubSonicTableNameOverrideAttribute>(true);
                    map.TableName = name != null ? name.TableName : type.Name;
                    map.Columns = new List<PropertyInfo>();
                    map.ByName = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
                    foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0 || p.GetSetMethod() == null
                            || p.IsDefined(typeof(SubSonicIgnoreAttribute), true) || !IsColumnType(p.PropertyType)
                            || map.ByName.ContainsKey(p.Name))
                            continue;
                        map.Columns.Add(p);
                        map.ByName[p.Name] = p;
                    }
                    // Base class columns first (the key of an entity base comes before the entity's own columns).
                    map.Columns = map.Columns.OrderBy(p => Depth(p.DeclaringType)).ToList();
                    map.Key = map.Columns.FirstOrDefault(p => p.IsDefined(typeof(SubSonicPrimaryKeyAttribute), true));
                    if (map.Key == null)
                        map.ByName.TryGetValue("Id", out map.Key);
                    maps[type] = map;
                }
                return map;
            }
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (var t = type; t != null; t = t.BaseType)
                depth++;
            return depth;
        }

        public static bool IsColumnType(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                || t == typeof(Guid) || t == typeof(byte[]);
        }

        public static bool IsIntegral(Type t)
        {
            return t == typeof(long) || t == typeof(int) || t == typeof(short);
        }

        /// <summary>
        /// In this stub, types not listed here, such as decimal, float, Guid and byte[], all fall
        /// to DbType.Object, while SubSonic maps them to their own DbType values.
        /// </summary>
        public static DbType DbTypeOf(Type t)
        {
            if (t.IsEnum) return DbType.Int32;
            if (t == typeof(string)) return DbType.String;
            if (t == typeof(bool)) return DbType.Boolean;
            if (t == typeof(short)) return DbType.Int16;
            if (t == typeof(int)) return DbType.Int32;
            if (t == typeof(long)) return DbType.Int64;
            if (t == typeof(double)) return DbType.Double;
            if (t == typeof(DateTime)) return DbType.DateTime;
            return DbType.Object;
        }
    }
}
