/*
 * Defines the sample-side tables and the objects the screens edit: samples with their patient and
 * biomaterial, orders, results and their values, plus read-only view rows. Entity classes derive
 * from EntityBase and are saved to their own table, except the view classes Sample_Patient and
 * SampleResult_ByTask, whose RowToSave builds the underlying Sample or SampleResult so only that
 * table's columns are written. References are loaded lazily and may hold objects that are not yet
 * saved; BeforeSave then copies the ids those objects got. SampleWS and PatientWS hold edited
 * texts apart from the entity until Update copies them and saves, and SampleWS saves the sample
 * before its new orders so they can take its id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using DataAccess.Enums;
using SubSonic.SqlGeneration.Schema;

namespace DataAccess.Entities
{
    /// <summary>
    /// Sample rows also carry stamp columns, which EntityBase fills on Save: CreatedOn and
    /// CreatedBy only on insert when still unset, ModifiedOn and ModifiedBy on every save.
    /// </summary>
    [SubSonicTableNameOverride("Samples")]
    public class Sample : EntityBase<Sample>
    {
        private Patient patient;
        private Biomaterial biomaterial;

        /// <summary>The biomaterial of the simple kind (SystemType 1), -1 when there is none; new samples start with it.</summary>
        public static long DefaultIdBiomaterial { get; set; }

        /// <summary>
        /// Every new Sample, including those made by SingleOrNew and by the view classes'
        /// RowToSave, starts with DefaultIdBiomaterial, which copied columns then overwrite.
        /// </summary>
        public Sample()
        {
            IdBiomaterial = DefaultIdBiomaterial;
        }

        [SubSonicStringLength(1024), SubSonicNullString, SubSonicDefaultSetting("")]
        public string Prefix { get; set; }
        /// <summary>
        /// No SubSonicNullString, so a null Number is saved as the empty string; the texts marked
        /// with it may stay null.
        /// </summary>
        [SubSonicStringLength(255)]
        public string Number { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString, SubSonicDefaultSetting("")]
        public string Suffix { get; set; }
        public long? IdPatient { get; set; }
        public long IdBiomaterial { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString, SubSonicDefaultSetting("")]
        public string SenderInfo { get; set; }
        [SubSonicStringLength(1025), SubSonicDefaultSetting("")]
        public string SenderOrganization { get; set; }
        public DateTime SamplingDate { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string AdditionalInfo { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string CreatedBy { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string ModifiedBy { get; set; }

        [SubSonicIgnore]
        public Patient Patient
        {
            // With a null IdPatient this returns null without calling Reference, so the cached
            // patient field is left as it is.
            get { return IdPatient == null ? null : Reference(ref patient, IdPatient); }
            set
            {
                patient = value;
                // An assigned patient that is not yet saved gives IdPatient 0 rather than null;
                // BeforeSave later replaces it with the patient's Id.
                IdPatient = value == null ? (long?)null : value.Id;
            }
        }

        [SubSonicIgnore]
        public Biomaterial Biomaterial
        {
            get { return Reference(ref biomaterial, IdBiomaterial); }
            set
            {
                biomaterial = value;
                IdBiomaterial = value == null ? 0 : value.Id;
            }
        }

        /// <summary>
        /// Returns an empty list without querying while the sample has no positive Id; otherwise a
        /// fresh query on each read.
        /// </summary>
        public IEnumerable<SampleOrder> SampleOrders
        {
            get
            {
                var id = Id;
                return id <= 0 ? new List<SampleOrder>() : Children<SampleOrder>(o => o.IdSample == id);
            }
        }

        public string FullId
        {
            // Plain concatenation; null parts add nothing, so Prefix "A", Number "12" and Suffix
            // null give "A12".
            get { return Prefix + Number + Suffix; }
        }

        public string DisplayingFullId
        {
            // Skips null and empty parts and joins the rest with "-": the same example gives
            // "A-12".
            get { return string.Join("-", new[] { Prefix, Number, Suffix }.Where(o => !string.IsNullOrEmpty(o))); }
        }

        /// <summary>
        /// IdPatient is nullable, so Pending cannot be used for it; a null or non-positive key is
        /// replaced by the assigned patient's Id, for example 0 becomes 42 once that patient has
        /// been saved.
        /// </summary>
        protected override void BeforeSave()
        {
            if (patient != null && (IdPatient ?? 0) <= 0)
            {
                IdPatient = patient.Id;
            }
            IdBiomaterial = Pending(biomaterial, IdBiomaterial);
        }
    }

    /// <summary>
    /// Lets sample rows carry a list of their orders and a flag for whether that list has been
    /// filled.
    /// </summary>
    public interface ISampleWithOrders
    {
        IList<SampleMethodic> Orders { get; }
        bool OrdersInitiated { get; set; }
    }

    /// <summary>A sample with its patient and biomaterial names (view Sample_Patient); it is saved to Samples.</summary>
    [SubSonicTableNameOverride("Sample_Patient")]
    public class Sample_Patient : Sample, ISampleWithOrders, IEditableObject
    {
        /// <summary>
        /// Shallow copy taken by BeginEdit; it shares the Orders list with this object.
        /// </summary>
        private Sample_Patient backup;
        private IList<SampleMethodic> orders = new List<SampleMethodic>();

        [SubSonicStringLength(1024), SubSonicNullString]
        public string BiomaterialName { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string PatientInfo { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string PatientInfoEx { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string PatientExtId { get; set; }

        /// <summary>
        /// Set only by Validate; not a column.
        /// </summary>
        [SubSonicIgnore]
        public bool IsError { get; set; }

        public IList<SampleMethodic> Orders
        {
            get { return orders; }
        }

        [SubSonicIgnore]
        public bool OrdersInitiated { get; set; }

        public event Action<SampleValidateInfo> OnValidate;

        /// <summary>
        /// Redeclared so it queries the view and returns Sample_Patient rows; the other inherited
        /// statics still query and return Sample.
        /// </summary>
        public new static IList<Sample_Patient> Find(Expression<Func<Sample_Patient, bool>> expression)
        {
            return Repository().Find(expression);
        }

        /// <summary>Asks the OnValidate handlers whether the sample may stay as it is; IsError is set when one cancels.</summary>
        public void Validate()
        {
            // All handlers receive the same args object, so IsError takes the Cancel value left
            // after the last handler ran.
            var args = new CancelMessageEventArgs();
            if (OnValidate != null)
            {
                // A sample without CreatedOn (DateTime.MinValue) is validated as if created today,
                // so date-based checks have a date to compare with.
                OnValidate(new SampleValidateInfo(Prefix, Number, Suffix, CreatedOn == DateTime.MinValue ? DateTime.Today : CreatedOn, Id, args));
            }
            IsError = args.Cancel;
        }

        public void BeginEdit()
        {
            // Calling BeginEdit again replaces the earlier backup.
            backup = (Sample_Patient)MemberwiseClone();
        }

        public void CancelEdit()
        {
            if (backup != null)
            {
                // CopyColumns restores only the Samples columns and the new-row state; the view
                // texts need the explicit copies that follow, and IsError, OrdersInitiated and the
                // shared Orders list are not restored.
                CopyColumns(backup, this);
                BiomaterialName = backup.BiomaterialName;
                PatientInfo = backup.PatientInfo;
                PatientInfoEx = backup.PatientInfoEx;
                PatientExtId = backup.PatientExtId;
                backup = null;
            }
        }

        public void EndEdit()
        {
            backup = null;
        }

        /// <summary>
        /// Saving goes through a plain Sample holding the Samples columns, so the view-only texts
        /// are never written; after Save the generated Id and stamps are copied back to this
        /// object.
        /// </summary>
        protected override Sample RowToSave()
        {
            var row = new Sample();
            CopyColumns(this, row);
            return row;
        }
    }

    /// <summary>One order of a sample as the sample lists show it (a row of SampleOrders with its methodic).</summary>
    [SubSonicTableNameOverride("SampleOrders")]
    public class SampleMethodic
    {
        public long Id { get; set; }
        public long MethodicId { get; set; }
        public long SampleId { get; set; }
        public long IdSample { get; set; }
        public long IdTaskMethodic { get; set; }
        public string Code { get; set; }
        public string ShortName { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public MethodicStatus MethodicStatus { get; set; }
    }

    public enum SampleCancelEditMessage
    {
        SampleExists,
        SampleExistsForDate
    }

    /// <summary>
    /// Validation handlers set Cancel to reject the sample and Message to say why.
    /// </summary>
    public class CancelMessageEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public SampleCancelEditMessage Message { get; set; }
    }

    /// <summary>
    /// Immutable snapshot of the identifier being validated; Args is the shared object through
    /// which handlers answer.
    /// </summary>
    public class SampleValidateInfo
    {
        public SampleValidateInfo(string prefix, string number, string suffix, DateTime createdOn, long id, CancelMessageEventArgs args)
        {
            Prefix = prefix;
            Number = number;
            Suffix = suffix;
            CreatedOn = createdOn;
            Id = id;
            Args = args;
        }

        public string Prefix { get; private set; }
        public string Number { get; private set; }
        public string Suffix { get; private set; }
        public DateTime CreatedOn { get; private set; }
        public long Id { get; private set; }
        public CancelMessageEventArgs Args { get; private set; }
    }

    /// <summary>
    /// A sample being registered: the identifier typed in is kept apart from the entity until
    /// UpdateLite copies it over (Update also saves the sample and its new orders).
    /// </summary>
    public class SampleWS
    {
        /// <summary>
        /// The identifier is copied once; later edits of Prefix, Number or Suffix reach the entity
        /// only through UpdateLite or Update.
        /// </summary>
        public SampleWS(Sample entity)
        {
            Entity = entity;
            Prefix = entity.Prefix;
            Number = entity.Number;
            Suffix = entity.Suffix;
        }

        public Sample Entity { get; private set; }

        /// <summary>
        /// Unlike the identifier, Id reads and writes the entity directly.
        /// </summary>
        public long Id
        {
            get { return Entity.Id; }
            set { Entity.Id = value; }
        }

        public string Prefix { get; set; }
        public string Number { get; set; }
        public string Suffix { get; set; }

        public DateTime CreatedOn
        {
            get { return Entity.CreatedOn; }
        }

        /// <summary>All orders of the sample, the new ones among them; null when there are none.</summary>
        public IEnumerable<SampleOrder> SampleOrders { get; set; }

        public void UpdateLite()
        {
            Entity.Prefix = Prefix;
            Entity.Number = Number;
            Entity.Suffix = Suffix;
        }

        /// <summary>
        /// The sample is saved first so it has an Id; each new order then gets Sample set to it,
        /// which copies that Id into IdSample. Orders that IsNew reports as stored are not saved
        /// again.
        /// </summary>
        public void Update()
        {
            UpdateLite();
            Entity.Save();
            if (SampleOrders != null)
            {
                // For orders with a positive Id and an unknown state, IsNew queries the database
                // once per order.
                foreach (var order in SampleOrders.Where(o => o.IsNew()))
                {
                    order.Sample = Entity;
                    order.Save();
                }
            }
        }
    }

    [SubSonicTableNameOverride("Patients")]
    public class Patient : EntityBase<Patient>
    {
        /// <summary>
        /// Info lacks SubSonicNullString, so a null Info is saved as the empty string.
        /// </summary>
        [SubSonicStringLength(1024), SubSonicDefaultSetting("")]
        public string Info { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString, SubSonicDefaultSetting("")]
        public string AdditionalInfo { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString, SubSonicDefaultSetting("")]
        public string ExternalId { get; set; }
        public DateTime? Birthday { get; set; }
        public int Sex { get; set; }
        /// <summary>The patient's identifier in the laboratory information system.</summary>
        [SubSonicStringLength(255), SubSonicNullString]
        public string LisId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string CreatedBy { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string ModifiedBy { get; set; }
    }

    /// <summary>A patient being edited: the texts are copied to the entity by Update, which saves it.</summary>
    public class PatientWS
    {
        /// <summary>
        /// Only the three texts are copied; Birthday, Sex and LisId are edited on the entity
        /// itself.
        /// </summary>
        public PatientWS(Patient entity)
        {
            Entity = entity;
            Info = entity.Info;
            AdditionalInfo = entity.AdditionalInfo;
            ExternalId = entity.ExternalId;
        }

        public Patient Entity { get; private set; }

        public long Id
        {
            get { return Entity.Id; }
        }

        public string Info { get; set; }
        public string AdditionalInfo { get; set; }
        public string ExternalId { get; set; }

        /// <summary>
        /// Overwrites the entity's texts with the edited ones, nulls included, then saves, which
        /// inserts or updates depending on the entity's Id.
        /// </summary>
        public void Update()
        {
            Entity.Info = Info;
            Entity.AdditionalInfo = AdditionalInfo;
            Entity.ExternalId = ExternalId;
            Entity.Save();
        }
    }

    [SubSonicTableNameOverride("Biomaterials")]
    public class Biomaterial : EntityBase<Biomaterial>
    {
        [SubSonicStringLength(1024)]
        public string Name { get; set; }
        [SubSonicStringLength(1024)]
        public string Designation { get; set; }
        /// <summary>
        /// SystemType 1 marks the biomaterial that Sample.DefaultIdBiomaterial is meant to hold.
        /// </summary>
        public int SystemType { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string Code { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        /// <summary>
        /// CreatedBy and ModifiedBy lack SubSonicNullString; on Save they first become empty
        /// strings and are then stamped with the current user.
        /// </summary>
        [SubSonicStringLength(255)]
        public string CreatedBy { get; set; }
        [SubSonicStringLength(255)]
        public string ModifiedBy { get; set; }
    }

    [SubSonicTableNameOverride("SampleOrders")]
    public class SampleOrder : EntityBase<SampleOrder>
    {
        private Sample sample;
        private Methodic methodic;

        public long IdSample { get; set; }
        public long IdMethodic { get; set; }
        public long? IdTaskMethodic { get; set; }
        public int Status { get; set; }
        public int? Reason { get; set; }
        [SubSonicStringLength(1024), SubSonicNullString]
        public string Comments { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string LisUserField { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        [SubSonicStringLength(255)]
        public string CreatedBy { get; set; }
        [SubSonicStringLength(255)]
        public string ModifiedBy { get; set; }

        /// <summary>The assigned sample itself (it may not be saved yet), else the row of IdSample.</summary>
        [SubSonicIgnore]
        public Sample Sample
        {
            // A sample assigned before it is saved has Id 0 and IdSample is then 0 too, so
            // Reference keeps returning the assigned object instead of querying.
            get { return Reference(ref sample, IdSample); }
            set
            {
                sample = value;
                IdSample = value == null ? 0 : value.Id;
            }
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

        // Each result keeps this order, so a deleted order can still be reported with its results.
        public IEnumerable<SampleResult> SampleResults
        {
            get
            {
                var id = Id;
                // Find returns a list, so the Order set on each result below stays on the objects
                // that are returned.
                var results = Children<SampleResult>(o => o.IdOrder == id);
                foreach (var result in results)
                {
                    result.Order = this;
                }
                return results;
            }
        }

        /// <summary>
        /// Example: an order given a new sample (IdSample 0) is saved after that sample got Id 55,
        /// so Pending writes IdSample 55; the methodic key is handled the same way.
        /// </summary>
        protected override void BeforeSave()
        {
            IdSample = Pending(sample, IdSample);
            IdMethodic = Pending(methodic, IdMethodic);
        }
    }

    /// <summary>An order with the task that holds its sample (view SampleOrder_ByTask).</summary>
    [SubSonicTableNameOverride("SampleOrder_ByTask")]
    public class SampleOrder_ByTask : EntityBase<SampleOrder_ByTask>
    {
        /// <summary>
        /// A view row without BeforeSave or navigation; its CreatedBy and ModifiedBy would be saved
        /// as empty strings when null.
        /// </summary>
        public long IdSample { get; set; }
        public long IdMethodic { get; set; }
        public int Status { get; set; }
        public int? Reason { get; set; }
        [SubSonicNullString]
        public string Comments { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        [SubSonicNullString]
        public string LisUserField { get; set; }
        public long IdTask { get; set; }
        public long? IdTaskMethodic { get; set; }
    }

    [SubSonicTableNameOverride("SampleResults")]
    public class SampleResult : EntityBase<SampleResult>
    {
        private SampleOrder order;

        public long IdOrder { get; set; }
        public long IdTask { get; set; }
        public long IdTaskMethodic { get; set; }
        public int ResultStatus { get; set; }
        [SubSonicDefaultSetting(0)]
        public int PrintsCount { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string CreatedBy { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string ModifiedBy { get; set; }

        /// <summary>
        /// The internal setter only stores the object and leaves IdOrder alone; if the object's Id
        /// differs from IdOrder, the next read loads the row of IdOrder instead.
        /// </summary>
        public SampleOrder Order
        {
            get { return Reference(ref order, IdOrder); }
            internal set { order = value; }
        }

        /// <summary>
        /// Runs a new query on each read; SampleResult_ByTask.Results caches it.
        /// </summary>
        public IEnumerable<SampleResultSet> SampleResultSets
        {
            get
            {
                var id = Id;
                return EntityBase<SampleResultSet>.Find(o => o.IdResult == id);
            }
        }
    }

    /// <summary>A result with its sample and methodic (view SampleResult_ByTask); it is saved to SampleResults.</summary>
    [SubSonicTableNameOverride("SampleResult_ByTask")]
    public class SampleResult_ByTask : SampleResult
    {
        private ResultStatus? newStatus;
        private IList<SampleResultSet> results;

        public string Prefix { get; set; }
        public string Number { get; set; }
        public string Suffix { get; set; }
        public string MethodicName { get; set; }
        public long IdMethodic { get; set; }
        public long IdSample { get; set; }

        /// <summary>The status chosen on screen; it equals the stored status until changed.</summary>
        [SubSonicIgnore]
        public ResultStatus NewStatus
        {
            // Casts the stored int status to the enum until a new status is assigned; example:
            // stored 2 reads as (ResultStatus)2.
            get { return newStatus ?? (ResultStatus)ResultStatus; }
            set { newStatus = value; }
        }

        [SubSonicIgnore]
        public OrderRepeatReason NewOrderRepeatReason { get; set; }

        [SubSonicIgnore]
        public string NewComment { get; set; }

        [SubSonicIgnore]
        public int EstimationMark { get; set; }

        public IEnumerable<SampleResultSet> Results
        {
            // The first read queries and caches the list; later reads return it even if the rows
            // change.
            get { return results ?? (results = SampleResultSets.ToList()); }
        }

        /// <summary>
        /// Redeclared so the query runs on the view and returns SampleResult_ByTask rows.
        /// </summary>
        public new static IList<SampleResult_ByTask> Find(Expression<Func<SampleResult_ByTask, bool>> expression)
        {
            return Repository().Find(expression);
        }

        protected override SampleResult RowToSave()
        {
            var id = Id;
            // For a stored result the current SampleResults row is reloaded, and every column but
            // PrintsCount is copied onto it, so the stored PrintsCount is written back unchanged.
            // After Save, copying back gives this object that stored count. A new result starts
            // from a fresh SampleResult with PrintsCount 0.
            var row = (IsNew() ? null : SampleResult.SingleOrDefault(o => o.Id == id)) ?? new SampleResult();
            CopyColumns(this, row, "PrintsCount");
            return row;
        }
    }

    [SubSonicTableNameOverride("SampleResultSets")]
    public class SampleResultSet : EntityBase<SampleResultSet>
    {
        private Test test;
        private EnumerableValue enumValue;

        public long IdResult { get; set; }
        public long IdTest { get; set; }
        public long? IdEnum { get; set; }
        [SubSonicStringLength(255), SubSonicNullString]
        public string ResultValue { get; set; }
        public bool IsError { get; set; }
        [SubSonicNullString]
        public string ErrorMessage { get; set; }

        public Test Test
        {
            // Both references are loaded lazily; Enum returns null while IdEnum is null.
            get { return Reference(ref test, IdTest); }
        }

        public EnumerableValue Enum
        {
            get { return Reference(ref enumValue, IdEnum); }
        }

        public bool Error
        {
            get { return IsError; }
        }

        /// <summary>The value as shown: the enumerable value's text for an enumerable test.</summary>
        public string DisplayingResultValue
        {
            // Reading this may query EnumerableValues when IdEnum is set and not yet cached;
            // otherwise it returns ResultValue.
            get { return Enum != null ? Enum.Value : ResultValue; }
        }
    }

    /// <summary>One result value with its sample, patient and methodic (view ResultList).</summary>
    [SubSonicTableNameOverride("ResultList")]
    public class ResultList
    {
        public long SampleId { get; set; }
        public string SamplePrefix { get; set; }
        public string SampleNumber { get; set; }
        public string SampleSuffix { get; set; }
        public string SampleAdditionalInfo { get; set; }
        public string SampleSenderInfo { get; set; }
        public string SampleSenderOrganization { get; set; }
        public DateTime SampleSamplingDate { get; set; }
        public DateTime SampleRegisterDate { get; set; }
        public long BiomaterialId { get; set; }
        public string BiomaterialName { get; set; }
        public long? PatientId { get; set; }
        public string PatientInfo { get; set; }
        public string PatientAdditionalInfo { get; set; }
        public string PatientExternalId { get; set; }
        public int? PatientSex { get; set; }
        public DateTime? PatientBirthday { get; set; }
        public long MethodicId { get; set; }
        public string MethodicName { get; set; }
        public string MethodicShortName { get; set; }
        public string MethodicDescription { get; set; }
        public string MethodicCode { get; set; }
        public long MethodicGroupId { get; set; }
        public string MethodicGroupName { get; set; }
        public long MethodicCompatibilitieId { get; set; }
        public string MethodicCompatibilitieName { get; set; }
        public string ReagentSerie { get; set; }
        public long SampleResultId { get; set; }
        public string SampleResultSetResultValue { get; set; }
        public string SampleResultSetResultName { get; set; }

        /// <summary>
        /// Builds a repository on the default provider directly, since this view class does not
        /// derive from EntityBase.
        /// </summary>
        public static IList<ResultList> Find(Expression<Func<ResultList, bool>> expression)
        {
            return new SubSonic.Repository.SimpleRepository(ROTOR_DB_dboDB.dbo).Find(expression);
        }
    }

    /// <summary>A sample with one ordered methodic (view ReportBySample).</summary>
    [SubSonicTableNameOverride("ReportBySample")]
    public class ReportBySample
    {
        /// <summary>
        /// Not an EntityBase, so it has no query, save or key methods; the property names are used
        /// as they are.
        /// </summary>
        public long sid { get; set; }
        public string Prefix { get; set; }
        public string Number { get; set; }
        public string Suffix { get; set; }
        public string SenderInfo { get; set; }
        public string SenderOrganization { get; set; }
        public DateTime SamplingDate { get; set; }
        public DateTime CreatedOn { get; set; }
        public long IdBiomaterial { get; set; }
        public string BiomaterialName { get; set; }
        public string PatientInfo { get; set; }
        public string PatientInfoEx { get; set; }
        public string PatientExtId { get; set; }
        public DateTime? PatientBirthday { get; set; }
        public int? PatientSex { get; set; }
        public string methodicName { get; set; }
        public string ShortName { get; set; }
        public int Status { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public long mid { get; set; }
    }

    /// <summary>One task position with its device, methodic and result (view statisticsbypositions).</summary>
    [SubSonicTableNameOverride("statisticsbypositions")]
    public class statisticsbyposition
    {
        /// <summary>
        /// Read-only view row like ResultList and ReportBySample; it has no query method of its
        /// own.
        /// </summary>
        public long DeviceId { get; set; }
        public string DeviceName { get; set; }
        public long ModelId { get; set; }
        public string ModelName { get; set; }
        public long MethodicId { get; set; }
        public string MethodicName { get; set; }
        public string MethodicGroupName { get; set; }
        public string MethodicshortName { get; set; }
        public long SerieId { get; set; }
        public string serie { get; set; }
        public long dtmid { get; set; }
        public string PointName { get; set; }
        public int IsReagent { get; set; }
        public int? ResultStatus { get; set; }
        public int IsRepeat { get; set; }
        public int positionnum { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public long mixcount { get; set; }
        public long? reagentid { get; set; }
    }
}
