/*
 * Plain data classes for the contents of a methodic package. MethodicDescription is the root and
 * holds lists of reagents, parameters, channel settings, graphs, tests, reaction mixes and
 * interpretation matrices. Classes such as MethodicGroupDescription, BiomaterialDescription and
 * FilterFunctionDescription stand apart and are named from other objects through long id fields
 * such as IdMethodicGroup. Constructors create every list empty, and nullable ids mark links that
 * may be absent. ChannelSettingsDescription is the one class with behaviour: it records whether
 * its values changed since the last reset.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MethodicDescriptionLib
{
    // The description classes of a methodic package. XmlSerializer reads them with its default
    // names; the suffixes 1 and 2 hold the text in language 1 (English) and language 2.

    // Every description carries the package Id that its database row keeps.
    public interface IDescription
    {
        /// <summary>
        /// Lets code handle any description by its Id alone, whatever its class.
        /// </summary>
        long Id { get; set; }
    }

    /// <summary>
    /// Here and in the enums below, explicit values fix each member's number wherever it is stored
    /// or cast; XmlSerializer itself writes the member name, e.g. Blocked, so renaming a member
    /// changes what a package must contain.
    /// </summary>
    public enum E_MethodicStatus
    {
        Active = 0,
        Blocked = 1
    }

    // Same codes as DataAccess.Enums.BiomaterialType.
    public enum BiomaterialSystemType
    {
        NotDetermined = 0,
        Simple = 1
    }

    // Same codes as the E_ValueType read back from Test.Type.
    public enum TestValueType
    {
        Numeric = 0,
        Binary = 1,
        Enumerable = 2
    }

    public enum ParameterValueType
    {
        Numeric = 0,
        Text = 1,
        Boolean = 2
    }

    public enum ReagentType
    {
        Sample = 0,
        PositiveControl = 1,
        NegativeControl = 2,
        Calibrator = 3
    }

    public enum ReagentConstraint
    {
        None = 0,
        Required = 1,
        Optional = 2
    }

    public enum GraphComponentType
    {
        Line = 0,
        Points = 1,
        Threshold = 2
    }

    public enum DashType
    {
        Solid = 0,
        Dash = 1,
        Dot = 2
    }

    public enum ThicknessType
    {
        Thin = 0,
        Normal = 1,
        Thick = 2
    }

    public class MethodicDescription : IDescription
    {
        /// <summary>
        /// All nine lists start empty, so an element missing from the package leaves its list empty
        /// rather than null.
        /// </summary>
        public MethodicDescription()
        {
            Reagents = new List<ReagentDescription>();
            ConfigurableParameters = new List<ConfigurableParameterDescription>();
            ChannelsSettings = new List<ChannelSettingsDescription>();
            Graphs = new List<GraphDescription>();
            Tests = new List<TestDescription>();
            ReactionMixes = new List<ReactionMixDescription>();
            Matrixes = new List<ResultInterpretationMatrixDescription>();
            FilterFunctionParameterValues = new List<FilterFunctionParameterValueDescription>();
            BiomaterialIds = new List<long>();
        }

        public long Id { get; set; }
        // Deploy password: empty means the methodic is free to import.
        public string Key { get; set; }
        // Set by the reader from the CRC of the package entry.
        public long Version { get; set; }
        public long IdMethodicCmptGroup { get; set; }
        /// <summary>
        /// Null when the methodic has no filter function; IdMethodicGroup and IdMethodicCmptGroup,
        /// by contrast, are plain longs and hold zero when unset.
        /// </summary>
        public long? IdFilterFunction { get; set; }
        public long IdMethodicGroup { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string ShortName1 { get; set; }
        public string ShortName2 { get; set; }
        public string Code { get; set; }
        public string PrintTemplateFileName1 { get; set; }
        public string PrintTemplateFileName2 { get; set; }
        /// <summary>
        /// Not nullable: when the package omits it, it keeps DateTime.MinValue.
        /// </summary>
        public DateTime PublicationDate { get; set; }
        public bool IsAllowReuseCalibration { get; set; }
        public E_MethodicStatus Status { get; set; }
        public List<ReagentDescription> Reagents { get; set; }
        public List<ConfigurableParameterDescription> ConfigurableParameters { get; set; }
        public List<ChannelSettingsDescription> ChannelsSettings { get; set; }
        public List<GraphDescription> Graphs { get; set; }
        public List<TestDescription> Tests { get; set; }
        public List<ReactionMixDescription> ReactionMixes { get; set; }
        public List<ResultInterpretationMatrixDescription> Matrixes { get; set; }
        public List<FilterFunctionParameterValueDescription> FilterFunctionParameterValues { get; set; }
        /// <summary>
        /// Only ids are kept; the root holds no BiomaterialDescription objects, so resolving them
        /// is left to the code that reads the package.
        /// </summary>
        public List<long> BiomaterialIds { get; set; }
        /// <summary>
        /// Unlike the lists it is not created in the constructor, so it stays null when the package
        /// has no such element.
        /// </summary>
        public ResultCalculationFunctionDescription ResultCalculationFunction { get; set; }
    }

    public class BiomaterialDescription : IDescription
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Designation { get; set; }
        public BiomaterialSystemType SystemType { get; set; }
    }

    public class MethodicGroupDescription : IDescription
    {
        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
    }

    public class EnumerableValueDescription : IDescription
    {
        public long Id { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Designation { get; set; }
        public string Code { get; set; }
    }

    public class FilterFunctionDescription : IDescription
    {
        public FilterFunctionDescription()
        {
            Parameters = new List<FilterFunctionParameterDescription>();
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public string DeviceModelName { get; set; }
        public string Description { get; set; }
        public string ExePath { get; set; }
        public string ClassPath { get; set; }
        /// <summary>
        /// Starts empty; the values a methodic gives these parameters are in
        /// MethodicDescription.FilterFunctionParameterValues, each naming its parameter by
        /// IdParameter.
        /// </summary>
        public List<FilterFunctionParameterDescription> Parameters { get; set; }
    }

    public class FilterFunctionParameterDescription : IDescription
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Designation { get; set; }
    }

    public class FilterFunctionParameterValueDescription : IDescription
    {
        public long Id { get; set; }
        public long IdParameter { get; set; }
        /// <summary>
        /// Kept as text; nothing here converts it.
        /// </summary>
        public string ParameterValue { get; set; }
    }

    public class MethodicCompatibilityDescription : IDescription
    {
        // Rotor switches this off at start: it has no use for per-device information.
        public static bool LoadDeviceInfo { get; set; }

        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public long IdAnalisysTemplate { get; set; }
    }

    public class AnalisysTemplateDescription : IDescription
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string DeviceModelName { get; set; }
    }

    public class MatrixAutoFillFunctionDescription : IDescription
    {
        public MatrixAutoFillFunctionDescription()
        {
            Values = new List<MatrixAutoFillValueDescription>();
        }

        public long Id { get; set; }
        public string ClassPath { get; set; }
        public string ExePath { get; set; }
        public bool IsForEnumTest { get; set; }
        public List<MatrixAutoFillValueDescription> Values { get; set; }
    }

    public class MatrixAutoFillValueDescription : IDescription
    {
        public long Id { get; set; }
        public string ValueCode { get; set; }
        public long IdEnumerableValue { get; set; }
    }

    public class ConfigurableParameterDescription : IDescription
    {
        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Designation { get; set; }
        /// <summary>
        /// Kept as text whatever ParameterType says, so turning it into a number or boolean is left
        /// to the code that uses it.
        /// </summary>
        public string Value { get; set; }
        public ParameterValueType ParameterType { get; set; }
        public bool IsSerieValue { get; set; }
    }

    /// <summary>
    /// Change tracking sits in the setters, so it also covers values set by XmlSerializer while
    /// reading.
    /// </summary>
    public class ChannelSettingsDescription : IDescription
    {
        private string channelName;
        private string calculationSettings;
        private bool isChanged;

        public long Id { get; set; }

        // The channel designation.
        public string ChannelName
        {
            get { return channelName; }
            // The flag is OR-ed, so once true it stays true until ResetToNonChanged, even if the
            // old value is set back: "A" to "B" to "A" leaves it true. Setting the same value
            // leaves it as it was. Because the field starts null, the first non-null value,
            // including one read from a package, sets it.
            set { isChanged |= channelName != value; channelName = value; }
        }

        public string CalculationSettings
        {
            get { return calculationSettings; }
            set { isChanged |= calculationSettings != value; calculationSettings = value; }
        }

        /// <summary>
        /// Not written to or read from the package; it reflects only edits to this object in
        /// memory.
        /// </summary>
        [XmlIgnore]
        public bool IsChanged
        {
            get { return isChanged; }
        }

        /// <summary>
        /// Clears only the flag; the current values become the new baseline for later changes.
        /// </summary>
        public void ResetToNonChanged()
        {
            isChanged = false;
        }
    }

    public class ReagentDescription : IDescription
    {
        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Designation { get; set; }
        public ReagentType Type { get; set; }
        public ReagentConstraint Constraint { get; set; }
        /// <summary>
        /// Stored apart from the reagent's place in Reagents; nothing here sorts the list by it.
        /// </summary>
        public int Order { get; set; }
    }

    public class ResultCalculationFunctionDescription : IDescription
    {
        /// <summary>
        /// Both lists start empty.
        /// </summary>
        public ResultCalculationFunctionDescription()
        {
            CalculatedResults = new List<ResultCalculationFunctionResultDescription>();
            CalculatedTests = new List<CalculatedTestDescription>();
        }

        public long Id { get; set; }
        public List<ResultCalculationFunctionResultDescription> CalculatedResults { get; set; }
        public List<CalculatedTestDescription> CalculatedTests { get; set; }
    }

    // A test whose value the calculation function computes.
    public class CalculatedTestDescription : IDescription
    {
        public long Id { get; set; }
    }

    public class ResultCalculationFunctionResultDescription : IDescription
    {
        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Designation { get; set; }
        public ParameterValueType ParameterType { get; set; }
        /// <summary>
        /// The three IsForEach flags are independent booleans; any combination can be set.
        /// </summary>
        public bool IsForEachPoint { get; set; }
        public bool IsForEachChannel { get; set; }
        public bool IsForEachSample { get; set; }
        public bool IsShowWithResults { get; set; }
    }

    public class TestDescription : IDescription
    {
        public TestDescription()
        {
            // Starts empty and holds ids only, not the values themselves.
            AvailableValuesIds = new List<long>();
        }

        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Designation { get; set; }
        public string Unit1 { get; set; }
        public string Unit2 { get; set; }
        public string Code { get; set; }
        public TestValueType TestType { get; set; }
        public List<long> AvailableValuesIds { get; set; }
    }

    public class ReactionMixDescription : IDescription
    {
        public ReactionMixDescription()
        {
            Channels = new List<ChannelDescription>();
        }

        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Designation { get; set; }
        public List<ChannelDescription> Channels { get; set; }
    }

    public class ChannelDescription : IDescription
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int CalibrationPriority { get; set; }
        public bool IsVKO { get; set; }
        public string ChannelBinding1 { get; set; }
        public string ChannelBinding2 { get; set; }
        /// <summary>
        /// Null for a channel with no test.
        /// </summary>
        public long? IdTest { get; set; }
    }

    public class GraphDescription : IDescription
    {
        public GraphDescription()
        {
            Components = new List<GraphComponentDescription>();
        }

        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Designation { get; set; }
        public List<GraphComponentDescription> Components { get; set; }
    }

    public class GraphComponentDescription : IDescription
    {
        public long Id { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Designation { get; set; }
        public GraphComponentType Type { get; set; }
        public DashType DashType { get; set; }
        public ThicknessType ThicknessType { get; set; }
        /// <summary>
        /// A struct, so it is never null; when the package omits it, all four components stay zero.
        /// </summary>
        public ArgbColor StrokeColor { get; set; }
    }

    public class ResultInterpretationMatrixDescription : IDescription
    {
        /// <summary>
        /// All five lists start empty.
        /// </summary>
        public ResultInterpretationMatrixDescription()
        {
            BiomaterialTests = new List<MatrixBiomaterialTestDescription>();
            SourceData = new List<ResultIntepretationMatrixSourceDescription>();
            ClauseColumns = new List<ResultInterpretationMatrixClauseColumnDescription>();
            ResultColumns = new List<ResultInterpretationMatrixResultColumnDescription>();
            Records = new List<ResultInterpretationMatrixRecordDescription>();
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsForReagents { get; set; }
        public List<MatrixBiomaterialTestDescription> BiomaterialTests { get; set; }
        public List<ResultIntepretationMatrixSourceDescription> SourceData { get; set; }
        public List<ResultInterpretationMatrixClauseColumnDescription> ClauseColumns { get; set; }
        public List<ResultInterpretationMatrixResultColumnDescription> ResultColumns { get; set; }
        public List<ResultInterpretationMatrixRecordDescription> Records { get; set; }
    }

    public class MatrixBiomaterialTestDescription : IDescription
    {
        public long Id { get; set; }
        public long IdTest { get; set; }
        /// <summary>
        /// Nullable, unlike IdTest, so an entry may name a test without a biomaterial.
        /// </summary>
        public long? IdBiomaterial { get; set; }
    }

    public class ResultIntepretationMatrixSourceDescription : IDescription
    {
        public long Id { get; set; }
        public string DeviceResultName { get; set; }
        /// <summary>
        /// DeviceResultName, IdResultFunctionParameter and IdTest are all optional; nothing in this
        /// class requires exactly one of them to be set.
        /// </summary>
        public long? IdResultFunctionParameter { get; set; }
        public long? IdTest { get; set; }
    }

    public class ResultInterpretationMatrixClauseColumnDescription : IDescription
    {
        public long Id { get; set; }
        public long? IdChannel { get; set; }
        public long? IdMatrixSource { get; set; }
        // Either threshold may be missing.
        public ThreasholdValueDescription NegativeThreasholdValue { get; set; }
        public ThreasholdValueDescription PositiveThreasholdValue { get; set; }
        public long? IdReactionMix { get; set; }
        /// <summary>
        /// The column's index is stored with it rather than taken from its place in ClauseColumns;
        /// result columns do the same.
        /// </summary>
        public int Index { get; set; }
    }

    public class ThreasholdValueDescription : IDescription
    {
        public long Id { get; set; }
        public long? IdConfigurableParameter { get; set; }
        public long? IdResultFunctionParameter { get; set; }
        /// <summary>
        /// All three fields are nullable, so any of them may be absent from a package.
        /// </summary>
        public double? ThreasholdValue { get; set; }
    }

    public class ResultInterpretationMatrixResultColumnDescription : IDescription
    {
        public long Id { get; set; }
        public long? IdReagent { get; set; }
        public long? IdTest { get; set; }
        public int Index { get; set; }
        public long? IdMatrixAutoFill { get; set; }
    }

    public class ResultInterpretationMatrixRecordDescription : IDescription
    {
        public ResultInterpretationMatrixRecordDescription()
        {
            // Both lists start empty; each clause value names its column through
            // IdMatrixClauseColumn and each result value through IdMatrixResultColumn.
            RecordClauseValues = new List<ResultInterpretationMatrixClauseValueDescription>();
            RecordResultValues = new List<ResultInterpretationMatrixResultValueDescription>();
        }

        public long Id { get; set; }
        public List<ResultInterpretationMatrixClauseValueDescription> RecordClauseValues { get; set; }
        public List<ResultInterpretationMatrixResultValueDescription> RecordResultValues { get; set; }
    }

    public class ResultInterpretationMatrixClauseValueDescription : IDescription
    {
        public long Id { get; set; }
        public long? IdAvailableValue { get; set; }
        public string ClauseValue { get; set; }
        public long? IdMatrixClauseColumn { get; set; }
    }

    public class ResultInterpretationMatrixResultValueDescription : IDescription
    {
        public long Id { get; set; }
        public long? IdAvailableValue { get; set; }
        public string TestValue1 { get; set; }
        public string TestValue2 { get; set; }
        public long? IdMatrixResultColumn { get; set; }
    }
}
