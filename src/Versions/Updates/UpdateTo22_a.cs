/*
 * Returns two CREATE TABLE statements, as separate strings, for auto-fill functions and for the
 * values that link them to enumerable values. The functions table comes first in the array because
 * the values table's foreign key references it.
 */
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;
using DataAccess;

namespace Rotor.Versions.Updates
{
    public class UpdateTo22_a : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var commands = new StringBuilder("");

            // IF NOT EXISTS leaves an existing table as it is, so a rerun neither fails nor
            // changes its columns.
            commands.AppendLine("CREATE TABLE IF NOT EXISTS MatrixAutoFillFunctions (`Id` BIGINT(19) NOT NULL AUTO_INCREMENT, ");
            commands.AppendLine("`IsForEnumTest` INTEGER NOT NULL, `ExePath` VARCHAR(1000), `ClassPath` VARCHAR(1000), ");
            commands.AppendLine("PRIMARY KEY (`Id`)) ENGINE = InnoDB;");

            var commands1 = new StringBuilder("");
            commands1.AppendLine("CREATE TABLE IF NOT EXISTS `ROTOR_DB_dbo`.`MatrixAutoFillValues` (`Id` BIGINT(19) NOT NULL AUTO_INCREMENT, ");
            commands1.AppendLine("`IdEnumerableValue` BIGINT(19) NOT NULL, `IdMatrixAutoFillFunction` BIGINT(19) NOT NULL, ");
            commands1.AppendLine("`ValueCode` VARCHAR(255) NOT NULL, PRIMARY KEY (`Id`), ");
            // RESTRICT on both keys means a function or enumerable value row cannot be deleted,
            // nor its Id changed, while a value row still points to it.
            commands1.AppendLine("CONSTRAINT `FK_MatrixAutoFillValues_MatrixAutoFillFunction` FOREIGN KEY `FK_MatrixAutoFillValues_MatrixAutoFillFunction` (`IdMatrixAutoFillFunction`) ");
            commands1.AppendLine("REFERENCES `MatrixAutoFillFunctions` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT, ");
            commands1.AppendLine("CONSTRAINT `FK_MatrixAutoFillValues_EnumerableValues` FOREIGN KEY `FK_MatrixAutoFillValues_EnumerableValues` (`IdEnumerableValue`) ");
            commands1.AppendLine("REFERENCES `EnumerableValues` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT) ENGINE = InnoDB;");

            return new string[] { commands.ToString(),                                  
                                  commands1.ToString()
            };
        }
    }
}
