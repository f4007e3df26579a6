using System;
using System.Collections.Generic;

namespace Update2VersionBase
{
    /// <summary>
    /// How the entity types of an update are brought to the database.
    /// </summary>
    public enum UpdateTypeEnum
    {
        /// <summary>Creates missing tables and adds the missing columns of existing ones.</summary>
        CreateOrAlterTables = 0,
        /// <summary>Only creates missing tables and leaves existing ones unaltered.</summary>
        CreateNewTablesOnly = 1
    }

    /// <summary>
    /// One schema update. The migrator runs its commands, then syncs the tables of its entity
    /// types, then calls FreeStyleUpdate; the class name identifies the update.
    /// </summary>
    public class Update
    {
        public UpdateTypeEnum UpdateType { get; protected set; }

        public virtual IEnumerable<string> GetDBCommands4Update()
        {
            return new string[0];
        }

        public virtual IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[0];
        }

        public virtual void FreeStyleUpdate()
        {
        }
    }
}
