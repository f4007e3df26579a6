/*
 * Defines the methodic-side tables, each class mapped to one table by SubSonicTableNameOverride
 * and derived from EntityBase of itself, so each inherits the query statics, Save and Delete.
 * Methodic is the hub: its child collections run a fresh query on IdMethodic each time they are
 * read, and its references are loaded lazily from their key through Reference. String properties
 * without SubSonicNullString are written as the empty string when null on Save, while those marked
 * with it may stay null. Methodic is the only class here with a settable reference and a
 * BeforeSave, which fills the key from an object that was saved after it was assigned.
 */
using System;
using System.Collections.Generic;
using SubSonic.SqlGeneration.Schema;

namespace DataAccess.Entities
{
    /// <summary>
    /// One methodic row; besides its own columns it exposes lazily loaded references and nine child
    /// collections, all keyed by its Id.
    /// </summary>
    [SubSonicTableNameOverride("Methodics")]
    public class Methodic : EntityBase<Methodic>
    {
        /// <summary>
        /// Cache of the last device model read or assigned; Reference reuses it only while its Id
        /// still equals IdDeviceModel.
        /// </summary>
        private DeviceModel deviceModel;
        private MethodicCompatibility compatibility;
        private ResultCalculationFunction resultCalculationFunction;

        /// <summary>
        /// No SubSonicNullString here, so a null Name (and ShortName below) is saved as the empty
        /// string.
        /// </summary>
        [SubSonicStringLength(255)]
        public string Name { get; set; }
        [SubSonicStringLength(255)]
        public string ShortName { get; set; }
        public int Status { get; set; }
        [SubSonicDefaultSetting(0)]
        public int OldStatus { get; set; }
        /// <summary>
        /// Marked SubSonicNullString, so Code, like Description and PrintTemplateFilePath, keeps a
        /// null through Save.
        /// </summary>
        [SubSonicStringLength(255), SubSonicNullString]
        public string Code { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Description { get; set; }
        /// <summary>
        /// A plain key with no navigation property in this class.
        /// </summary>
        public long IdGroup { get; set; }
        /// <summary>
        /// Non-nullable, so Reference never gets a null key here; a key of 0 is looked up like any
        /// other id.
        /// </summary>
        public long IdCompatibility { get; set; }
        public long IdDeviceModel { get; set; }
        /// <summary>
        /// Nullable keys: null means no reference, and the ResultCalculationFunction getter then
        /// returns null.
        /// </summary>
        public long? IdResultCalculationFunction { get; set; }
        public long? IdLastUsedSerie { get; set; }
        public long? IdFilterFunction { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string PrintTemplateFilePath { get; set; }
        public long Version { get; set; }
        public DateTime PublicationDate { get; set; }
        public int IsAllowReuseCalibration { get; set; }

        /// <summary>
        /// Not a column; setting it stores the object and copies its current Id into IdDeviceModel,
        /// so assigning a model that is not yet saved leaves the key at 0 until BeforeSave.
        /// </summary>
        [SubSonicIgnore]
        public DeviceModel DeviceModel
        {
            // Example: a model assigned with Id 0 is kept while IdDeviceModel is 0; once
            // IdDeviceModel becomes 9, the next read loads the row with Id 9 and replaces the
            // cache.
            get { return Reference(ref deviceModel, IdDeviceModel); }
            set
            {
                deviceModel = value;
                IdDeviceModel = value == null ? 0 : value.Id;
            }
        }

        /// <summary>
        /// Read only: the key must be set through IdCompatibility, and this getter follows it.
        /// </summary>
        public MethodicCompatibility Compatibility
        {
            get { return Reference(ref compatibility, IdCompatibility); }
        }

        /// <summary>
        /// With a null IdResultCalculationFunction, Reference clears the cached object and returns
        /// null; otherwise it loads the row when the cache is empty or points to another id.
        /// </summary>
        public ResultCalculationFunction ResultCalculationFunction
        {
            get { return Reference(ref resultCalculationFunction, IdResultCalculationFunction); }
        }

        /// <summary>
        /// Each read runs a new query and returns a new list; the Id is copied into a local, so the
        /// filter uses the value at call time, and a methodic with Id 0 still queries for
        /// IdMethodic 0.
        /// </summary>
        public IEnumerable<ReagentSerie> ReagentSeries
        {
            get { var id = Id; return Children<ReagentSerie>(o => o.IdMethodic == id); }
        }

        public IEnumerable<ReactionMix> ReactionMixes
        {
            get { var id = Id; return Children<ReactionMix>(o => o.IdMethodic == id); }
        }

        public IEnumerable<Reagent> Reagents
        {
            get { var id = Id; return Children<Reagent>(o => o.IdMethodic == id); }
        }

        public IEnumerable<MethodicBiomaterial> MethodicBiomaterials
        {
            get { var id = Id; return Children<MethodicBiomaterial>(o => o.IdMethodic == id); }
        }

        public IEnumerable<ConfigurableParameter> ConfigurableParameters
        {
            // Same pattern as the other collections: no caching, so callers that enumerate twice
            // should keep the result.
            get { var id = Id; return Children<ConfigurableParameter>(o => o.IdMethodic == id); }
        }

        public IEnumerable<ChannelSetting> ChannelSettings
        {
            get { var id = Id; return Children<ChannelSetting>(o => o.IdMethodic == id); }
        }

        public IEnumerable<Test> Tests
        {
            get { var id = Id; return Children<Test>(o => o.IdMethodic == id); }
        }

        public IEnumerable<DeviceTaskMethodic> DeviceTaskMethodics
        {
            get { var id = Id; return Children<DeviceTaskMethodic>(o => o.IdMethodic == id); }
        }

        public IEnumerable<ArchivedDeviceTaskMethodic> ArchivedDeviceTaskMethodics
        {
            get { var id = Id; return Children<ArchivedDeviceTaskMethodic>(o => o.IdMethodic == id); }
        }

        /// <summary>
        /// Pending replaces the key only when a model is assigned and the key is 0 or less;
        /// example: a model assigned with Id 0 and then saved as Id 17 makes this Save write
        /// IdDeviceModel 17.
        /// </summary>
        protected override void BeforeSave()
        {
            IdDeviceModel = Pending(deviceModel, IdDeviceModel);
        }
    }

    /// <summary>
    /// A link row between a methodic and a biomaterial; it has no navigation properties, only the
    /// two keys.
    /// </summary>
    [SubSonicTableNameOverride("MethodicBiomaterials")]
    public class MethodicBiomaterial : EntityBase<MethodicBiomaterial>
    {
        public long IdMethodic { get; set; }
        public long IdBiomaterial { get; set; }
    }

    /// <summary>
    /// IdAnalisysTemplate is nullable, so a compatibility may have no template row.
    /// </summary>
    [SubSonicTableNameOverride("MethodicCompatibilities")]
    public class MethodicCompatibility : EntityBase<MethodicCompatibility>
    {
        [SubSonicStringLength(255)]
        public string Name { get; set; }
        public long? IdAnalisysTemplate { get; set; }
    }

    [SubSonicTableNameOverride("MethodicGroups")]
    public class MethodicGroup : EntityBase<MethodicGroup>
    {
        [SubSonicStringLength(255)]
        public string Name { get; set; }
    }

    /// <summary>
    /// Name and Designation lack SubSonicNullString and are saved as empty strings when null; Value
    /// may stay null.
    /// </summary>
    [SubSonicTableNameOverride("ConfigurableParameters")]
    public class ConfigurableParameter : EntityBase<ConfigurableParameter>
    {
        public long IdMethodic { get; set; }
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        [SubSonicStringLength(1024)]
        public string Designation { get; set; }
        public int Type { get; set; }
        public int IsSerieValue { get; set; }
        [SubSonicNullString]
        public string Value { get; set; }
    }

    /// <summary>
    /// Designation is the only nullable text here; a null Name is written as the empty string.
    /// </summary>
    [SubSonicTableNameOverride("Reagents")]
    public class Reagent : EntityBase<Reagent>
    {
        public long IdMethodic { get; set; }
        [SubSonicStringLength(255)]
        public string Name { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Designation { get; set; }
        public int Type { get; set; }
        public int RequireConstraint { get; set; }
        public int ReagentsOrder { get; set; }
    }

    /// <summary>
    /// Reagent follows IdReagent through Reference; there is no setter, so the key is changed only
    /// through IdReagent.
    /// </summary>
    [SubSonicTableNameOverride("ReagentRepeats")]
    public class ReagentRepeat : EntityBase<ReagentRepeat>
    {
        private Reagent reagent;

        public long IdReagent { get; set; }

        public Reagent Reagent
        {
            get { return Reference(ref reagent, IdReagent); }
        }
    }

    [SubSonicTableNameOverride("ReactionMixes")]
    public class ReactionMix : EntityBase<ReactionMix>
    {
        public long IdMethodic { get; set; }
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        [SubSonicStringLength(1024)]
        public string Designation { get; set; }

        /// <summary>
        /// Mixes hold their channels through IdReactionMix, one query per read as for the
        /// methodic's collections.
        /// </summary>
        public IEnumerable<Channel> Channels
        {
            get { var id = Id; return Children<Channel>(o => o.IdReactionMix == id); }
        }
    }

    [SubSonicTableNameOverride("Channels")]
    public class Channel : EntityBase<Channel>
    {
        public long IdReactionMix { get; set; }
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        public int CalibrationPriority { get; set; }
        /// <summary>
        /// IsVKO is stored as an int column, not a bool.
        /// </summary>
        public int IsVKO { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string ChannelBinding1 { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string ChannelBinding2 { get; set; }
        public long? IdTestDetecting { get; set; }
    }

    [SubSonicTableNameOverride("ChannelSettings")]
    public class ChannelSetting : EntityBase<ChannelSetting>
    {
        public long IdMethodic { get; set; }
        [SubSonicStringLength(1024)]
        public string ChannelName { get; set; }
        /// <summary>
        /// CalculationSettings has no length attribute and may stay null.
        /// </summary>
        [SubSonicNullString]
        public string CalculationSettings { get; set; }
    }

    [SubSonicTableNameOverride("Tests")]
    public class Test : EntityBase<Test>
    {
        public long IdMethodic { get; set; }
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Designation { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string Unit { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string Code { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Nullable like the methodic's own IdResultCalculationFunction; null means the test has
        /// none.
        /// </summary>
        public long? IdResultCalculationFunction { get; set; }
    }

    [SubSonicTableNameOverride("TestAvailableValues")]
    public class TestAvailableValue : EntityBase<TestAvailableValue>
    {
        public long IdTest { get; set; }
        public long IdEnumerableValue { get; set; }
    }

    [SubSonicTableNameOverride("EnumerableValues")]
    public class EnumerableValue : EntityBase<EnumerableValue>
    {
        [SubSonicStringLength(1024)]
        public string Value { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Designation { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string Code { get; set; }
    }

    [SubSonicTableNameOverride("ResultCalculationFunctions")]
    public class ResultCalculationFunction : EntityBase<ResultCalculationFunction>
    {
        [SubSonicStringLength(1024), SubSonicNullString]
        public string FileName { get; set; }
    }

    [SubSonicTableNameOverride("ResultFunctionParameters")]
    public class ResultFunctionParameter : EntityBase<ResultFunctionParameter>
    {
        /// <summary>
        /// Links a parameter to its result function row; there is no collection of parameters on
        /// ResultCalculationFunction in this code.
        /// </summary>
        public long IdResultCalculationFunction { get; set; }
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        [SubSonicStringLength(1024)]
        public string Designation { get; set; }
        public int Type { get; set; }
        public int IsForEachPoint { get; set; }
        public int IsForEachChannel { get; set; }
        public int IsForEachSample { get; set; }
        public int IsShowWithResults { get; set; }
    }

    /// <summary>A value computed by a methodic's result function for a task methodic (per sample, repeat, mix, channel).</summary>
    [SubSonicTableNameOverride("ResultFunctionParameterValues")]
    public class ResultFunctionParameterValue : EntityBase<ResultFunctionParameterValue>
    {
        public long IdDeviceTaskMethodic { get; set; }
        public long? IdSample { get; set; }
        public long? IdReagentRepeat { get; set; }
        public long? IdReactionMix { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string ChannelName { get; set; }
        [SubSonicStringLength(1024)]
        public string ResultFunctionParameterName { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Value { get; set; }

        /// <summary>
        /// Has no setter, so the empty-string filling on Save skips it; it returns Value unchanged,
        /// null included.
        /// </summary>
        public string DisplayingValue
        {
            get { return Value; }
        }
    }

    [SubSonicTableNameOverride("FilterFunctions")]
    public class FilterFunction : EntityBase<FilterFunction>
    {
        [SubSonicStringLength(255), SubSonicNullString]
        public string Name { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string DeviceModelName { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Description { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string ExePath { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string ClassPath { get; set; }
    }

    [SubSonicTableNameOverride("FilterFunctionParameters")]
    public class FilterFunctionParameter : EntityBase<FilterFunctionParameter>
    {
        /// <summary>
        /// Parameters belong to a filter function, and FilterFunctionParameterValue below ties one
        /// of them to a methodic together with a value.
        /// </summary>
        public long IdFilterFunction { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string Name { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string Designation { get; set; }
    }

    [SubSonicTableNameOverride("FilterFunctionParameterValues")]
    public class FilterFunctionParameterValue : EntityBase<FilterFunctionParameterValue>
    {
        public long IdFilterFunctionParameter { get; set; }
        /// <summary>
        /// The same parameter can carry a different value for each methodic through this key.
        /// </summary>
        public long IdMethodic { get; set; }
        [SubSonicNullString]
        public string Value { get; set; }
    }

    [SubSonicTableNameOverride("AnalisysTemplates")]
    public class AnalisysTemplate : EntityBase<AnalisysTemplate>
    {
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        [SubSonicStringLength(1024)]
        public string DeviceModelName { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string FileName { get; set; }
    }

    [SubSonicTableNameOverride("MatrixAutoFillFunctions")]
    public class MatrixAutoFillFunction : EntityBase<MatrixAutoFillFunction>
    {
        public int IsForEnumTest { get; set; }
        [SubSonicStringLength(1000), SubSonicNullString]
        public string ExePath { get; set; }
        [SubSonicStringLength(1000), SubSonicNullString]
        public string ClassPath { get; set; }
    }

    [SubSonicTableNameOverride("MatrixAutoFillValues")]
    public class MatrixAutoFillValue : EntityBase<MatrixAutoFillValue>
    {
        /// <summary>
        /// Maps an enumerable value to a ValueCode under one auto-fill function; ValueCode has no
        /// SubSonicNullString and is saved as the empty string when null.
        /// </summary>
        public long IdEnumerableValue { get; set; }
        public long IdMatrixAutoFillFunction { get; set; }
        [SubSonicStringLength(255)]
        public string ValueCode { get; set; }
    }

    [SubSonicTableNameOverride("ResultInterpretationMatrices")]
    public class ResultInterpretationMatrix : EntityBase<ResultInterpretationMatrix>
    {
        /// <summary>
        /// IsForReagents is an int flag column alongside the methodic key.
        /// </summary>
        public long IdMethodic { get; set; }
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        public int IsForReagents { get; set; }
    }

    [SubSonicTableNameOverride("MatrixBiomaterials")]
    public class MatrixBiomaterial : EntityBase<MatrixBiomaterial>
    {
        /// <summary>
        /// IdBiomaterial is nullable, so a matrix-test pair may have no biomaterial.
        /// </summary>
        public long IdMatrix { get; set; }
        public long IdTest { get; set; }
        public long? IdBiomaterial { get; set; }
    }

    [SubSonicTableNameOverride("MatrixRecords")]
    public class MatrixRecord : EntityBase<MatrixRecord>
    {
        public long IdMatrix { get; set; }
    }

    [SubSonicTableNameOverride("MatrixSources")]
    public class MatrixSource : EntityBase<MatrixSource>
    {
        public long IdMatrix { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string DeviceResultName { get; set; }
        public long? IdResultFunctionParameter { get; set; }
        public long? IdTest { get; set; }
    }

    [SubSonicTableNameOverride("MatrixClauseValues")]
    public class MatrixClauseValue : EntityBase<MatrixClauseValue>
    {
        public long IdMatrixRecord { get; set; }
        public long IdMatrixClauseColumn { get; set; }
        /// <summary>
        /// Both an optional key and an optional text are stored; neither is required by this class.
        /// </summary>
        public long? IdAvailableValue { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string ClauseValue { get; set; }
    }

    [SubSonicTableNameOverride("MatrixResultValues")]
    public class MatrixResultValue : EntityBase<MatrixResultValue>
    {
        public long IdMatrixRecord { get; set; }
        public long IdMatrixResultColumn { get; set; }
        public long? IdAvailableValue { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string TestValue { get; set; }
    }

    [SubSonicTableNameOverride("MatrixResultColumns")]
    public class MatrixResultColumn : EntityBase<MatrixResultColumn>
    {
        public long IdMatrix { get; set; }
        public long IdTest { get; set; }
        public long? IdReagent { get; set; }
        public long? IdMatrixAutoFillFunction { get; set; }
        /// <summary>
        /// Index is a plain int column; nothing in this class orders by it.
        /// </summary>
        public int Index { get; set; }
    }

    [SubSonicTableNameOverride("MatrixClauseColumns")]
    public class MatrixClauseColumn : EntityBase<MatrixClauseColumn>
    {
        public long IdMatrixSource { get; set; }
        public long? IdChannel { get; set; }
        public long? IdReactionMix { get; set; }
        /// <summary>
        /// Both threshold keys are nullable and point to MatrixClauseColumnThreasholdValue rows.
        /// </summary>
        public long? IdPositiveThreasholdValue { get; set; }
        public long? IdNegativeThreasholdValue { get; set; }
        public int Index { get; set; }
    }

    [SubSonicTableNameOverride("MatrixClauseColumnThreasholdValues")]
    public class MatrixClauseColumnThreasholdValue : EntityBase<MatrixClauseColumnThreasholdValue>
    {
        /// <summary>
        /// Every column of a threshold row is nullable, so an empty row can be saved.
        /// </summary>
        public long? IdConfigurableParameter { get; set; }
        public long? IdResultFunctionParameter { get; set; }
        public double? ThreasholdValue { get; set; }
    }

    [SubSonicTableNameOverride("Graphs")]
    public class Graph : EntityBase<Graph>
    {
        /// <summary>
        /// Graphs belong to a methodic through IdMethodic, and their components through IdGraph
        /// below.
        /// </summary>
        public long IdMethodic { get; set; }
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Designation { get; set; }
    }

    [SubSonicTableNameOverride("GraphComponents")]
    public class GraphComponent : EntityBase<GraphComponent>
    {
        public long IdGraph { get; set; }
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Designation { get; set; }
        /// <summary>"A;R;G;B".</summary>
        [SubSonicStringLength(64), SubSonicNullString]
        public string Color { get; set; }
        /// <summary>
        /// Type, DashType and Thickness are stored as plain ints; their meaning is not defined
        /// here.
        /// </summary>
        public int Type { get; set; }
        public int DashType { get; set; }
        public int Thickness { get; set; }
    }

    /// <summary>A point of a graph component computed for a task methodic.</summary>
    [SubSonicTableNameOverride("GraphComponentValues")]
    public class GraphComponentValue : EntityBase<GraphComponentValue>
    {
        /// <summary>
        /// Keys a component point to both the graph component and the task methodic it was computed
        /// for; Value may stay null.
        /// </summary>
        public long IdGraphComponent { get; set; }
        public long IdDeviceTaskMethodic { get; set; }
        [SubSonicNullString]
        public string Value { get; set; }
    }
}
