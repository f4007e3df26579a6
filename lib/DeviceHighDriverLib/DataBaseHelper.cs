/*
 * Rows are removed from the leaves upward. For a set of analysis ids, the ids of dependent rows
 * are selected first, and rows that point at others are deleted before the rows they point at,
 * ending with the analyses and then the task. The Ids and Delete helpers send no query for an
 * empty id list, so an analysis without results, or a task without analyses, passes through
 * without an empty IN clause. A second class finds the biomaterials that several methodics have in
 * common.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using SubSonic.DataProviders;
using SubSonic.Query;

namespace DeviceHighDriverLib
{
    // Deletes device tasks and their analyses with every row that depends on them: results and
    // their values, run results, computed function and graph values, calibration links,
    // positions with their reagent repeats; orders stay, only their link to the analysis is
    // cleared. Inside a SharedDbConnectionScope it runs in the caller's transaction.
    public static class DataBaseHelper
    {
        /// <summary>
        /// Analyses and everything under them go before the task row they reference. With no
        /// analyses, DeleteTaskMethodics returns at once and only the task row is removed.
        /// </summary>
        public static void DeleteDeviceTask(DeviceTask task)
        {
            IDataProvider provider = new ROTOR_DB_dboDB().Provider;
            DeleteTaskMethodics(provider, Ids<DeviceTaskMethodic>(provider, "IdTask", new[] { task.Id }));
            Delete<DeviceTask>(provider, "Id", new[] { task.Id });
        }

        public static void DeleteDeviceTaskMethodic(DeviceTaskMethodic taskMethodic)
        {
            DeleteTaskMethodics(new ROTOR_DB_dboDB().Provider, new List<long> { taskMethodic.Id });
        }

        // The same for an analysis in the archive tables.
        public static void DeleteArchivedDeviceTaskMethodic(ArchivedDeviceTaskMethodic taskMethodic)
        {
            IDataProvider provider = new ROTOR_DB_dboDB().Provider;
            var ids = new List<long> { taskMethodic.Id };
            // Same order as DeleteTaskMethodics, on the archive tables but with no calibration
            // link step; the list always holds the one id, so there is no empty check.
            var resultIds = Ids<ArchivedSampleResult>(provider, "IdTaskMethodic", ids);
            Delete<ArchivedSampleResultSet>(provider, "IdResult", resultIds);
            Delete<ArchivedSampleResult>(provider, "Id", resultIds);
            var runResultIds = Ids<ArchivedRunResult>(provider, "IdTaskMethodic", ids);
            Delete<ArchivedRunResultSet>(provider, "IdResult", runResultIds);
            Delete<ArchivedRunResult>(provider, "Id", runResultIds);
            Delete<ArchivedResultFunctionParameterValue>(provider, "IdDeviceTaskMethodic", ids);
            Delete<ArchivedGraphComponentValue>(provider, "IdDeviceTaskMethodic", ids);
            new Update<ArchivedSampleOrder>(provider).Set("IdTaskMethodic").EqualTo(null).Where("IdTaskMethodic").In(ids).Execute();
            // Repeat ids must be read before the positions are deleted, since only the positions
            // lead to them; Distinct drops a repeat shared by several positions, e.g. positions
            // with repeats 7, 7 and null give [7].
            var repeatIds = new Select(provider, "IdReagentRepeat").From<ArchivedDeviceTaskMethodicPosition>()
                .Where("IdTaskMethodic").In(ids).ToList<ArchivedDeviceTaskMethodicPosition>()
                .Where(o => o.IdReagentRepeat != null).Select(o => o.IdReagentRepeat.Value).Distinct().ToList();
            Delete<ArchivedDeviceTaskMethodicPosition>(provider, "IdTaskMethodic", ids);
            Delete<ArchivedReagentRepeat>(provider, "Id", repeatIds);
            Delete<ArchivedDeviceTaskMethodic>(provider, "Id", ids);
        }

        private static void DeleteTaskMethodics(IDataProvider provider, IList<long> ids)
        {
            // Returning here also skips the SampleOrder update, whose In clause has no empty-list
            // check of its own.
            if (ids.Count == 0)
                return;
            // Result sets are found by IdResult, so result ids are gathered first and the sets
            // deleted before their results; run results follow the same pattern.
            var resultIds = Ids<SampleResult>(provider, "IdTaskMethodic", ids);
            Delete<SampleResultSet>(provider, "IdResult", resultIds);
            Delete<SampleResult>(provider, "Id", resultIds);
            var runResultIds = Ids<RunResult>(provider, "IdTaskMethodic", ids);
            Delete<RunResultSet>(provider, "IdResult", runResultIds);
            Delete<RunResult>(provider, "Id", runResultIds);
            Delete<ResultFunctionParameterValue>(provider, "IdDeviceTaskMethodic", ids);
            Delete<GraphComponentValue>(provider, "IdDeviceTaskMethodic", ids);
            Delete<CalibrationTaskMethodic>(provider, "IdTaskMethodic", ids);
            new Update<SampleOrder>(provider).Set("IdTaskMethodic").EqualTo(null).Where("IdTaskMethodic").In(ids).Execute();
            var repeatIds = new Select(provider, "IdReagentRepeat").From<DeviceTaskMethodicPosition>()
                .Where("IdTaskMethodic").In(ids).ToList<DeviceTaskMethodicPosition>()
                .Where(o => o.IdReagentRepeat != null).Select(o => o.IdReagentRepeat.Value).Distinct().ToList();
            Delete<DeviceTaskMethodicPosition>(provider, "IdTaskMethodic", ids);
            Delete<ReagentRepeat>(provider, "Id", repeatIds);
            Delete<DeviceTaskMethodic>(provider, "Id", ids);
        }

        /// <summary>
        /// Selects only the Id column of T where column is in values, e.g.
        /// Ids&lt;DeviceTaskMethodic&gt;(p, "IdTask", [5]) gives the ids of task 5's analyses;
        /// empty input gives an empty list.
        /// </summary>
        private static List<long> Ids<T>(IDataProvider provider, string column, IList<long> values) where T : EntityBase<T>, new()
        {
            if (values.Count == 0)
                return new List<long>();
            return new Select(provider, "Id").From<T>().Where(column).In(values).ToList<T>().Select(o => o.Id).ToList();
        }

        private static void Delete<T>(IDataProvider provider, string column, IList<long> values) where T : EntityBase<T>, new()
        {
            if (values.Count > 0)
                new Delete<T>(provider).Where(column).In(values).Execute();
        }
    }

    public static class BiomaterialsForMethodics
    {
        // The biomaterials that every one of the methodics allows.
        public static IEnumerable<Biomaterial> GetBiomaterialsForMethodics(IEnumerable<long> methodicIds)
        {
            // Duplicates are removed because each biomaterial's count of distinct methodics is
            // compared with ids.Count; with {1, 1, 2} the target would be 3 and nothing could
            // match.
            var ids = methodicIds.Distinct().ToList();
            if (ids.Count == 0)
                return new List<Biomaterial>();
            var links = new Select(new ROTOR_DB_dboDB().Provider).From<MethodicBiomaterial>()
                .Where("IdMethodic").In(ids).ToList<MethodicBiomaterial>();
            // Kept when every requested methodic links to it, e.g. ids {1, 2} with links (1,A),
            // (2,A), (1,B): A has 2 methodics and is kept, B has 1 and is dropped.
            var allowed = links.GroupBy(o => o.IdBiomaterial)
                .Where(g => g.Select(o => o.IdMethodic).Distinct().Count() == ids.Count)
                .Select(g => g.Key).ToList();
            if (allowed.Count == 0)
                return new List<Biomaterial>();
            return new Select(new ROTOR_DB_dboDB().Provider).From<Biomaterial>().Where("Id").In(allowed).ToList<Biomaterial>();
        }
    }
}
