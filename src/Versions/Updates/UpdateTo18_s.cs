/*
 * Recreates the ReportBySample view, which holds a row for each sample and ordered methodic with
 * patient and biomaterial details. FreeStyleUpdate then asks ReportsManager to update the samples
 * matrix report.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Text;

namespace Rotor.Versions.Updates
{
    class UpdateTo18_s : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");
            //ReportBySample
            sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_dbo.ReportBySample AS SELECT");
            sb.AppendLine("  `s`.`Id` AS `sid`, `s`.`Prefix` AS `Prefix`, `s`.`Number` AS `Number`, `s`.`Suffix` AS `Suffix`, `s`.`IdPatient` AS `IdPatient A`, `s`.`SenderInfo` AS `SenderInfo`, `s`.`SenderOrganization` AS `SenderOrganization`, `s`.`SamplingDate` AS `SamplingDate`, `s`.`CreatedOn` AS `CreatedOn`, `b`.`Id` AS `IdBiomaterial`, `b`.`Name` AS `BiomaterialName`, `p`.`Info` AS `PatientInfo`, `p`.`AdditionalInfo` AS `PatientInfoEx`, `p`.`ExternalId` AS `PatientExtId`, `p`.`Birthday` AS `PatientBirthday`, `p`.`Sex` AS `PatientSex`, `m`.`Name` AS `methodicName`, `m`.`ShortName` AS `ShortName`, `m`.`Status` AS `Status`, `m`.`Code` AS `Code`, `m`.`Description` AS `Description`, `m`.`Id` AS `mid`");
            sb.AppendLine("FROM");
            sb.AppendLine("  ((((`rotor_db_dbo`.`samples` `s`");
            // The patient join is a LEFT JOIN, so samples without a patient still appear, with
            // NULL patient columns.
            sb.AppendLine("  LEFT JOIN `rotor_db_dbo`.`patients` `p` ON ((`s`.`IdPatient` = `p`.`Id`)))");
            sb.AppendLine("  LEFT JOIN `rotor_db_dbo`.`sampleorders` `so` ON ((`s`.`Id` = `so`.`IdSample`)))");
            // This inner join needs a matching order row, so a sample with no orders is dropped
            // even though the order join above is a LEFT JOIN.
            sb.AppendLine("  JOIN `rotor_db_dbo`.`methodics` `m` ON ((`m`.`Id` = `so`.`IdMethodic`)))");
            // A sample whose IdBiomaterial has no matching biomaterial is dropped as well.
            sb.AppendLine("  JOIN `rotor_db_dbo`.`biomaterials` `b` ON ((`b`.`Id` = `s`.`IdBiomaterial`)));");

            return new[] { sb.ToString() };
        }

        public override void FreeStyleUpdate()
        {
            Rotor.Reports.ReportsManager.UpdateSamplesMatrixReport();
        }
    }
}
