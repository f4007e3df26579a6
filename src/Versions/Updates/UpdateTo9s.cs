/*
 * Returns one SQL string that creates or replaces two views, PatientsWithResult and
 * DeviceTasksWithResult. They list the patients and device tasks that have sample results with
 * ResultStatus 1 on tasks with Status 2. Each row carries the result's creation day, print count
 * and creator alongside the patient or task columns.
 */
using System.Collections.Generic;
using DataAccess.Entities;
using DataAccess.DataAccess;
using System.Windows;
using MySql.Data;
using System.Text;
using MySql.Data.MySqlClient;
using Rotor.Properties;
using Rotor.Reports;

namespace Rotor.Versions.Updates
{
	class UpdateTo9s : Update2VersionBase.Update
	{
		public override IEnumerable<string> GetDBCommands4Update()
		{
			StringBuilder sb = new StringBuilder("");
			sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_DBO.PatientsWithResult AS SELECT DISTINCT");
			// ResultCreatedOn is cast to DATE, so results created at different times on one day,
			// with the same print count and creator, collapse into a single row under SELECT
			// DISTINCT.
			sb.AppendLine("  `p`.`Id` AS `Id`, `p`.`Info` AS `Info`, `p`.`AdditionalInfo` AS `AdditionalInfo`, `p`.`ExternalId` AS `ExternalId`, `p`.`Sex` AS `Sex`, `p`.`Birthday` AS `Birthday`, `p`.`CreatedOn` AS `CreatedOn`, `p`.`ModifiedOn` AS `ModifiedOn`, `p`.`CreatedBy` AS `CreatedBy`, `p`.`ModifiedBy` AS `ModifiedBy`, CAST(`sr`.`CreatedOn` AS DATE) AS `ResultCreatedOn`, `sr`.`PrintsCount` AS `PrintsCount`, `sr`.`CreatedBy` AS `ResultCreatedBy`");
			sb.AppendLine("FROM");
			sb.AppendLine("  ((((`rotor_db_dbo`.`patients` `p`");
			// All joins are inner, so a patient appears only through a full sample, order, result
			// and task chain, with one row per distinct day, print count and creator.
			sb.AppendLine("  JOIN `rotor_db_dbo`.`samples` `s` ON ((`s`.`IdPatient` = `p`.`Id`)))");
			sb.AppendLine("  JOIN `rotor_db_dbo`.`sampleorders` `so` ON ((`so`.`IdSample` = `s`.`Id`)))");
			sb.AppendLine("  JOIN `rotor_db_dbo`.`sampleresults` `sr` ON ((`sr`.`IdOrder` = `so`.`Id`)))");
			sb.AppendLine("  JOIN `rotor_db_dbo`.`devicetasks` `dt` ON ((`dt`.`Id` = `sr`.`IdTask`)))");
			sb.AppendLine("WHERE");
			sb.AppendLine("  ((`sr`.`ResultStatus` = 1) AND (`dt`.`Status` = 2));");



			sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_DBO.DeviceTasksWithResult AS SELECT DISTINCT");
			sb.AppendLine("  `dt`.`Id` AS `Id`, `dt`.`IdDevice` AS `IdDevice`, `dt`.`Comment` AS `Comment`, `dt`.`RotorIndex` AS `RotorIndex`, `dt`.`Status` AS `Status`, `dt`.`IdCompatibility` AS `IdCompatibility`, `dt`.`LaunchDate` AS `LaunchDate`, `dt`.`CreatedOn` AS `CreatedOn`, `dt`.`ModifiedOn` AS `ModifiedOn`, `dt`.`CreatedBy` AS `CreatedBy`, `dt`.`ModifiedBy` AS `ModifiedBy`, `dt`.`IsArchived` AS `IsArchived`, CAST(`sr`.`CreatedOn` AS DATE) AS `ResultCreatedOn`, `sr`.`PrintsCount` AS `PrintsCount`, `sr`.`CreatedBy` AS `ResultCreatedBy`");
			sb.AppendLine("FROM");
			sb.AppendLine("  (`rotor_db_dbo`.`devicetasks` `dt`");
			// Device tasks join results directly through IdTask, without going through samples or
			// orders.
			sb.AppendLine("  JOIN `rotor_db_dbo`.`sampleresults` `sr` ON ((`dt`.`Id` = `sr`.`IdTask`)))");
			sb.AppendLine("WHERE");
			sb.AppendLine("  ((`sr`.`ResultStatus` = 1) AND (`dt`.`Status` = 2));");

			return new[]
				{
                                sb.ToString()
			};
		}
    }
}
