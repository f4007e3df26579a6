/*
 * Redefines the sample_patient view and adds an update step that always fails. The view lists each
 * sample with its biomaterial name and, when a patient is linked, the patient's info, additional
 * info and external Id. The failing step overrides FreeStyleUpdate to throw unconditionally.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo57_ds : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var sb = new StringBuilder();
            // ALTER VIEW requires sample_patient to exist already, and it replaces the view's
            // column list and query in full.
            sb.AppendLine("ALTER VIEW `rotor_db_dbo`.`sample_patient`");
            sb.AppendLine("AS");
            sb.AppendLine("SELECT `s`.`Id` AS `Id`");
            sb.AppendLine("     , `s`.`Prefix` AS `Prefix`");
            sb.AppendLine("     , `s`.`Number` AS `Number`");
            sb.AppendLine("     , `s`.`Suffix` AS `Suffix`");
            sb.AppendLine("     , `s`.`IdBiomaterial` AS `IdBiomaterial`");
            sb.AppendLine("     , `b`.`Name` AS `BiomaterialName`");
            sb.AppendLine("     , `s`.`SenderInfo` AS `SenderInfo`");
            sb.AppendLine("     , `s`.`SenderOrganization` AS `SenderOrganization`");
            sb.AppendLine("     , `s`.`SamplingDate` AS `SamplingDate`");
            sb.AppendLine("     , `s`.`CreatedOn` AS `CreatedOn`");
            sb.AppendLine("     , `s`.`ModifiedOn` AS `ModifiedOn`");
            sb.AppendLine("     , `s`.`CreatedBy` AS `CreatedBy`");
            sb.AppendLine("     , `s`.`ModifiedBy` AS `ModifiedBy`");
            sb.AppendLine("     , `s`.`IdPatient` AS `IdPatient`");
            // Patient columns carry a Patient prefix because a view cannot have two columns named
            // AdditionalInfo; the sample's own AdditionalInfo keeps its name.
            sb.AppendLine("     , `p`.`Info` AS `PatientInfo`");
            sb.AppendLine("     , `p`.`AdditionalInfo` AS `PatientInfoEx`");
            sb.AppendLine("     , `p`.`ExternalId` AS `PatientExtId`");
            sb.AppendLine("     , `s`.`AdditionalInfo` AS `AdditionalInfo`");
            sb.AppendLine("FROM");
            sb.AppendLine("  ((`samples` `s`");
            // The LEFT JOIN keeps samples without a patient, with NULL patient columns. The inner
            // join to biomaterials drops samples whose IdBiomaterial matches no row.
            sb.AppendLine("LEFT JOIN `patients` `p`");
            sb.AppendLine("ON ((`s`.`IdPatient` = `p`.`Id`)))");
            sb.AppendLine("JOIN `biomaterials` `b`");
            sb.AppendLine("ON ((`b`.`Id` = `s`.`IdBiomaterial`)));");

            return new[] { sb.ToString() };
        }
    }

    public class UpdateToTest : Update
    {
        /// <summary>
        /// Every call throws an Exception with the message "Update failed", so the caller always
        /// sees this step fail.
        /// </summary>
        public override void FreeStyleUpdate()
        {
            throw new Exception("Update failed");
        }
    }
}
