// Stand-in for the SubSonic ORM: the MySQL data provider and the per-thread shared connection scope.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;
using SubSonic.Query;
using SubSonic.Schema;

namespace SubSonic.DataProviders
{
    public interface IDataProvider
    {
        string ConnectionString { get; }
        string Name { get; }
        string DatabaseName { get; }
        DatabaseSchema Schema { get; }
        DbConnection CreateConnection();
        int ExecuteQuery(QueryCommand cmd);
        object ExecuteScalar(QueryCommand cmd);
        DbDataReader ExecuteReader(QueryCommand cmd);
    }

    public static class ProviderFactory
    {
        public const string MySqlProviderName = "MySql.Data.MySqlClient";

        public static IDataProvider GetProvider(string connectionString, string providerName)
        {
            // Only MySQL is served here, and an empty or null provider name also gives MySQL;
            // SubSonic's own factory also serves SQL Server and SQLite.
            if (!string.IsNullOrEmpty(providerName) && providerName != MySqlProviderName)
                throw new NotSupportedException("Only the provider " + MySqlProviderName + " is supported, not " + providerName);
            return new MySqlDataProvider(connectionString);
        }
    }

    public class MySqlDataProvider : IDataProvider
    {
        public MySqlDataProvider(string connectionString)
        {
            ConnectionString = connectionString;
            Schema = new DatabaseSchema();
            DatabaseName = new MySqlConnectionStringBuilder(connectionString ?? "").Database;
        }

        public string ConnectionString { get; private set; }

        public string Name
        {
            get { return ProviderFactory.MySqlProviderName; }
        }

        public string DatabaseName { get; private set; }

        public DatabaseSchema Schema { get; private set; }

        // User variables stay allowed: the update scripts and procedures use @variables of their own.
        public DbConnection CreateConnection()
        {
            // SubSonic opens connections with the connection string unchanged; this stub turns
            // AllowUserVariables on for every connection it makes, including those opened by
            // SharedDbConnectionScope.
            var builder = new MySqlConnectionStringBuilder(ConnectionString) { AllowUserVariables = true };
            return new MySqlConnection(builder.ConnectionString);
        }

        public int ExecuteQuery(QueryCommand cmd)
        {
            return Run(cmd, c => c.ExecuteNonQuery());
        }

        public object ExecuteScalar(QueryCommand cmd)
        {
            return Run(cmd, c =>
            {
                var value = c.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            });
        }

        // Outside a shared scope the reader owns its connection and closes it when it is closed.
        public DbDataReader ExecuteReader(QueryCommand cmd)
        {
            var shared = SharedDbConnectionScope.GetShared(ConnectionString);
            var conn = shared ?? CreateConnection();
            try
            {
                if (shared == null)
                    conn.Open();
                var c = Prepare(conn, cmd);
                return shared == null ? c.ExecuteReader(CommandBehavior.CloseConnection) : c.ExecuteReader();
            }
            catch (Exception e)
            {
                if (shared == null)
                    conn.Dispose();
                if (IsConstraint(e))
                    throw new InvalidOperationException(e.Message, e);
                throw;
            }
        }

        private T Run<T>(QueryCommand cmd, Func<DbCommand, T> action)
        {
            var shared = SharedDbConnectionScope.GetShared(ConnectionString);
            var conn = shared ?? CreateConnection();
            try
            {
                if (shared == null)
                    conn.Open();
                using (var c = Prepare(conn, cmd))
                    return action(c);
            }
            catch (MySqlException e) when (IsConstraint(e))
            {
                throw new InvalidOperationException(e.Message, e);
            }
            finally
            {
                if (shared == null)
                    conn.Dispose();
            }
        }

        private static DbCommand Prepare(DbConnection conn, QueryCommand cmd)
        {
            var c = (MySqlCommand)conn.CreateCommand();
            c.CommandText = cmd.CommandSql;
            foreach (var p in cmd.Parameters)
                c.Parameters.AddWithValue(p.ParameterName, ToDbValue(p.ParameterValue));
            return c;
        }

        internal static object ToDbValue(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is Enum)
                return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return value;
        }

        // Constraint violations (e.g. a row still referenced) come out as InvalidOperationException, as callers catch them.
        private static bool IsConstraint(Exception e)
        {
            var m = e as MySqlException;
            // SubSonic passes these MySqlExceptions on unchanged; only this stub turns the listed
            // error numbers into InvalidOperationException.
            return m != null && (m.Number == 1451 || m.Number == 1452 || m.Number == 1217 || m.Number == 1216);
        }
    }

    // Inside the scope every command of any provider with the same connection string on this thread uses one open
    // connection; nested scopes share the outer one.
    public class SharedDbConnectionScope : IDisposable
    {
        [ThreadStatic]
        private static Dictionary<string, Entry> scopes;

        private class Entry
        {
            public DbConnection Connection;
            public int Depth;
        }

        private readonly string key;
        private bool disposed;

        public SharedDbConnectionScope(IDataProvider provider)
        {
            key = provider.ConnectionString;
            if (scopes == null)
                scopes = new Dictionary<string, Entry>();
            Entry entry;
            if (!scopes.TryGetValue(key, out entry))
            {
                var conn = provider.CreateConnection();
                conn.Open();
                entry = new Entry { Connection = conn };
                scopes[key] = entry;
            }
            entry.Depth++;
            CurrentConnection = entry.Connection;
        }

        public DbConnection CurrentConnection { get; private set; }

        internal static DbConnection GetShared(string connectionString)
        {
            Entry entry;
            return scopes != null && connectionString != null && scopes.TryGetValue(connectionString, out entry) ? entry.Connection : null;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            Entry entry;
            if (scopes != null && scopes.TryGetValue(key, out entry) && --entry.Depth == 0)
            {
                scopes.Remove(key);
                entry.Connection.Dispose();
            }
        }
    }
}
