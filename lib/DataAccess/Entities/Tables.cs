/*
 * Holds the table and column names that query code uses as string constants, so each name is
 * spelled in one place. Most classes are static and give the bare column name for filters on one
 * table. The QualifiedName constants give backtick-quoted `Table`.`Column` identifiers for SQL
 * where several joined tables share a column name such as Id. SamplesTable differs: an instance
 * builds a SubSonic table schema for Sample and hands out its columns as IColumn objects, while
 * its constants stay usable without an instance. The strings are plain constants, so a renamed
 * column has to be changed here as well.
 */
using SubSonic.Schema;

namespace DataAccess.Entities
{
    // Column names of the tables and views for the query builder: XColumn is the bare name,
    // XColumnQualifiedName the name with its table.
    public static class ArchivedSamplesTable
    {
        /// <summary>
        /// Being const, each value is compiled into every caller, so other assemblies that use it
        /// see a changed name only once they are rebuilt.
        /// </summary>
        public const string IdColumnQualifiedName = "`ArchivedSamples`.`Id`";
        public const string IdPatientColumn = "IdPatient";
    }

    public static class ChannelSettingsTable
    {
        public const string IdColumn = "Id";
        public const string IdMethodicColumn = "IdMethodic";
    }

    public static class ChannelsTable
    {
        public const string IdReactionMixColumn = "IdReactionMix";
    }

    public static class ConfigurableParametersTable
    {
        public const string IdColumn = "Id";
        public const string IdMethodicColumn = "IdMethodic";
    }

    public static class DeviceTaskMethodicPositionsTable
    {
        public const string IdSampleColumn = "IdSample";
        public const string IdReagentRepeatColumn = "IdReagentRepeat";
    }

    public static class DeviceTaskMethodicsTable
    {
        /// <summary>
        /// DeviceTaskMethodics carries both forms for IdSerie and IdTask. The bare name serves a
        /// condition on this table alone, and the qualified one a query that joins another table,
        /// such as DeviceTasks, whose Id is also given qualified below.
        /// </summary>
        public const string IdColumnQualifiedName = "`DeviceTaskMethodics`.`Id`";
        public const string IdMethodicColumn = "IdMethodic";
        public const string IdSerieColumn = "IdSerie";
        public const string IdSerieColumnQualifiedName = "`DeviceTaskMethodics`.`IdSerie`";
        public const string IdTaskColumn = "IdTask";
        public const string IdTaskColumnQualifiedName = "`DeviceTaskMethodics`.`IdTask`";
    }

    public static class DeviceTasksTable
    {
        public const string IdColumn = "Id";
        public const string IdColumnQualifiedName = "`DeviceTasks`.`Id`";
    }

    public static class FilterFunctionParametersTable
    {
        public const string IdColumnQualifiedName = "`FilterFunctionParameters`.`Id`";
    }

    public static class FilterFunctionParameterValuesTable
    {
        public const string IdFilterFunctionParameterColumnQualifiedName = "`FilterFunctionParameterValues`.`IdFilterFunctionParameter`";
    }

    public static class GraphComponentsTable
    {
        public const string IdColumn = "Id";
        public const string IdGraphColumn = "IdGraph";
    }

    public static class GraphComponentValuesTable
    {
        public const string IdGraphComponentColumn = "IdGraphComponent";
    }

    public static class GraphsTable
    {
        public const string IdColumn = "Id";
        public const string IdMethodicColumn = "IdMethodic";
    }

    public static class MatrixAutoFillValuesTable
    {
        public const string IdColumnQualifiedName = "`MatrixAutoFillValues`.`Id`";
    }

    public static class MatrixBiomaterialsTable
    {
        public const string IdMatrixColumn = "IdMatrix";
    }

    public static class MatrixClauseColumnsTable
    {
        public const string IdMatrixSourceColumn = "IdMatrixSource";
        /// <summary>
        /// A clause column holds two separate threshold keys, one negative and one positive, so
        /// each has its own constant.
        /// </summary>
        public const string IdNegativeThreasholdValueColumn = "IdNegativeThreasholdValue";
        public const string IdPositiveThreasholdValueColumn = "IdPositiveThreasholdValue";
    }

    public static class MatrixClauseColumnThreasholdValuesTable
    {
        public const string IdColumn = "Id";
    }

    public static class MatrixClauseValuesTable
    {
        public const string IdMatrixRecordColumn = "IdMatrixRecord";
    }

    public static class MatrixRecordsTable
    {
        public const string IdColumn = "Id";
        public const string IdMatrixColumn = "IdMatrix";
    }

    public static class MatrixResultColumnsTable
    {
        public const string IdMatrixColumn = "IdMatrix";
    }

    public static class MatrixResultValuesTable
    {
        public const string IdMatrixRecordColumn = "IdMatrixRecord";
    }

    public static class MatrixSourcesTable
    {
        public const string IdColumn = "Id";
        public const string IdMatrixColumn = "IdMatrix";
    }

    public static class MethodicBiomaterialsTable
    {
        public const string IdMethodicColumn = "IdMethodic";
    }

    public static class MethodicsTable
    {
        public const string PrintTemplateFilePathColumnQualifiedName = "`Methodics`.`PrintTemplateFilePath`";
    }

    public static class ReactionMixesTable
    {
        public const string IdColumn = "Id";
    }

    public static class ReagentRepeatsTable
    {
        public const string IdColumn = "Id";
        public const string IdReagentColumn = "IdReagent";
    }

    public static class ReagentSeriesTable
    {
        public const string IdColumn = "Id";
        public const string StatusColumn = "Status";
    }

    public static class ReagentsTable
    {
        public const string IdColumn = "Id";
        public const string IdMethodicColumn = "IdMethodic";
    }

    public static class ReportBySamplesTable
    {
        /// <summary>
        /// These names mix casing (PatientSex, methodicName, sid) and are used exactly as written;
        /// none of them is derived from an entity type.
        /// </summary>
        public const string BiomaterialNameColumn = "BiomaterialName";
        public const string CodeColumn = "Code";
        public const string CreatedOnColumn = "CreatedOn";
        public const string IdBiomaterialColumn = "IdBiomaterial";
        /// <summary>
        /// The value contains a space and is kept verbatim as the column name.
        /// </summary>
        public const string IdPatientAColumn = "IdPatient A";
        public const string NumberColumn = "Number";
        public const string PatientBirthdayColumn = "PatientBirthday";
        public const string PatientExtIdColumn = "PatientExtId";
        public const string PatientInfoColumn = "PatientInfo";
        public const string PatientInfoExColumn = "PatientInfoEx";
        public const string PatientSexColumn = "PatientSex";
        public const string PrefixColumn = "Prefix";
        public const string SamplingDateColumn = "SamplingDate";
        public const string SenderInfoColumn = "SenderInfo";
        public const string SenderOrganizationColumn = "SenderOrganization";
        public const string ShortNameColumn = "ShortName";
        public const string StatusColumn = "Status";
        public const string SuffixColumn = "Suffix";
        public const string methodicNameColumn = "methodicName";
        public const string sidColumn = "sid";
        /// <summary>
        /// The qualifier here is ReportBySample, which is not the same as the class name, so
        /// qualified names for this source follow that spelling rather than the class.
        /// </summary>
        public const string sidColumnQualifiedName = "`ReportBySample`.`sid`";
    }

    public static class ResultFunctionParametersTable
    {
        public const string IdResultCalculationFunctionColumn = "IdResultCalculationFunction";
    }

    public static class ResultFunctionParameterValuesTable
    {
        public const string IdSampleColumn = "IdSample";
    }

    public static class ResultInterpretationMatricesTable
    {
        public const string IdColumn = "Id";
    }

    public static class Sample_PatientTable
    {
        public const string IdColumnQualifiedName = "`Sample_Patient`.`Id`";
    }

    public static class SampleOrdersTable
    {
        public const string IdColumn = "Id";
        /// <summary>
        /// Both forms of IdSample exist; the qualified one keeps a condition unambiguous once
        /// Samples, SampleResults or other tables with columns of the same name are joined in.
        /// </summary>
        public const string IdMethodicColumnQualifiedName = "`SampleOrders`.`IdMethodic`";
        public const string IdSampleColumn = "IdSample";
        public const string IdSampleColumnQualifiedName = "`SampleOrders`.`IdSample`";
    }

    public static class SampleResultsTable
    {
        public const string IdColumn = "Id";
        public const string IdColumnQualifiedName = "`SampleResults`.`Id`";
        public const string IdOrderColumn = "IdOrder";
        public const string IdOrderColumnQualifiedName = "`SampleResults`.`IdOrder`";
    }

    /// <summary>Also gives the columns of Samples with their lengths.</summary>
    public class SamplesTable
    {
        /// <summary>
        /// The field initializer runs for each new SamplesTable, so every instance builds its own
        /// schema for the Sample entity; code that needs only the constants can read them through
        /// the type without creating an instance.
        /// </summary>
        private readonly ITable table = TableFactory.FromType(typeof(Sample), ROTOR_DB_dboDB.dbo);

        public IColumn Number
        {
            // Each call passes the name string to GetColumn again, so the string must match a
            // column of Sample's schema; no IColumn is stored in a field.
            get { return table.GetColumn("Number"); }
        }

        public IColumn Prefix
        {
            get { return table.GetColumn("Prefix"); }
        }

        public IColumn Suffix
        {
            get { return table.GetColumn("Suffix"); }
        }

        /// <summary>
        /// Being const, these belong to the type and not to the instance, so they are read as
        /// SamplesTable.IdColumn; TableName matches the qualifier used in IdColumnQualifiedName.
        /// </summary>
        public const string CreatedOnColumn = "CreatedOn";
        public const string IdColumn = "Id";
        public const string IdColumnQualifiedName = "`Samples`.`Id`";
        public const string IdPatientColumn = "IdPatient";
        public const string TableName = "Samples";
    }

    public static class SerieValuesTable
    {
        public const string IdConfParamColumn = "IdConfParam";
        public const string IdSerieColumn = "IdSerie";
    }

    /// <summary>
    /// The class keeps the source's lower-case spelling, and all of its constants are qualified, so
    /// each can go straight into a condition on a joined query.
    /// </summary>
    public static class statisticsbypositionsTable
    {
        public const string CreatedByColumnQualifiedName = "`statisticsbypositions`.`CreatedBy`";
        public const string DeviceIdColumnQualifiedName = "`statisticsbypositions`.`DeviceId`";
        public const string MethodicIdColumnQualifiedName = "`statisticsbypositions`.`MethodicId`";
        public const string ModelIdColumnQualifiedName = "`statisticsbypositions`.`ModelId`";
        public const string SerieIdColumnQualifiedName = "`statisticsbypositions`.`SerieId`";
    }

    public static class TestAvailableValuesTable
    {
        public const string IdTestColumn = "IdTest";
    }

    public static class TestsTable
    {
        public const string IdColumn = "Id";
    }
}
