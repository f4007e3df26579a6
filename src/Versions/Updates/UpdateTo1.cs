/*
 * Supplies a database schema update as SQL text: the overridden GetDBCommands4Update returns
 * forty-six ALTER TABLE statements that rename singular table names to plural ones, followed by
 * one final string that drops and recreates three views over the renamed tables. The views are
 * built first in a StringBuilder, but they are added to the list only after the renames. A caller
 * that runs the entries in list order therefore renames the tables before any view refers to them
 * by their new names.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    /// <summary>
    /// Overrides only GetDBCommands4Update; the other update members stay as Update defines them.
    /// </summary>
    public class UpdateTo1 : Update
    {
        /// <summary>
        /// Метод должен возвращать команды, которые обеспечивают выполнения обновления
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // Collects the three view scripts as one text, one statement per line. Each view is
            // preceded by a drop of any table and any view with the same name, so CREATE VIEW,
            // which has no OR REPLACE here, does not fail on a name already in use.
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("DROP TABLE IF EXISTS `ReportBySample`;");
            _sb.AppendLine("DROP VIEW IF EXISTS `ReportBySample`;");
            _sb.AppendLine("CREATE ALGORITHM = UNDEFINED DEFINER = `root`@`localhost` SQL SECURITY DEFINER VIEW `ReportBySample` AS SELECT");
            // Gives one row per sample order, and Patients is left-joined, so a sample without a
            // patient still appears with null patient columns. For example, a sample with two
            // orders for different methodics gives two rows with the same sid and different mid.
            _sb.AppendLine(" `s`.`Id` AS `sid`, `s`.`Prefix` AS `Prefix`, `s`.`Number` AS `Number`, `s`.`Suffix` AS `Suffix`, `s`.`IdPatient` AS `IdPatient A`, `s`.`SenderInfo` AS `SenderInfo`, `s`.`SenderOrganization` AS `SenderOrganization`, `s`.`SamplingDate` AS `SamplingDate`, `s`.`CreatedOn` AS `CreatedOn`, `b`.`Id` AS `bid`, `b`.`name` AS `name`, `p`.`Info` AS `Info`, `p`.`AdditionalInfo` AS `AdditionalInfo`, `p`.`ExternalId` AS `PatientExtId`, `p`.`Birthday` AS `Birthday`, `p`.`Sex` AS `Sex`, `m`.`name` AS `methodicName`, `m`.`ShortName` AS `ShortName`, `m`.`Status` AS `Status`, `m`.`Code` AS `Code`, `m`.`Description` AS `Description`, `m`.`Id` AS `mid`");
            _sb.AppendLine("FROM");
            _sb.AppendLine("  ((((`Samples` `s`");
            _sb.AppendLine("  LEFT JOIN `Patients` `p` ON ((`s`.`IdPatient` = `p`.`Id`)))");
            _sb.AppendLine("  LEFT JOIN `SampleOrders` `so` ON ((`s`.`Id` = `so`.`IdSample`)))");
            // Methodics and Biomaterials are inner joins, so a row survives only when the order
            // has a matching methodic and the sample has a matching biomaterial. A sample with no
            // order has a null so.IdMethodic, which matches no methodic, so it does not reach the
            // view.
            _sb.AppendLine("  JOIN `Methodics` `m` ON ((`m`.`Id` = `so`.`IdMethodic`)))");
            _sb.AppendLine("  JOIN `Biomaterials` `b` ON ((`b`.`Id` = `s`.`IdBiomaterial`)));");

            _sb.AppendLine("DROP TABLE IF EXISTS `SampleResult_ByTask`;");
            _sb.AppendLine("DROP VIEW IF EXISTS `SampleResult_ByTask`;");
            _sb.AppendLine("CREATE ALGORITHM = UNDEFINED DEFINER = `root`@`localhost` SQL SECURITY DEFINER VIEW `SampleResult_ByTask` AS SELECT");
            // Each sample result appears with its sample number parts and the methodic of its
            // order. All three joins are inner, so a result whose order, sample or methodic is
            // missing is left out.
            _sb.AppendLine("  `sr`.`Id` AS `Id`, `sr`.`IdOrder` AS `IdOrder`, `sr`.`IdTask` AS `IdTask`, `sr`.`ResultStatus` AS `ResultStatus`, `sr`.`CreatedOn` AS `CreatedOn`, `sr`.`ModifiedOn` AS `ModifiedOn`, `sr`.`CreatedBy` AS `CreatedBy`, `sr`.`ModifiedBy` AS `ModifiedBy`, `s`.`Prefix` AS `Prefix`, `s`.`Number` AS `Number`, `s`.`Suffix` AS `Suffix`, `m`.`ShortName` AS `MethodicName`, `m`.`Id` AS `IdMethodic`, `s`.`Id` AS `IdSample`");
            _sb.AppendLine("FROM");
            _sb.AppendLine("  (((`rotor_db_dbo`.`sampleresults` `sr`");
            _sb.AppendLine("  JOIN `rotor_db_dbo`.`SampleOrders` `so` ON ((`sr`.`IdOrder` = `so`.`Id`)))");
            _sb.AppendLine("  JOIN `rotor_db_dbo`.`Samples` `s` ON ((`so`.`IdSample` = `s`.`Id`)))");
            _sb.AppendLine("  JOIN `rotor_db_dbo`.`Methodics` `m` ON ((`so`.`IdMethodic` = `m`.`Id`)))");
            _sb.AppendLine("WHERE");
            // Results with ResultStatus 3 are excluded, and a null ResultStatus is excluded too,
            // because a comparison with null is never true.
            _sb.AppendLine("  (`sr`.`ResultStatus` <> 3);");

            _sb.AppendLine("DROP TABLE IF EXISTS `Sample_Patient`;");
            _sb.AppendLine("DROP VIEW IF EXISTS `Sample_Patient`;");
            _sb.AppendLine("CREATE ALGORITHM = UNDEFINED DEFINER = `root`@`localhost` SQL SECURITY DEFINER VIEW `Sample_Patient` AS SELECT");
            // Gives one row per sample with its biomaterial name and, when a patient is linked,
            // the patient's data; PatientInfo and PatientInfoEx rename the Info and AdditionalInfo
            // columns of Patients.
            _sb.AppendLine("  `s`.`Id` AS `Id`, `s`.`Prefix` AS `Prefix`, `s`.`Number` AS `Number`, `s`.`Suffix` AS `Suffix`, `s`.`IdBiomaterial` AS `IdBiomaterial`, `b`.`name` AS `BiomaterialName`, `s`.`SenderInfo` AS `SenderInfo`, `s`.`SenderOrganization` AS `SenderOrganization`, `s`.`SamplingDate` AS `SamplingDate`, `s`.`CreatedOn` AS `CreatedOn`, `s`.`ModifiedOn` AS `ModifiedOn`, `s`.`CreatedBy` AS `CreatedBy`, `s`.`ModifiedBy` AS `ModifiedBy`, `s`.`IdPatient` AS `IdPatient`, `p`.`Info` AS `PatientInfo`, `p`.`AdditionalInfo` AS `PatientInfoEx`, `p`.`ExternalId` AS `PatientExtId`");
            _sb.AppendLine("FROM");
            _sb.AppendLine("  ((`rotor_db_dbo`.`Samples` `s`");
            _sb.AppendLine("  LEFT JOIN `rotor_db_dbo`.`Patients` `p` ON ((`s`.`IdPatient` = `p`.`Id`)))");
            // This is an inner join, so a sample whose IdBiomaterial matches no Biomaterials row
            // is not listed, while a missing patient only leaves the patient columns null.
            _sb.AppendLine("JOIN `ROTOR_DB_dbo`.`Biomaterials` `b` ON ((`b`.`Id` = `s`.`IdBiomaterial`)));");



            // Each rename is its own list entry, one statement per string, in the order given; the
            // new names are the ones the views above use, such as Samples, Patients and Methodics.
            var lstRes = new List<string>();
            lstRes.Add("ALTER TABLE AnalisysTemplate RENAME `AnalisysTemplates`;");
            lstRes.Add("ALTER TABLE Biomaterial RENAME `Biomaterials`;");
            lstRes.Add("ALTER TABLE Channel RENAME `Channels`;");
            lstRes.Add("ALTER TABLE ChannelSetting RENAME `ChannelSettings`;");
            lstRes.Add("ALTER TABLE ConfigurableParameter RENAME `ConfigurableParameters`;");
            lstRes.Add("ALTER TABLE Device RENAME `Devices`;");
            lstRes.Add("ALTER TABLE DeviceModel RENAME `DeviceModels`;");
            lstRes.Add("ALTER TABLE DeviceTask RENAME `DeviceTasks`;");
            lstRes.Add("ALTER TABLE DeviceTaskMethodic RENAME `DeviceTaskMethodics`;");
            lstRes.Add("ALTER TABLE DeviceTaskMethodicPosition RENAME `DeviceTaskMethodicPositions`;");
            lstRes.Add("ALTER TABLE EnumerableValue RENAME `EnumerableValues`;");
            lstRes.Add("ALTER TABLE FilterFunction RENAME `FilterFunctions`;");
            lstRes.Add("ALTER TABLE FilterFunctionParameter RENAME `FilterFunctionParameters`;");
            lstRes.Add("ALTER TABLE FilterFunctionParameterValue RENAME `FilterFunctionParameterValues`;");
            lstRes.Add("ALTER TABLE Graph RENAME `Graphs`;");
            lstRes.Add("ALTER TABLE GraphComponent RENAME `GraphComponents`;");
            lstRes.Add("ALTER TABLE GraphComponentValue RENAME `GraphComponentValues`;");
            lstRes.Add("ALTER TABLE MatrixClauseColumn RENAME MatrixClauseColumns;");
            lstRes.Add("ALTER TABLE MatrixClauseColumnThreasholdValue RENAME MatrixClauseColumnThreasholdValues;");
            lstRes.Add("ALTER TABLE MatrixClauseValue RENAME MatrixClauseValues;");
            lstRes.Add("ALTER TABLE MatrixRecord RENAME MatrixRecords;");
            lstRes.Add("ALTER TABLE MatrixResultColumn RENAME MatrixResultColumns;");
            lstRes.Add("ALTER TABLE MatrixResultValue RENAME MatrixResultValues;");
            lstRes.Add("ALTER TABLE MatrixSource RENAME MatrixSources;");
            lstRes.Add("ALTER TABLE Methodic RENAME `Methodics`;");
            lstRes.Add("ALTER TABLE MethodicBiomaterial RENAME `MethodicBiomaterials`;");
            lstRes.Add("ALTER TABLE MethodicCompatibility RENAME `MethodicCompatibilities`;");
            lstRes.Add("ALTER TABLE MethodicGroup RENAME `MethodicGroups`;");
            lstRes.Add("ALTER TABLE Patient RENAME `Patients`;");
            lstRes.Add("ALTER TABLE ReactionMix RENAME `ReactionMixes`;");
            lstRes.Add("ALTER TABLE Reagent RENAME `Reagents`;");
            lstRes.Add("ALTER TABLE ReagentSerie RENAME `ReagentSeries`;");
            lstRes.Add("ALTER TABLE Resource RENAME `Resources`;");
            lstRes.Add("ALTER TABLE ResultCalculationFunction RENAME `ResultCalculationFunctions`;");
            lstRes.Add("ALTER TABLE ResultFunctionParameter RENAME `ResultFunctionParameters`;");
            lstRes.Add("ALTER TABLE ResultFunctionParameterValue RENAME `ResultFunctionParameterValues`;");
            lstRes.Add("ALTER TABLE ResultInterpretationMatrix RENAME `ResultInterpretationMatrices`;");
            lstRes.Add("ALTER TABLE RunResult RENAME `RunResults`;");
            lstRes.Add("ALTER TABLE RunResultSet RENAME `RunResultSets`;");
            lstRes.Add("ALTER TABLE Sample RENAME `Samples`;");
            lstRes.Add("ALTER TABLE SampleOrder RENAME `SampleOrders`;");
            lstRes.Add("ALTER TABLE SampleResult RENAME `SampleResults`;");
            lstRes.Add("ALTER TABLE SampleResultSet RENAME `SampleResultSets`;");
            lstRes.Add("ALTER TABLE SerieValue RENAME `SerieValues`;");
            lstRes.Add("ALTER TABLE Test RENAME `Tests`;");
            lstRes.Add("ALTER TABLE `User` RENAME `Users`;");

            // All three view definitions go in as one last entry, so they come after every rename
            // in the returned sequence.
            lstRes.Add(_sb.ToString());
            return lstRes;
        }
    }


}
