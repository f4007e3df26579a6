using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using CommonLib;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using SubSonic.DataProviders;
using SubSonic.Schema;
using Update2VersionBase;

namespace VersionMigrator
{
    /// <summary>
    /// Brings the database to the newest version: runs, in the order of Versions, every update whose
    /// class name is not yet recorded (column Version of TVersion's table), and records it.
    /// </summary>
    public class SubsonicMigrator<TVersion> where TVersion : class, new()
    {
        private readonly ISimpleFileLogger log;

        public SubsonicMigrator(ISimpleFileLogger log)
        {
            this.log = log;
            Versions = new List<Update>();
        }

        public IList<Update> Versions { get; private set; }

        /// <summary>Raised with the number of pending updates before the first one runs.</summary>
        public event Action<int> OnStart;

        /// <summary>Raised after each applied update.</summary>
        public event Action OnOneDone;

        /// <summary>Raised when the run ends, also when it fails.</summary>
        public event Action OnFinish;

        /// <summary>Raised once, with a backup file name, before the first pending update.</summary>
        public event Action<string> OnBackup;

        public void Migrate(ROTOR_DB_dboDB db)
        {
            IDataProvider provider = db.Provider;
            string versionTable = TableFactory.FromType(typeof(TVersion), provider).Name;
            // The given SQL sets user variables (@SQLStatement in sp_DropIndex), so they must reach
            // the server instead of being taken for parameters.
            var builder = new MySqlConnectionStringBuilder(provider.ConnectionString) { AllowUserVariables = true };

            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                // The given SQL was written for servers that ignore unsupported table options (UpdateTo25_a
                // asks InnoDB for ROW_FORMAT = FIXED) instead of refusing them.
                Execute(connection, "SET SESSION innodb_strict_mode = 0;");
                var applied = ReadApplied(connection, versionTable);
                var pending = Versions.Where(v => !applied.Contains(v.GetType().Name)).ToList();
                if (pending.Count == 0)
                {
                    return;
                }

                if (OnBackup != null)
                {
                    OnBackup(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd_HH-mm-ss}_{1}", DateTime.Now, pending[0].GetType().Name));
                }
                if (OnStart != null)
                {
                    OnStart(pending.Count);
                }
                try
                {
                    foreach (Update update in pending)
                    {
                        Apply(connection, provider, update);
                        Record(connection, versionTable, update.GetType().Name);
                        if (OnOneDone != null)
                        {
                            OnOneDone();
                        }
                    }
                }
                finally
                {
                    if (OnFinish != null)
                    {
                        OnFinish();
                    }
                }
            }
        }

        private void Apply(MySqlConnection connection, IDataProvider provider, Update update)
        {
            string name = update.GetType().Name;
            if (log != null)
            {
                log.Information("Update " + name);
            }
            try
            {
                foreach (string command in update.GetDBCommands4Update() ?? Enumerable.Empty<string>())
                {
                    if (!string.IsNullOrWhiteSpace(command))
                    {
                        Execute(connection, command);
                    }
                }
                foreach (Type type in update.GetDBTypes4Update() ?? Enumerable.Empty<Type>())
                {
                    SyncTable(connection, TableFactory.FromType(type, provider), update.UpdateType);
                }
                update.FreeStyleUpdate();
            }
            catch (Exception e)
            {
                if (log != null)
                {
                    log.Error("Update " + name + " failed: " + e.Message);
                    log.Log(e);
                }
                throw;
            }
        }

        private static HashSet<string> ReadApplied(MySqlConnection connection, string versionTable)
        {
            var names = new HashSet<string>();
            if (ReadColumns(connection, versionTable) == null)
            {
                return names;
            }
            using (var command = new MySqlCommand("SELECT `Version` FROM `" + versionTable + "`", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }
            return names;
        }

        private static void Record(MySqlConnection connection, string versionTable, string name)
        {
            using (var command = new MySqlCommand("INSERT INTO `" + versionTable + "` (`Version`, `CreatedOn`) VALUES (@version, @createdOn)", connection))
            {
                command.Parameters.AddWithValue("@version", name);
                command.Parameters.AddWithValue("@createdOn", DateTime.Now);
                command.ExecuteNonQuery();
            }
        }

        // Each command string goes to the server whole: it may hold several statements or a procedure body.
        private static void Execute(MySqlConnection connection, string sql)
        {
            using (var command = new MySqlCommand(sql, connection))
            {
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
            }
        }

        // A missing table is created from the entity's columns; an existing one gets the columns it
        // lacks. Existing columns stay as the updates' SQL left them (e.g. keys without AUTO_INCREMENT),
        // and columns the entity no longer has stay too: later SQL still reads or keys them.
        private static void SyncTable(MySqlConnection connection, ITable table, UpdateTypeEnum kind)
        {
            var existing = ReadColumns(connection, table.Name);
            if (existing == null)
            {
                var sql = new StringBuilder("CREATE TABLE `" + table.Name + "` (");
                sql.Append(string.Join(", ", table.Columns.Select(c => ColumnSql(c, true))));
                if (table.PrimaryKey != null)
                {
                    sql.Append(", PRIMARY KEY (`" + table.PrimaryKey.Name + "`)");
                }
                sql.Append(") ENGINE = InnoDB DEFAULT CHARSET = utf8;");
                Execute(connection, sql.ToString());
                return;
            }
            if (kind == UpdateTypeEnum.CreateNewTablesOnly)
            {
                return;
            }
            foreach (IColumn column in table.Columns.Where(c => !existing.Contains(c.Name)))
            {
                Execute(connection, "ALTER TABLE `" + table.Name + "` ADD COLUMN " + ColumnSql(column, false) + ";");
            }
        }

        // The column names of a table or view of the current database, or null when there is none.
        private static HashSet<string> ReadColumns(MySqlConnection connection, string tableName)
        {
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = new MySqlCommand("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND LOWER(TABLE_NAME) = LOWER(@table)", connection))
            {
                command.Parameters.AddWithValue("@table", tableName);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(reader.GetString(0));
                    }
                }
            }
            return columns.Count == 0 ? null : columns;
        }

        private static string ColumnSql(IColumn column, bool creating)
        {
            var sql = new StringBuilder("`" + column.Name + "` " + SqlType(column));
            sql.Append(column.IsNullable && !column.IsPrimaryKey ? " NULL" : " NOT NULL");
            if (creating && column.IsPrimaryKey && column.AutoIncrement)
            {
                sql.Append(" AUTO_INCREMENT");
            }
            else if (column.DefaultSetting != null)
            {
                sql.Append(" DEFAULT " + Literal(column.DefaultSetting));
            }
            return sql.ToString();
        }

        private static string SqlType(IColumn column)
        {
            switch (column.DataType)
            {
                case DbType.Int64: return "BIGINT(20)";
                case DbType.Int32: return "INT(11)";
                case DbType.Int16: return "SMALLINT(6)";
                case DbType.Boolean: return "TINYINT(1)";
                case DbType.Double: return "DOUBLE";
                case DbType.DateTime: return "DATETIME";
                default: return column.MaxLength > 0 ? "VARCHAR(" + column.MaxLength + ")" : "LONGTEXT";
            }
        }

        // DDL takes no parameters: the default value is written as an escaped literal.
        private static string Literal(object value)
        {
            if (value is string)
            {
                return "'" + MySqlHelper.EscapeString((string)value) + "'";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
