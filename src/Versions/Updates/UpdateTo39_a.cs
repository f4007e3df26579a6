/*
 * Rebuilds the resultlist view as one MySQL statement, returned as the step's single command. Each
 * row is one sampleresultsets value, traced through its result, order and sample to the
 * biomaterial, patient, task methodic, reagent series, methodic, methodic group and compatibility.
 * Every column gets a flat prefixed alias.
 */
using System.Collections.Generic;
using System.Text;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo39_a : Update2VersionBase.Update
    {   
       public override IEnumerable<string> GetDBCommands4Update()
        { StringBuilder sb = new StringBuilder("");
            // CREATE OR REPLACE overwrites an existing resultlist view instead of failing. With
            // SQL SECURITY DEFINER, the view reads the tables with the rights of the definer
            // account named here, not those of the querying user.
            sb.AppendLine("CREATE OR REPLACE ALGORITHM=UNDEFINED DEFINER=`root`@`localhost` SQL SECURITY DEFINER VIEW `resultlist` AS ");
sb.AppendLine("select `samples`.`Id` AS `SampleId`, ");
sb.AppendLine("`samples`.`Prefix` AS `SamplePrefix`, ");
sb.AppendLine("`samples`.`Number` AS `SampleNumber`, ");
sb.AppendLine("`samples`.`Suffix` AS `SampleSuffix`, ");
sb.AppendLine("`samples`.`AdditionalInfo` AS `SampleAdditionalInfo`, ");
sb.AppendLine("`samples`.`SenderInfo` AS `SampleSenderInfo`, ");
sb.AppendLine("`samples`.`SenderOrganization` AS `SampleSenderOrganization`, ");
sb.AppendLine("`samples`.`SamplingDate` AS `SampleSamplingDate`, ");
sb.AppendLine("`samples`.`CreatedOn` AS `SampleRegisterDate`, ");
sb.AppendLine("`biomaterials`.`Id` AS `BiomaterialId`, ");
sb.AppendLine("`biomaterials`.`Name` AS `BiomaterialName`, ");
sb.AppendLine("`patients`.`Id` AS `PatientId`, ");
sb.AppendLine("`patients`.`Info` AS `PatientInfo`, ");
sb.AppendLine("`patients`.`AdditionalInfo` AS `PatientAdditionalInfo`, ");
sb.AppendLine("`patients`.`ExternalId` AS `PatientExternalId`, ");
sb.AppendLine("`patients`.`Sex` AS `PatientSex`, ");
sb.AppendLine("`patients`.`Birthday` AS `PatientBirthday`, ");
sb.AppendLine("`methodics`.`Id` AS `MethodicId`, ");
sb.AppendLine("`methodics`.`Name` AS `MethodicName`, ");
sb.AppendLine("`methodics`.`ShortName` AS `MethodicShortName`, ");
sb.AppendLine("`methodics`.`Description` AS `MethodicDescription`, ");
sb.AppendLine("`methodics`.`Code` AS `MethodicCode`, ");
sb.AppendLine("`methodicgroups`.`Id` AS `MethodicGroupId`, ");
sb.AppendLine("`methodicgroups`.`Name` AS `MethodicGroupName`, ");
sb.AppendLine("`methodiccompatibilities`.`Id` AS `MethodicCompatibilitieId`, ");
sb.AppendLine("`methodiccompatibilities`.`Name` AS `MethodicCompatibilitieName`, ");
sb.AppendLine("`reagentseries`.`Serie` AS `ReagentSerie`, ");
sb.AppendLine("`sampleresults`.`Id` AS `SampleResultId`, ");
sb.AppendLine("`sampleresultsets`.`ResultValue` AS `SampleResultSetResultValue`, ");
// Correlated subquery that looks up the test name for the row's IdTest. When no tests row matches,
// the column is NULL and the row is still kept.
sb.AppendLine("(select `name` from `tests` where `tests`.`id` = `sampleresultsets`.`IdTest`) AS `SampleResultSetResultName` ");
// Every join here is inner except the one to patients, so a result appears only if its order,
// sample, biomaterial, task methodic, series, methodic, group and compatibility rows all exist.
sb.AppendLine("from ((((((((((`sampleresultsets` join `sampleresults` ");
sb.AppendLine("on((`sampleresultsets`.`IdResult` = `sampleresults`.`Id`))) ");
sb.AppendLine("join `sampleorders` on((`sampleresults`.`IdOrder` = `sampleorders`.`Id`))) ");
sb.AppendLine("join `samples` on((`sampleorders`.`IdSample` = `samples`.`Id`))) ");
// Left join: a sample without a patient still yields rows, with all Patient columns NULL.
sb.AppendLine("left join `patients` on((`samples`.`IdPatient` = `patients`.`Id`))) ");
sb.AppendLine("join `biomaterials` on((`samples`.`IdBiomaterial` = `biomaterials`.`Id`))) ");
sb.AppendLine("join `devicetaskmethodics` on((`sampleorders`.`IdTaskMethodic` = `devicetaskmethodics`.`Id`))) ");
sb.AppendLine("join `reagentseries` on((`devicetaskmethodics`.`IdSerie` = `reagentseries`.`Id`))) ");
sb.AppendLine("join `methodics` on((`devicetaskmethodics`.`IdMethodic` = `methodics`.`Id`))) ");
sb.AppendLine("join `methodicgroups` on((`methodics`.`IdGroup` = `methodicgroups`.`Id`))) ");
sb.AppendLine("join `methodiccompatibilities` on((`methodics`.`IdCompatibility` = `methodiccompatibilities`.`Id`)))");


            // AppendLine puts a line break after each fragment, and the whole view text goes out
            // as one command.
            return new string[]
            {
              sb.ToString()
            };
        }

    }
}
