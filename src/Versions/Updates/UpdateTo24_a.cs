/*
 * Returns one CREATE TABLE statement for TestAvailableValues, a link table in which each row pairs
 * a test with an enumerable value through two foreign keys.
 */
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo24_a : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var commands = new StringBuilder("");

            commands.AppendLine("CREATE TABLE IF NOT EXISTS `ROTOR_DB_dbo`.`TestAvailableValues` (");
            commands.AppendLine("`Id` BIGINT(19) NOT NULL AUTO_INCREMENT, ");
            commands.AppendLine("`IdTest` BIGINT(19) NOT NULL, ");
            commands.AppendLine("`IdEnumerableValue` BIGINT(19) NOT NULL, ");
            // Only Id is a key. No unique constraint covers IdTest with IdEnumerableValue, so the
            // same pair can be stored twice.
            commands.AppendLine("PRIMARY KEY (`Id`), ");
            commands.AppendLine("CONSTRAINT `FK_TestAvailableValues_EnumerableValues` FOREIGN KEY `FK_TestAvailableValues_EnumerableValues` (`IdEnumerableValue`) ");
            commands.AppendLine("REFERENCES `EnumerableValues` (`Id`) ");
            commands.AppendLine("ON DELETE RESTRICT ON UPDATE RESTRICT, ");
            commands.AppendLine("CONSTRAINT `FK_TestAvailableValues_Tests` FOREIGN KEY `FK_TestAvailableValues_Tests` (`IdTest`) ");
            // RESTRICT blocks deleting or renumbering a test or enumerable value that a row still
            // references.
            commands.AppendLine("REFERENCES `Tests` (`Id`) ON DELETE RESTRICT ");
            commands.AppendLine("ON UPDATE RESTRICT) ENGINE = InnoDB;");
            return new string[] { commands.ToString()};
        }
    }
}
