/*
 * Returns one SQL script that recreates two MySQL views with CREATE OR REPLACE, both filtered to
 * results with ResultStatus 1 on tasks with Status 2. The first view adds result columns to
 * patients, the second to device tasks.
 */
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo9_l : Update
    {
        #region Методы
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder CreateCommand = new StringBuilder("");

            // Patients reach results through samples, then orders, then results, then tasks; a
            // patient gets one row per qualifying result, so a patient with two such results
            // appears twice.
            CreateCommand.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_DBO.PatientsWithResult AS SELECT");
            CreateCommand.AppendLine("  `p`.`Id` AS `Id`, `p`.`Info` AS `Info`, `p`.`AdditionalInfo` AS `AdditionalInfo`, `p`.`ExternalId` AS `ExternalId`, `p`.`Sex` AS `Sex`, `p`.`Birthday` AS `Birthday`, `p`.`CreatedOn` AS `CreatedOn`, `p`.`ModifiedOn` AS `ModifiedOn`, `p`.`CreatedBy` AS `CreatedBy`, `p`.`ModifiedBy` AS `ModifiedBy`, `sr`.`CreatedOn` AS `ResultCreatedOn`, `sr`.`PrintsCount` AS `PrintsCount`, `sr`.`CreatedBy` AS `ResultCreatedBy`");
            CreateCommand.AppendLine("FROM");
            CreateCommand.AppendLine("  ((((`rotor_db_dbo`.`patients` `p`");
            CreateCommand.AppendLine("  JOIN `rotor_db_dbo`.`samples` `s` ON ((`s`.`IdPatient` = `p`.`Id`)))");
            CreateCommand.AppendLine("  JOIN `rotor_db_dbo`.`sampleorders` `so` ON ((`so`.`IdSample` = `s`.`Id`)))");
            CreateCommand.AppendLine("  JOIN `rotor_db_dbo`.`sampleresults` `sr` ON ((`sr`.`IdOrder` = `so`.`Id`)))");
            CreateCommand.AppendLine("  JOIN `rotor_db_dbo`.`devicetasks` `dt` ON ((`dt`.`Id` = `sr`.`IdTask`)))");
            CreateCommand.AppendLine("WHERE");
            CreateCommand.AppendLine("  ((`sr`.`ResultStatus` = 1) AND (`dt`.`Status` = 2));");

            // Same filter applied directly between tasks and results; a task gets one row per
            // qualifying result.
            CreateCommand.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_DBO.DeviceTasksWithResult AS SELECT");
            CreateCommand.AppendLine("  `dt`.`Id` AS `Id`, `dt`.`IdDevice` AS `IdDevice`, `dt`.`Comment` AS `Comment`, `dt`.`RotorIndex` AS `RotorIndex`, `dt`.`Status` AS `Status`, `dt`.`IdCompatibility` AS `IdCompatibility`, `dt`.`LaunchDate` AS `LaunchDate`, `dt`.`CreatedOn` AS `CreatedOn`, `dt`.`ModifiedOn` AS `ModifiedOn`, `dt`.`CreatedBy` AS `CreatedBy`, `dt`.`ModifiedBy` AS `ModifiedBy`, `dt`.`IsArchived` AS `IsArchived`, `sr`.`CreatedOn` AS `ResultCreatedOn`, `sr`.`PrintsCount` AS `PrintsCount`, `sr`.`CreatedBy` AS `ResultCreatedBy`");
            CreateCommand.AppendLine("FROM");
            CreateCommand.AppendLine("  (`rotor_db_dbo`.`devicetasks` `dt`");
            CreateCommand.AppendLine("  JOIN `rotor_db_dbo`.`sampleresults` `sr` ON ((`dt`.`Id` = `sr`.`IdTask`)))");
            CreateCommand.AppendLine("WHERE");
            CreateCommand.AppendLine("  ((`sr`.`ResultStatus` = 1) AND (`dt`.`Status` = 2));");

            // Both statements go out as a single element, separated by the semicolons ending each
            // WHERE clause.
            return new[] { CreateCommand.ToString() };
        }
        #endregion Методы
    }
}
