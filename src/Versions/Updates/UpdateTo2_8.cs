/*
 * Holds two steps. One reports the SampleOrder entity type to the base Update class; the other
 * gives DBVersions a new auto-increment Id column as its primary key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo28_a : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(SampleOrder) };
        }
    }

    public class UpdateTo28_l : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var sb = new StringBuilder("");
            // The add, drop and re-add clauses form one ALTER statement because MySQL only accepts
            // an AUTO_INCREMENT column that is part of a key. Existing rows get sequential values
            // as the column is added.
            sb.AppendLine("ALTER TABLE `ROTOR_DB_DBO`.`DBVersions` ADD COLUMN `Id` BIGINT(20) NOT NULL AUTO_INCREMENT AFTER `Comments`,");
            sb.AppendLine("DROP PRIMARY KEY,");
            sb.AppendLine("ADD PRIMARY KEY  USING BTREE(`Id`);");

            return new[] { sb.ToString() };
        }
    }
}
