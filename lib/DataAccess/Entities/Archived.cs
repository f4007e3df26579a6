/*
 * Declares the archive tables as SubSonic entities. Each class maps to the table named in its
 * SubSonicTableNameOverride attribute, and each property maps to a column. SubSonicStringLength
 * sets a string column's length, SubSonicNullString lets it hold null, and SubSonicDefaultSetting
 * gives its default. Because every class here carries the table attribute, the dbo provider in
 * Database.cs adds each of them to its schema, sorted by class name.
 */
using System;
using SubSonic.SqlGeneration.Schema;

namespace DataAccess.Entities
{
    // Archive copies of finished tasks and their data. Their ids are those of the live rows (no
    // auto-increment), so Save inserts the Id it is given.

    [SubSonicTableNameOverride("ArchivedSamples")]
    public class ArchivedSample : EntityBase<ArchivedSample>
    {
        /// <summary>
        /// Prefix, Suffix and SenderInfo may be null and default to an empty string. Number has no
        /// null attribute.
        /// </summary>
        [SubSonicStringLength(1024), SubSonicNullString, SubSonicDefaultSetting("")]
        public string Prefix { get; set; }
        [SubSonicStringLength(255)]
        public string Number { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString, SubSonicDefaultSetting("")]
        public string Suffix { get; set; }
        /// <summary>
        /// IdBiomaterial is required, while IdPatient is a nullable long.
        /// </summary>
        public long IdBiomaterial { get; set; }
        public long? IdPatient { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString, SubSonicDefaultSetting("")]
        public string SenderInfo { get; set; }
        /// <summary>
        /// Unlike SenderInfo, SenderOrganization lacks SubSonicNullString, so it is not marked
        /// nullable and defaults to an empty string.
        /// </summary>
        [SubSonicStringLength(1025), SubSonicDefaultSetting("")]
        public string SenderOrganization { get; set; }
        public DateTime SamplingDate { get; set; }
    }

    [SubSonicTableNameOverride("ArchivedDeviceTasks")]
    public class ArchivedDeviceTask : EntityBase<ArchivedDeviceTask>
    {
        /// <summary>
        /// IdDevice is nullable, while the model and compatibility ids are required.
        /// </summary>
        public long? IdDevice { get; set; }
        public long IdDeviceModel { get; set; }
        public long IdCompatibility { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Comment { get; set; }
        /// <summary>
        /// RotorIndex, Status and Orientation are stored as plain integers. LaunchDate may be null.
        /// </summary>
        public int RotorIndex { get; set; }
        public int Status { get; set; }
        public DateTime? LaunchDate { get; set; }
        public int Orientation { get; set; }
    }

    [SubSonicTableNameOverride("ArchivedDeviceTaskMethodics")]
    public class ArchivedDeviceTaskMethodic : EntityBase<ArchivedDeviceTaskMethodic>
    {
        public long IdTask { get; set; }
        public long IdMethodic { get; set; }
        public long? IdSerie { get; set; }
        /// <summary>
        /// ReagentsState and ErrorMessage carry only SubSonicNullString, with no length attribute.
        /// </summary>
        [SubSonicNullString]
        public string ReagentsState { get; set; }
        [SubSonicStringLength(64), SubSonicNullString]
        public string Color { get; set; }
        public int Status { get; set; }
        [SubSonicNullString]
        public string ErrorMessage { get; set; }
        /// <summary>
        /// ACreatedOn is a required date, and ACreatedBy is limited to 255 characters.
        /// </summary>
        public DateTime ACreatedOn { get; set; }
        [SubSonicStringLength(255)]
        public string ACreatedBy { get; set; }
    }

    [SubSonicTableNameOverride("ArchivedDeviceTaskMethodicPositions")]
    public class ArchivedDeviceTaskMethodicPosition : EntityBase<ArchivedDeviceTaskMethodicPosition>
    {
        public long IdTaskMethodic { get; set; }
        public int PositionNum { get; set; }
        /// <summary>
        /// All three referenced ids are nullable, so any of them may be empty in a position row.
        /// PositionNum, RowIndex and ColumnIndex are required.
        /// </summary>
        public long? IdReagentRepeat { get; set; }
        public long? IdSample { get; set; }
        public long? IdReactionMix { get; set; }
        [SubSonicStringLength(64), SubSonicNullString]
        public string Color { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
    }

    /// <summary>
    /// Declares only IdReagent beyond whatever EntityBase adds.
    /// </summary>
    [SubSonicTableNameOverride("ArchivedReagentRepeats")]
    public class ArchivedReagentRepeat : EntityBase<ArchivedReagentRepeat>
    {
        public long IdReagent { get; set; }
    }

    [SubSonicTableNameOverride("ArchivedSampleOrders")]
    public class ArchivedSampleOrder : EntityBase<ArchivedSampleOrder>
    {
        public long IdSample { get; set; }
        public long IdMethodic { get; set; }
        public long? IdTaskMethodic { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// Reason may be null, while Status is required.
        /// </summary>
        public int? Reason { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Comments { get; set; }
    }

    /// <summary>
    /// All three ids are required here, unlike the nullable IdTaskMethodic of ArchivedSampleOrder.
    /// </summary>
    [SubSonicTableNameOverride("ArchivedSampleResults")]
    public class ArchivedSampleResult : EntityBase<ArchivedSampleResult>
    {
        public long IdOrder { get; set; }
        public long IdTask { get; set; }
        public long IdTaskMethodic { get; set; }
        public int ResultStatus { get; set; }
        public DateTime ACreatedOn { get; set; }
        [SubSonicStringLength(255)]
        public string ACreatedBy { get; set; }
    }

    /// <summary>
    /// ArchivedSampleResultSet and ArchivedRunResultSet have the same columns and differ only in
    /// the table they map to.
    /// </summary>
    [SubSonicTableNameOverride("ArchivedSampleResultSets")]
    public class ArchivedSampleResultSet : EntityBase<ArchivedSampleResultSet>
    {
        public long IdResult { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string ResultValue { get; set; }
        public bool IsError { get; set; }
        [SubSonicNullString]
        public string ErrorMessage { get; set; }
    }

    [SubSonicTableNameOverride("ArchivedRunResults")]
    public class ArchivedRunResult : EntityBase<ArchivedRunResult>
    {
        public long IdTask { get; set; }
        public long IdTaskMethodic { get; set; }
        /// <summary>
        /// IdReagentRepeat may be null. The task and task methodic ids are required.
        /// </summary>
        public long? IdReagentRepeat { get; set; }
    }

    [SubSonicTableNameOverride("ArchivedRunResultSets")]
    public class ArchivedRunResultSet : EntityBase<ArchivedRunResultSet>
    {
        public long IdResult { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string ResultValue { get; set; }
        public bool IsError { get; set; }
        [SubSonicNullString]
        public string ErrorMessage { get; set; }
    }

    [SubSonicTableNameOverride("ArchivedResultFunctionParameterValues")]
    public class ArchivedResultFunctionParameterValue : EntityBase<ArchivedResultFunctionParameterValue>
    {
        public long IdDeviceTaskMethodic { get; set; }
        public long? IdSample { get; set; }
        public long? IdReagentRepeat { get; set; }
        public long? IdReactionMix { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string ChannelName { get; set; }
        /// <summary>
        /// ResultFunctionParameterName is the only string in this class not marked
        /// SubSonicNullString.
        /// </summary>
        [SubSonicStringLength(1024)]
        public string ResultFunctionParameterName { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Value { get; set; }
    }

    [SubSonicTableNameOverride("ArchivedGraphComponentValues")]
    public class ArchivedGraphComponentValue : EntityBase<ArchivedGraphComponentValue>
    {
        public long IdGraphComponent { get; set; }
        public long IdDeviceTaskMethodic { get; set; }
        /// <summary>
        /// Value may be null and has no length attribute.
        /// </summary>
        [SubSonicNullString]
        public string Value { get; set; }
    }
}
