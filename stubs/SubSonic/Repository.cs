// Stand-in for the SubSonic ORM: the simple repository (CRUD of entity objects by their attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SubSonic.DataProviders;
using SubSonic.Extensions;
using SubSonic.Query;
using SubSonic.Schema;

namespace SubSonic.Repository
{
    // Implemented by entities that want to know they were read from the database (rows of queries and Find).
    public interface IRecordLoaded
    {
        void OnLoaded();
    }

    public class SimpleRepository
    {
        private readonly IDataProvider provider;

        public SimpleRepository(IDataProvider provider)
        {
            this.provider = provider;
        }

        public IDataProvider Provider
        {
            get { return provider; }
        }

        public IList<T> Find<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            return new Select(provider).From<T>().Where(expression).ExecuteTypedList<T>();
        }

        public T Single<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            return new Select(provider).From<T>().Where(expression).Paged(1, 1).ExecuteTypedList<T>().FirstOrDefault();
        }

        // Reads the whole table; further LINQ runs on the loaded rows.
        public IQueryable<T> All<T>() where T : class, new()
        {
            return new Select(provider).From<T>().ExecuteTypedList<T>().AsQueryable();
        }

        public bool Exists<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            var query = new Select(provider, "1").From<T>().Where(expression);
            query.Paged(1, 1);
            return query.ExecuteScalar() != null;
        }

        // INSERT of every column; a zero integral key is left to the database and the new id written back.
        public object Add<T>(T item) where T : class, new()
        {
            var map = EntityMap.Get(typeof(T));
            var table = TableFactory.FromType(typeof(T), provider);
            var key = map.Key;
            var generated = key != null && EntityMap.IsIntegral(Nullable.GetUnderlyingType(key.PropertyType) ?? key.PropertyType)
                && Convert.ToInt64(key.GetValue(item, null) ?? 0L) == 0;
            var cmd = new QueryCommand(null, provider);
            var names = new List<string>();
            var values = new List<string>();
            foreach (var p in map.Columns)
            {
                if (generated && p == key)
                    continue;
                var name = "@p" + cmd.Parameters.Count;
                cmd.AddParameter(name, p.GetValue(item, null));
                names.Add("`" + p.Name + "`");
                values.Add(name);
            }
            // Backquoted names here and LAST_INSERT_ID below are MySQL syntax, used for every
            // provider in this stub, while SubSonic builds this SQL through a generator picked for
            // the provider.
            cmd.CommandSql = "INSERT INTO " + table.QualifiedName + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", values) + ")";
            if (!generated)
            {
                provider.ExecuteQuery(cmd);
                return key != null ? key.GetValue(item, null) : null;
            }
            cmd.CommandSql += "; SELECT LAST_INSERT_ID()";
            var id = RowMapper.ChangeType(provider.ExecuteScalar(cmd), key.PropertyType);
            key.SetValue(item, id, null);
            return id;
        }

        // UPDATE of every column by the key; returns the rows found.
        public int Update<T>(T item) where T : class, new()
        {
            var map = EntityMap.Get(typeof(T));
            var key = KeyOf(map, typeof(T));
            var cmd = new QueryCommand(null, provider);
            var sets = new List<string>();
            foreach (var p in map.Columns.Where(c => c != key))
            {
                var name = "@p" + cmd.Parameters.Count;
                cmd.AddParameter(name, p.GetValue(item, null));
                sets.Add("`" + p.Name + "` = " + name);
            }
            if (sets.Count == 0)
                return 0;
            cmd.AddParameter("@key", key.GetValue(item, null));
            cmd.CommandSql = "UPDATE " + TableFactory.FromType(typeof(T), provider).QualifiedName + " SET " + string.Join(", ", sets)
                + " WHERE `" + key.Name + "` = @key";
            return provider.ExecuteQuery(cmd);
        }

        public int Delete<T>(object key) where T : class, new()
        {
            var cmd = new QueryCommand("DELETE FROM " + TableFactory.FromType(typeof(T), provider).QualifiedName
                + " WHERE `" + KeyOf(EntityMap.Get(typeof(T)), typeof(T)).Name + "` = @key", provider);
            cmd.AddParameter("@key", key);
            return provider.ExecuteQuery(cmd);
        }

        public int DeleteMany<T>(Expression<Func<T, bool>> expression) where T : class, new()
        {
            return new Delete<T>(provider).Where(expression).Execute();
        }

        private static PropertyInfo KeyOf(EntityMap map, Type type)
        {
            if (map.Key == null)
                throw new InvalidOperationException(type.Name + " has no primary key.");
            return map.Key;
        }
    }
}
