/*
 * Returns a single SQL command that creates or replaces the ResultList view, which puts each
 * stored result value into one row together with its sample, patient, biomaterial, methodic,
 * methodic group, compatibility and reagent serie. The view text is assembled line by line in a
 * StringBuilder and handed back as a one-element array.
 */
using System.Collections.Generic;
using System.Text;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo5 : Update
    {
        /// <summary>
        /// Метод должен возвращать команды, которые обеспечивают выполнения обновления
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // create  view
            StringBuilder _sb = new StringBuilder("");
            // CREATE OR REPLACE lets the command run again over an existing ResultList view
            // without a prior drop.
            _sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_dbo.ResultList AS SELECT");
            // Every column is qualified with the schema and given an alias with a table prefix,
            // such as SampleId or PatientSex, since several tables share column names like Id,
            // name and AdditionalInfo.
            _sb.AppendLine("  `ROTOR_DB_dbo`.`Samples`.`Id` AS `SampleId`, `ROTOR_DB_dbo`.`Samples`.`Prefix` AS `SamplePrefix`, `ROTOR_DB_dbo`.`Samples`.`Number` AS `SampleNumber`, `ROTOR_DB_dbo`.`Samples`.`Suffix` AS `SampleSuffix`, `ROTOR_DB_dbo`.`Samples`.`AdditionalInfo` AS `SampleAdditionalInfo`, `ROTOR_DB_dbo`.`Samples`.`SenderInfo` AS `SampleSenderInfo`, `ROTOR_DB_dbo`.`Samples`.`SenderOrganization` AS `SampleSenderOrganization`, `ROTOR_DB_dbo`.`Samples`.`SamplingDate` AS `SampleSamplingDate`, `ROTOR_DB_dbo`.`Samples`.`CreatedOn` AS `SampleRegisterDate`, `ROTOR_DB_dbo`.`Biomaterials`.`Id` AS `BiomaterialId`, `ROTOR_DB_dbo`.`Biomaterials`.`name` AS `BiomaterialName`, `ROTOR_DB_dbo`.`Patients`.`Id` AS `PatientId`, `ROTOR_DB_dbo`.`Patients`.`Info` AS `PatientInfo`, `ROTOR_DB_dbo`.`Patients`.`AdditionalInfo` AS `PatientAdditionalInfo`, `ROTOR_DB_dbo`.`Patients`.`ExternalId` AS `PatientExternalId`, `ROTOR_DB_dbo`.`Patients`.`Sex` AS `PatientSex`, `ROTOR_DB_dbo`.`Patients`.`Birthday` AS `PatientBirthday`, `ROTOR_DB_dbo`.`Methodics`.`Id` AS `MethodicId`, `ROTOR_DB_dbo`.`Methodics`.`name` AS `MethodicName`, `ROTOR_DB_dbo`.`Methodics`.`ShortName` AS `MethodicShortName`, `ROTOR_DB_dbo`.`Methodics`.`Description` AS `MethodicDescription`, `ROTOR_DB_dbo`.`Methodics`.`Code` AS `MethodicCode`, `ROTOR_DB_dbo`.`MethodicGroups`.`Id` AS `MethodicGroupId`, `ROTOR_DB_dbo`.`MethodicGroups`.`name` AS `MethodicGroupName`, `ROTOR_DB_dbo`.`MethodicCompatibilities`.`Id` AS `MethodicCompatibilitieId`, `ROTOR_DB_dbo`.`MethodicCompatibilities`.`name` AS `MethodicCompatibilitieName`, `ROTOR_DB_dbo`.`ReagentSeries`.`Serie` AS `ReagentSerie`, `ROTOR_DB_dbo`.`SampleResults`.`Id` AS `SampleResultId`, `ROTOR_DB_dbo`.`SampleResultSets`.`ResultValue` AS `SampleResultSetResultValue`");
            _sb.AppendLine("FROM");
            // The view starts from SampleResultSets, so it has one row per result set: a sample
            // result with three result sets yields three rows that share the same SampleResultId.
            _sb.AppendLine("  ((((((((((`ROTOR_DB_dbo`.`SampleResultSets`");
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`SampleResults` ON ((`ROTOR_DB_dbo`.`SampleResultSets`.`IdResult` = `ROTOR_DB_dbo`.`SampleResults`.`Id`)))");
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`SampleOrders` ON ((`ROTOR_DB_dbo`.`SampleResults`.`IdOrder` = `ROTOR_DB_dbo`.`SampleOrders`.`Id`)))");
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`Samples` ON ((`ROTOR_DB_dbo`.`SampleOrders`.`IdSample` = `ROTOR_DB_dbo`.`Samples`.`Id`)))");
            // Only Patients is left-joined, so a sample without a patient still shows, with null
            // patient columns.
            _sb.AppendLine("  LEFT JOIN `ROTOR_DB_dbo`.`Patients` ON ((`ROTOR_DB_dbo`.`Samples`.`IdPatient` = `ROTOR_DB_dbo`.`Patients`.`Id`)))");
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`Biomaterials` ON ((`ROTOR_DB_dbo`.`Samples`.`IdBiomaterial` = `ROTOR_DB_dbo`.`Biomaterials`.`Id`)))");
            // These joins are inner, so a result counts only when its order has a task methodic
            // with a reagent serie and its methodic has both a group and a compatibility; if any
            // of these is missing, the row is dropped.
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`DeviceTaskMethodics` ON ((`ROTOR_DB_dbo`.`SampleOrders`.`IdTaskMethodic` = `ROTOR_DB_dbo`.`DeviceTaskMethodics`.`Id`)))");
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`ReagentSeries` ON ((`ROTOR_DB_dbo`.`DeviceTaskMethodics`.`IdSerie` = `ROTOR_DB_dbo`.`ReagentSeries`.`Id`)))");
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`Methodics` ON ((`ROTOR_DB_dbo`.`DeviceTaskMethodics`.`IdMethodic` = `ROTOR_DB_dbo`.`Methodics`.`Id`)))");
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`MethodicGroups` ON ((`ROTOR_DB_dbo`.`Methodics`.`IdGroup` = `ROTOR_DB_dbo`.`MethodicGroups`.`Id`)))");
            _sb.AppendLine("  JOIN `ROTOR_DB_dbo`.`MethodicCompatibilities` ON ((`ROTOR_DB_dbo`.`Methodics`.`IdCompatibility` = `ROTOR_DB_dbo`.`MethodicCompatibilities`.`Id`)));");

            // The whole view is one statement, so the array has a single entry.
            return new[]
            {
                _sb.ToString()
            };
        }
    }
}
