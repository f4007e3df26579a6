using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using DeviceHighDriverLib.CommonControls.GraphResults;
using DeviceHighDriverLib.Helpers;
using Utilities.MVVM;

namespace Rotor.Process.Analysis.ViewModel
{
    /// <summary>
    /// One analysis (task methodic) of a done device task: its result list and its detailed results, read from the
    /// database, and its recalculation on the device model.
    /// </summary>
    public class RunData : ViewModelBase
    {
        public enum DataContextMode
        {
            /// <summary>A change of the calculation data recalculates at once.</summary>
            InstantDataChangeKind,
            /// <summary>The results are only shown (no device model to calculate with).</summary>
            ReadOnlyKind
        }

        private readonly IRotorDeviceModel deviceModel;

        public RunData(DeviceTaskMethodic taskMethodic, IRotorDeviceModel deviceModel)
        {
            TaskMethodic = taskMethodic;
            this.deviceModel = deviceModel;
            DisplayName = taskMethodic.Methodic.ShortName;
            Results = new RunResults(taskMethodic.Methodic.ShortName, this);
            Details = new DetailedResult(taskMethodic);
            Contents = new List<object> { Results, Details };
            Load();
        }

        public DeviceTaskMethodic TaskMethodic { get; private set; }

        public RunResults Results { get; private set; }

        public DetailedResult Details { get; private set; }

        /// <summary>The tabs of the analysis, each shown by its own template.</summary>
        public IList<object> Contents { get; private set; }

        public DataContextMode DataContextKind
        {
            get { return deviceModel != null ? DataContextMode.InstantDataChangeKind : DataContextMode.ReadOnlyKind; }
        }

        /// <summary>
        /// Reads the results of the analysis. The amplification curves are not kept in the database, so each result
        /// starts with an empty curve list and the certain estimation mark.
        /// </summary>
        public void Load()
        {
            long id = TaskMethodic.Id;
            Results.ResultList = SampleResult_ByTask.Find(o => o.IdTaskMethodic == id).OrderBy(o => o.Id).ToList();
            Results.ResultDataDictionary = Results.ResultList.ToDictionary(o => o.Id, o => new List<FluorescenseCurve>());
            foreach (var result in Results.ResultList)
            {
                new SampleResultEstimationMark(result).AddCurves(Results.ResultDataDictionary[result.Id]);
            }
            Results.SelectedResults.Clear();
            Results.OnResultListPropertyChanged();
            Details.Load();
        }

        public bool CanRecalculate()
        {
            return deviceModel != null && deviceModel.IsInitialized && TaskMethodic.Task.Status == 1;
        }

        public void Recalculate()
        {
            DeviceTaskManager.SetFilteredResultsDirty(TaskMethodic);
            DeviceTaskManager.CalculateTaskMethodic(deviceModel, TaskMethodic);
            Load();
            App.EventsManager.RefreshResultList(TaskMethodic.IdTask, Results.ResultList.Cast<SampleResult>());
        }
    }

    /// <summary>
    /// The values the methodic's result function computed for one analysis (per sample, mix and channel).
    /// </summary>
    public class DetailedResult : ViewModelBase
    {
        public DetailedResult(DeviceTaskMethodic taskMethodic)
        {
            TaskMethodic = taskMethodic;
            DisplayName = Helpers.DeviceTaskExportImportRes.DetailedSampleResultsText;
        }

        public DeviceTaskMethodic TaskMethodic { get; private set; }

        public IList<ResultFunctionParameterValue> Values { get; private set; }

        public void Load()
        {
            Values = TaskMethodic.ResultFunctionParameterValues.ToList();
            OnPropertyChanged("Values");
        }
    }
}
