/*
 * Maps the device task tables to SubSonic entities: tasks, their methodics and positions, run
 * results, calibrations, reagent series and their per-parameter values. Each entity keeps its
 * foreign keys as plain Id properties. It exposes a referenced row through Reference, which gets a
 * private backing field by ref together with the key, and child rows through Children with a
 * predicate on the child's key. Where a reference also has a setter, assigning it updates the key
 * at once, and BeforeSave recomputes the key through Pending before a save. Only ReagentSerie
 * raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SubSonic.SqlGeneration.Schema;

namespace DataAccess.Entities
{
    [SubSonicTableNameOverride("DeviceModels")]
    public class DeviceModel : EntityBase<DeviceModel>
    {
        [SubSonicStringLength(255)]
        public string Name { get; set; }
    }

    [SubSonicTableNameOverride("Devices")]
    public class Device : EntityBase<Device>
    {
        /// <summary>
        /// This is the backing field for Model; Device has no setter for Model, so its model can be
        /// changed only through IdModel.
        /// </summary>
        private DeviceModel model;

        [SubSonicStringLength(255)]
        public string Name { get; set; }
        public long IdModel { get; set; }
        /// <summary>DeviceStatus: 1 = working.</summary>
        public int Status { get; set; }

        public DeviceModel Model
        {
            get { return Reference(ref model, IdModel); }
        }
    }

    [SubSonicTableNameOverride("DeviceTasks")]
    public class DeviceTask : EntityBase<DeviceTask>
    {
        private Device device;
        private DeviceModel deviceModel;
        private MethodicCompatibility compatibility;

        [SubSonicStringLength(255), SubSonicNullString]
        public string Name { get; set; }
        /// <summary>
        /// IdDevice is nullable, unlike IdDeviceModel, so a task may have a model but no device;
        /// GetCalibrationTaskMethodic of its methodics then returns null.
        /// </summary>
        public long? IdDevice { get; set; }
        public long IdDeviceModel { get; set; }
        public long IdCompatibility { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Comment { get; set; }
        public int RotorIndex { get; set; }
        public int Status { get; set; }
        public int Orientation { get; set; }
        public DateTime? LaunchDate { get; set; }
        /// <summary>
        /// IsArchived is an int flag with a column default of 0.
        /// </summary>
        [SubSonicDefaultSetting(0)]
        public int IsArchived { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        [SubSonicStringLength(255)]
        public string CreatedBy { get; set; }
        [SubSonicStringLength(255)]
        public string ModifiedBy { get; set; }

        public Device Device
        {
            get { return Reference(ref device, IdDevice); }
        }

        /// <summary>
        /// SubSonicIgnore keeps this object property out of the column mapping, so only
        /// IdDeviceModel is stored.
        /// </summary>
        [SubSonicIgnore]
        public DeviceModel DeviceModel
        {
            get { return Reference(ref deviceModel, IdDeviceModel); }
            set
            {
                deviceModel = value;
                // Clearing the reference writes key 0, not null, because IdDeviceModel is not
                // nullable; assigning a model with Id 7 writes 7 at once.
                IdDeviceModel = value == null ? 0 : value.Id;
            }
        }

        [SubSonicIgnore]
        public MethodicCompatibility Compatibility
        {
            get { return Reference(ref compatibility, IdCompatibility); }
            set
            {
                compatibility = value;
                IdCompatibility = value == null ? 0 : value.Id;
            }
        }

        public IEnumerable<DeviceTaskMethodic> DeviceTaskMethodics
        {
            // Id is copied to a local before the predicate is built, so the expression captures
            // that value and not a member of this entity; every Children call in this file follows
            // the same pattern.
            get { var id = Id; return Children<DeviceTaskMethodic>(o => o.IdTask == id); }
        }

        public IEnumerable<SampleResult> SampleResults
        {
            get { var id = Id; return Children<SampleResult>(o => o.IdTask == id); }
        }

        /// <summary>
        /// The setters copy value.Id only at the moment of assignment, so an object assigned while
        /// its own Id was still 0 would leave key 0; here both keys are taken again from Pending
        /// just before saving.
        /// </summary>
        protected override void BeforeSave()
        {
            IdDeviceModel = Pending(deviceModel, IdDeviceModel);
            IdCompatibility = Pending(compatibility, IdCompatibility);
        }
    }

    [SubSonicTableNameOverride("DeviceTaskMethodics")]
    public class DeviceTaskMethodic : EntityBase<DeviceTaskMethodic>
    {
        private Methodic methodic;
        private ReagentSerie serie;
        private DeviceTask task;

        public long IdTask { get; set; }
        public long IdMethodic { get; set; }
        /// <summary>
        /// IdSerie is nullable, so a task methodic may have no reagent serie;
        /// GetCalibrationTaskMethodic then returns null.
        /// </summary>
        public long? IdSerie { get; set; }
        /// <summary>DeviceTaskMethodicStatus.</summary>
        public int Status { get; set; }
        [SubSonicNullString]
        public string ReagentsState { get; set; }
        [SubSonicStringLength(64), SubSonicNullString]
        public string Color { get; set; }
        [SubSonicNullString]
        public string ErrorMessage { get; set; }
        public DateTime CreatedOn { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string CreatedBy { get; set; }

        public Methodic Methodic
        {
            get { return Reference(ref methodic, IdMethodic); }
        }

        public ReagentSerie Serie
        {
            get { return Reference(ref serie, IdSerie); }
        }

        public DeviceTask Task
        {
            get { return Reference(ref task, IdTask); }
        }

        public IEnumerable<DeviceTaskMethodicPosition> DeviceTaskMethodicPositions
        {
            get { var id = Id; return Children<DeviceTaskMethodicPosition>(o => o.IdTaskMethodic == id); }
        }

        public IEnumerable<SampleResult> SampleResults
        {
            get { var id = Id; return Children<SampleResult>(o => o.IdTaskMethodic == id); }
        }

        public IEnumerable<RunResult> RunResults
        {
            get { var id = Id; return Children<RunResult>(o => o.IdTaskMethodic == id); }
        }

        public IEnumerable<ResultFunctionParameterValue> ResultFunctionParameterValues
        {
            get { var id = Id; return Children<ResultFunctionParameterValue>(o => o.IdDeviceTaskMethodic == id); }
        }

        /// <summary>The calibration row of this serie on this task's device (its run may be another task methodic), or null.</summary>
        public CalibrationTaskMethodic GetCalibrationTaskMethodic()
        {
            // Calibration rows are matched on serie and device together. The device is reached
            // through Task, which is checked for null first, so a methodic whose task is
            // unresolved or has no device returns null, like one without a serie.
            var idSerie = IdSerie;
            var idDevice = Task == null ? null : Task.IdDevice;
            if (idSerie == null || idDevice == null)
            {
                return null;
            }
            // The nullable keys are unwrapped into locals so the predicate compares plain long
            // values. For serie 12 on device 3 it matches IdSerie == 12 and IdDevice == 3,
            // whatever task methodic the calibration row points to.
            var s = idSerie.Value;
            var d = idDevice.Value;
            return CalibrationTaskMethodic.SingleOrDefault(o => o.IdSerie == s && o.IdDevice == d);
        }
    }

    [SubSonicTableNameOverride("DeviceTaskMethodicPositions")]
    public class DeviceTaskMethodicPosition : EntityBase<DeviceTaskMethodicPosition>
    {
        private Sample sample;
        private ReagentRepeat reagentRepeat;
        private ReactionMix reactionMix;

        public long IdTaskMethodic { get; set; }
        public int PositionNum { get; set; }
        public int PositionOrder { get; set; }
        /// <summary>
        /// The sample, reagent repeat and reaction mix keys are all nullable, so a position may
        /// hold any combination of them or none.
        /// </summary>
        public long? IdSample { get; set; }
        public long? IdReagentRepeat { get; set; }
        public long? IdReactionMix { get; set; }
        [SubSonicStringLength(64), SubSonicNullString]
        public string Color { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }

        public Sample Sample
        {
            get { return Reference(ref sample, IdSample); }
        }

        public ReagentRepeat ReagentRepeat
        {
            get { return Reference(ref reagentRepeat, IdReagentRepeat); }
        }

        public ReactionMix ReactionMix
        {
            get { return Reference(ref reactionMix, IdReactionMix); }
        }
    }

    /// <summary>The run that calibrates a reagent serie on a device.</summary>
    [SubSonicTableNameOverride("CalibrationTaskMethodics")]
    public class CalibrationTaskMethodic : EntityBase<CalibrationTaskMethodic>
    {
        public long IdDevice { get; set; }
        public long IdSerie { get; set; }
        /// <summary>
        /// GetCalibrationTaskMethodic does not filter on IdTaskMethodic, only on IdSerie and
        /// IdDevice.
        /// </summary>
        public long IdTaskMethodic { get; set; }
        [SubSonicDefaultSetting(0)]
        public short IsForced { get; set; }
    }

    [SubSonicTableNameOverride("RunResults")]
    public class RunResult : EntityBase<RunResult>
    {
        public long IdTask { get; set; }
        public long IdTaskMethodic { get; set; }
        public long? IdReagentRepeat { get; set; }

        public IEnumerable<RunResultSet> RunResultSets
        {
            // RunResultSet refers back to its result through IdResult, so that key is what ties
            // the sets to this result.
            get { var id = Id; return Children<RunResultSet>(o => o.IdResult == id); }
        }
    }

    [SubSonicTableNameOverride("RunResultSets")]
    public class RunResultSet : EntityBase<RunResultSet>
    {
        public long IdResult { get; set; }
        public long IdTest { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string ResultValue { get; set; }
        public bool IsError { get; set; }
        [SubSonicNullString]
        public string ErrorMessage { get; set; }

        public string DisplayingResultValue
        {
            // Returns ResultValue unchanged, null included.
            get { return ResultValue; }
        }
    }

    [SubSonicTableNameOverride("ReagentSeries")]
    public class ReagentSerie : EntityBase<ReagentSerie>, INotifyPropertyChanged
    {
        private Methodic methodic;
        private string serie;
        private DateTime expirationOn;
        private int status;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// IdMethodic raises no PropertyChanged, unlike Serie, ExpirationOn and Status, so
        /// listeners do not see a change of key.
        /// </summary>
        public long IdMethodic { get; set; }

        /// <summary>The lot number.</summary>
        [SubSonicStringLength(255)]
        public string Serie
        {
            get { return serie; }
            // The event is raised on every set, even when the new value equals the old one.
            set { serie = value; Changed("Serie"); }
        }

        public DateTime ExpirationOn
        {
            get { return expirationOn; }
            set { expirationOn = value; Changed("ExpirationOn"); }
        }

        /// <summary>SerieStatus / ReagentSerieStatus: 0 new, 2 expired, 3 expired and handled.</summary>
        public int Status
        {
            get { return status; }
            set { status = value; Changed("Status"); }
        }

        [SubSonicIgnore]
        public Methodic Methodic
        {
            get { return Reference(ref methodic, IdMethodic); }
            set
            {
                methodic = value;
                IdMethodic = value == null ? 0 : value.Id;
            }
        }

        public IEnumerable<DeviceTaskMethodic> DeviceTaskMethodics
        {
            get { var id = Id; return Children<DeviceTaskMethodic>(o => o.IdSerie == id); }
        }

        public IEnumerable<SerieValue> SerieValues
        {
            get { var id = Id; return Children<SerieValue>(o => o.IdSerie == id); }
        }

        public IEnumerable<CalibrationTaskMethodic> CalibrationTaskMethodics
        {
            get { var id = Id; return Children<CalibrationTaskMethodic>(o => o.IdSerie == id); }
        }

        private void Changed(string name)
        {
            // The null check skips raising when no handler is attached; the name passed must equal
            // the property's name for WPF-style bindings to react.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        protected override void BeforeSave()
        {
            // Only the methodic key is refreshed here; Methodic is the one reference of
            // ReagentSerie that has a setter.
            IdMethodic = Pending(methodic, IdMethodic);
        }
    }

    /// <summary>The value of a methodic's configurable parameter for one reagent serie.</summary>
    [SubSonicTableNameOverride("SerieValues")]
    public class SerieValue : EntityBase<SerieValue>
    {
        private ConfigurableParameter confParam;
        private ReagentSerie serie;

        public long IdSerie { get; set; }
        public long IdConfParam { get; set; }
        /// <summary>
        /// The value is kept as a string for every parameter.
        /// </summary>
        [SubSonicNullString]
        public string Value { get; set; }

        [SubSonicIgnore]
        public ConfigurableParameter ConfParam
        {
            get { return Reference(ref confParam, IdConfParam); }
            set
            {
                confParam = value;
                IdConfParam = value == null ? 0 : value.Id;
            }
        }

        [SubSonicIgnore]
        public ReagentSerie Serie
        {
            get { return Reference(ref serie, IdSerie); }
            set
            {
                serie = value;
                IdSerie = value == null ? 0 : value.Id;
            }
        }

        protected override void BeforeSave()
        {
            IdSerie = Pending(serie, IdSerie);
            IdConfParam = Pending(confParam, IdConfParam);
        }
    }
}
