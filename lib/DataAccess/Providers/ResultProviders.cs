/*
 * Pages authorized results by building raw SQL whose values are bound in list order to @1, @2 and
 * so on. Each provider's IdsQuery selects the ids of the listed rows. FetchCount counts them, and
 * FetchRange sorts and limits them before Load reads the full rows for one page. InOrder then puts
 * the loaded rows back in page order. SampleTaskProvider also attaches each sample's matching
 * results, and SampleTask and SampleTaskOrder query their result sets only when asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using SubSonic.Query;
using Utilities.DataVirtualization;

namespace DataAccess.Providers
{
    /// <summary>A sample with its authorized results.</summary>
    public class SampleTask
    {
        public long Id { get; set; }
        public string Prefix { get; set; }
        public string Number { get; set; }
        public string Suffix { get; set; }
        public DateTime SamplingDate { get; set; }
        public DateTime CreatedOn { get; set; }
        public string BiomaterialName { get; set; }
        public string PatientInfo { get; set; }

        public IEnumerable<SampleTaskOrder> SampleTaskOrders { get; internal set; }

        /// <summary>
        /// Each order runs its own SampleResultSet query, so a sample with three results makes
        /// three queries.
        /// </summary>
        public List<SampleResultSet> GetResultSets()
        {
            return SampleTaskOrders.SelectMany(o => o.GetResultSets()).ToList();
        }

        /// <summary>
        /// Only orders whose result was made by task idTask are included.
        /// </summary>
        public List<SampleResultSet> GetResultSets(long idTask)
        {
            return SampleTaskOrders.Where(o => o.IdTask == idTask).SelectMany(o => o.GetResultSets()).ToList();
        }
    }

    /// <summary>One authorized result of a sample's order.</summary>
    public class SampleTaskOrder
    {
        public long IdSample { get; set; }
        public long IdOrder { get; set; }
        public long IdResult { get; set; }
        public long IdTask { get; set; }
        public string MethodicName { get; set; }
        public DateTime ResultCreatedOn { get; set; }

        public List<SampleResultSet> GetResultSets()
        {
            var id = IdResult;
            return SampleResultSet.Find(o => o.IdResult == id).ToList();
        }
    }

    /// <summary>The authorized results (status 1 of a finished task) made in [ResultsFrom, ResultsTo).</summary>
    public abstract class ResultsProviderBase<T> : IItemsProvider<T>
    {
        public string CreatedBy { get; set; }
        public DateTime ResultsFrom { get; set; }
        public DateTime ResultsTo { get; set; }

        /// <summary>The conditions on sr (SampleResults) with their values bound to @1...</summary>
        protected string ResultConditions(List<object> values)
        {
            // The values list must be empty on entry, because the fixed SQL below names
            // ResultsFrom as @1 and ResultsTo as @2.
            values.Add(ResultsFrom);
            values.Add(ResultsTo);
            var sql = "sr.ResultStatus = 1 AND dt.Status = 2 AND sr.CreatedOn >= @1 AND sr.CreatedOn < @2";
            if (!string.IsNullOrEmpty(CreatedBy))
            {
                values.Add(CreatedBy);
                // The parameter number is the list count after the add, so CreatedBy becomes @3.
                sql += " AND sr.CreatedBy = @" + values.Count;
            }
            return sql;
        }

        protected static string Limit(int startIndex, int count)
        {
            // Negative arguments are clamped, so (-5, 20) gives " LIMIT 0, 20".
            return " LIMIT " + Math.Max(0, startIndex) + ", " + Math.Max(0, count);
        }

        protected static List<TRow> Query<TRow>(string sql, List<object> values)
        {
            return new CodingHorror(ROTOR_DB_dboDB.dbo, sql, values.ToArray()).ExecuteTypedList<TRow>();
        }

        /// <summary>The SELECT of the ids of the listed rows, without order and paging.</summary>
        protected abstract string IdsQuery(List<object> values);

        protected abstract IList<T> Load(List<long> ids);

        public int FetchCount()
        {
            var values = new List<object>();
            // MySQL requires an alias on the derived table; the count is of distinct ids because
            // each IdsQuery uses SELECT DISTINCT.
            return (int)Query<long>("SELECT COUNT(*) FROM (" + IdsQuery(values) + ") AS `ids`", values)[0];
        }

        public IList<T> FetchRange(int startIndex, int count)
        {
            var values = new List<object>();
            // Ordering by the single id column gives stable ascending pages; an empty page skips
            // Load and its IN list.
            var ids = Query<long>(IdsQuery(values) + " ORDER BY 1" + Limit(startIndex, count), values);
            return ids.Count == 0 ? new List<T>() : Load(ids);
        }

        protected static List<TRow> InOrder<TRow>(IEnumerable<TRow> rows, List<long> ids, Func<TRow, long> id)
        {
            // ToDictionary throws if two rows share an id; ids that Load's query did not return
            // are dropped rather than failing.
            var byId = rows.ToDictionary(id);
            return ids.Where(byId.ContainsKey).Select(o => byId[o]).ToList();
        }
    }

    /// <summary>The samples with authorized results, optionally of one task (IdTask) or one patient (IdPatient); -1 lists nothing.</summary>
    public class SampleTaskProvider : ResultsProviderBase<SampleTask>
    {
        /// <summary>
        /// Ends in " WHERE " so that Load can splice the Methodics join in by replacing that text.
        /// </summary>
        private const string Results = " FROM SampleResults sr JOIN SampleOrders so ON so.Id = sr.IdOrder"
            + " JOIN DeviceTasks dt ON dt.Id = sr.IdTask JOIN Samples s ON s.Id = so.IdSample WHERE ";

        public bool OnlyNPrinted { get; set; }
        public long? IdTask { get; set; }
        public long? IdPatient { get; set; }

        private string Conditions(List<object> values)
        {
            var sql = ResultConditions(values);
            // Keeps only results with a PrintsCount of 0.
            if (OnlyNPrinted)
            {
                sql += " AND sr.PrintsCount = 0";
            }
            if (IdTask != null)
            {
                // Without CreatedBy, IdTask becomes @3, and IdPatient becomes @4 when both are
                // set.
                values.Add(IdTask.Value);
                sql += " AND sr.IdTask = @" + values.Count;
            }
            if (IdPatient != null)
            {
                values.Add(IdPatient.Value);
                sql += " AND s.IdPatient = @" + values.Count;
            }
            return sql;
        }

        protected override string IdsQuery(List<object> values)
        {
            return "SELECT DISTINCT so.IdSample" + Results + Conditions(values);
        }

        protected override IList<SampleTask> Load(List<long> ids)
        {
            var values = new List<object>();
            // The same Conditions are applied again, so a sample lists only the results that made
            // it appear. The page ids come after them; with conditions using @1 to @3, three ids
            // become @4, @5 and @6.
            var sql = "SELECT so.IdSample, so.Id AS IdOrder, sr.Id AS IdResult, sr.IdTask, m.ShortName AS MethodicName,"
                + " sr.CreatedOn AS ResultCreatedOn" + Results.Replace(" WHERE ", " JOIN Methodics m ON m.Id = so.IdMethodic WHERE ")
                + Conditions(values) + " AND so.IdSample IN (" + string.Join(", ", ids.Select(o => { values.Add(o); return "@" + values.Count; })) + ")"
                + " ORDER BY sr.Id";
            // A sample with no matching rows gets an empty sequence from the lookup, not an error.
            var orders = Query<SampleTaskOrder>(sql, values).ToLookup(o => o.IdSample);
            var samples = Sample_Patient.Find(o => ids.Contains(o.Id)).Select(o => new SampleTask
            {
                Id = o.Id,
                Prefix = o.Prefix,
                Number = o.Number,
                Suffix = o.Suffix,
                SamplingDate = o.SamplingDate,
                CreatedOn = o.CreatedOn,
                BiomaterialName = o.BiomaterialName,
                PatientInfo = o.PatientInfo,
                SampleTaskOrders = orders[o.Id].ToList()
            });
            // Restores the ascending id order of the page, which Find does not guarantee.
            return InOrder(samples, ids, o => o.Id);
        }
    }

    /// <summary>The finished tasks with authorized results (view DeviceTasksWithResult).</summary>
    public class DeviceTasksWithResultsProvider : ResultsProviderBase<DeviceTask>
    {
        protected override string IdsQuery(List<object> values)
        {
            // The join yields one row per result; DISTINCT lists each task once.
            return "SELECT DISTINCT dt.Id FROM DeviceTasks dt JOIN SampleResults sr ON sr.IdTask = dt.Id WHERE " + ResultConditions(values);
        }

        protected override IList<DeviceTask> Load(List<long> ids)
        {
            return InOrder(DeviceTask.Find(o => ids.Contains(o.Id)), ids, o => o.Id);
        }
    }

    /// <summary>The patients of samples with authorized results (view PatientsWithResult).</summary>
    public class PatientsWithResultsProvider : ResultsProviderBase<Patient>
    {
        protected override string IdsQuery(List<object> values)
        {
            // Samples without a patient are excluded, so no null id reaches the COUNT or Load.
            return "SELECT DISTINCT s.IdPatient FROM SampleResults sr JOIN SampleOrders so ON so.Id = sr.IdOrder"
                + " JOIN DeviceTasks dt ON dt.Id = sr.IdTask JOIN Samples s ON s.Id = so.IdSample WHERE s.IdPatient IS NOT NULL AND "
                + ResultConditions(values);
        }

        protected override IList<Patient> Load(List<long> ids)
        {
            return InOrder(Patient.Find(o => ids.Contains(o.Id)), ids, o => o.Id);
        }
    }
}
