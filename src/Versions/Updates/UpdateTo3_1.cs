/*
 * Creates the ReagentRepeats table, whose rows each reference a reagent through a foreign key. A
 * second step reports the DBVersion entity type with its update type set to CreateNewTablesOnly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo31_a : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var sb = new StringBuilder("");
            // IF NOT EXISTS makes a rerun skip creation instead of failing. InnoDB is the MySQL
            // engine that enforces the foreign key, and RESTRICT blocks deleting a reagent that
            // still has repeats.
            sb.AppendLine("CREATE TABLE IF NOT EXISTS `ROTOR_DB_dbo`.`ReagentRepeats` (");
            sb.AppendLine("`Id` BIGINT(19) NOT NULL AUTO_INCREMENT, ");
            sb.AppendLine("`IdReagent` BIGINT(19) NOT NULL, PRIMARY KEY (`Id`), ");
            sb.AppendLine("CONSTRAINT `FK_ReagentRepeats_Reagents` ");
            sb.AppendLine("FOREIGN KEY `FK_ReagentRepeats_Reagents` (`IdReagent`)");
            sb.AppendLine("REFERENCES `Reagents` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT");
            sb.AppendLine(") ENGINE = InnoDB; ");
            return new[] { sb.ToString() };
        }
    }
    class UpdateTo31_l : Update
    {
        /// <summary>
        /// The update type is set in the constructor, so it holds from the moment the step object
        /// exists.
        /// </summary>
        public UpdateTo31_l()
        {
            UpdateType = UpdateTypeEnum.CreateNewTablesOnly;
        }
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(DBVersion) };
        }
    }
}
