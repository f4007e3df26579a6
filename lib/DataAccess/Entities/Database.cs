using System;
using System.ComponentModel;
using System.Linq;
using SubSonic.DataProviders;
using SubSonic.Query;
using SubSonic.Schema;
using SubSonic.SqlGeneration.Schema;

namespace DataAccess.Entities
{
    /// <summary>The program's database: one provider for the connection string set at start-up.</summary>
    public class ROTOR_DB_dboDB
    {
        private static IDataProvider provider;

        public static string ConnectionString { get; set; }

        /// <summary>The provider of the current connection string; its schema lists the entity tables.</summary>
        public static IDataProvider dbo
        {
            get
            {
                var current = provider;
                if (current == null || current.ConnectionString != ConnectionString)
                {
                    current = ProviderFactory.GetProvider(ConnectionString, ProviderFactory.MySqlProviderName);
                    var types = typeof(ROTOR_DB_dboDB).Assembly.GetTypes()
                        .Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SubSonicTableNameOverrideAttribute), false));
                    foreach (var type in types.OrderBy(t => t.Name))
                    {
                        current.Schema.Tables.Add(TableFactory.FromType(type, current));
                    }
                    provider = current;
                }
                return current;
            }
        }

        public IDataProvider Provider
        {
            get { return dbo; }
        }

        public IDataProvider DataProvider
        {
            get { return dbo; }
        }

        public Update<T> Update<T>() where T : new()
        {
            return new Update<T>(Provider);
        }
    }

    [SubSonicTableNameOverride("Users")]
    public class User : EntityBase<User>
    {
        [SubSonicStringLength(255)]
        public string Login { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string Password { get; set; }
        [SubSonicStringLength(255)]
        public string Name { get; set; }
        /// <summary>UserRights.</summary>
        public int Rights { get; set; }
    }

    /// <summary>A password that unlocks methodic packages on import; edited in a grid row.</summary>
    [SubSonicTableNameOverride("ImportPasswords")]
    public class ImportPassword : EntityBase<ImportPassword>, IEditableObject, IDataErrorInfo
    {
        private string backup;

        [SubSonicStringLength(255)]
        public string DeployPassword { get; set; }

        public void BeginEdit()
        {
            backup = DeployPassword;
        }

        public void CancelEdit()
        {
            DeployPassword = backup;
        }

        public void EndEdit()
        {
            backup = null;
        }

        /// <summary>Null when the row may be saved.</summary>
        public string Error
        {
            get { return this["DeployPassword"]; }
        }

        public string this[string columnName]
        {
            get { return columnName == "DeployPassword" && string.IsNullOrEmpty(DeployPassword) ? "Пароль не задан" : null; }
        }
    }

    /// <summary>One applied schema update (its class name in Version).</summary>
    [SubSonicTableNameOverride("DBVersions")]
    public class DBVersion : EntityBase<DBVersion>
    {
        [SubSonicStringLength(255)]
        public string Version { get; set; }
        [SubSonicNullString]
        public string Comments { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}

namespace DataAccess.Entities.Queries
{
    // The namespace is imported by the task list; no query class lives in it.
    internal static class QueriesNamespace
    {
    }
}
