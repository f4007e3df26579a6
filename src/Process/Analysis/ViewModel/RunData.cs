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
    /// database, its curves, read by the device model, and its recalculation on the device model.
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
            Graphs = new GraphResult();
            Contents = new List<object> { Results, Details, Graphs };
            Load();
        }

        public DeviceTaskMethodic TaskMethodic { get; private set; }

        public RunResults Results { get; private set; }

        public DetailedResult Details { get; private set; }

        public GraphResult Graphs { get; private set; }

        /// <summary>The tabs of the analysis, each shown by its own template.</summary>
        public IList<object> Contents { get; private set; }

        public DataContextMode DataContextKind
        {
            get { return deviceModel != null ? DataContextMode.InstantDataChangeKind : DataContextMode.ReadOnlyKind; }
        }

        /// <summary>
        /// Reads the results of the analysis and the amplification curves its device model finds in the analysis folder
        /// (none without a device model). Each result gets the curves of its sample's positions and the estimation
        /// mark they give.
        /// </summary>
        public void Load()
        {
            long id = TaskMethodic.Id;
            IList<FluorescenseCurve> curves = deviceModel != null ? deviceModel.GetCurves(TaskMethodic, DeviceTaskManager.GetTaskMethodicFolder(TaskMethodic)) : new List<FluorescenseCurve>();
            var positions = TaskMethodic.DeviceTaskMethodicPositions.ToList();
            Results.ResultList = SampleResult_ByTask.Find(o => o.IdTaskMethodic == id).OrderBy(o => o.Id).ToList();
            Results.ResultDataDictionary = Results.ResultList.ToDictionary(o => o.Id,
                o => curves.Where(c => positions.Any(p => p.IdSample == o.IdSample && p.PositionNum == c.PositionNum)).ToList());
            foreach (var result in Results.ResultList)
            {
                new SampleResultEstimationMark(result).AddCurves(Results.ResultDataDictionary[result.Id]);
            }
            Results.SelectedResults.Clear();
            Results.OnResultListPropertyChanged();
            Details.Load();
            Graphs.Load(curves);
        }

        public bool CanRecalculate()
        {
            return deviceModel != null && deviceModel.IsInitialized && TaskMethodic.Task.Status == (int)TasksLib.Process.DeviceTaskState.Complete;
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

    /// <summary>
    /// The amplification curves of an analysis, one entry for each position that has curves.
    /// </summary>
    public class GraphResult : ViewModelBase
    {
        public GraphResult()
        {
            DisplayName = "Графики";
        }

        public IList<PositionGraphResults> Positions { get; private set; }

        public void Load(IEnumerable<FluorescenseCurve> curves)
        {
            Positions = curves.GroupBy(o => o.PositionNum)
                .Select(g => new PositionGraphResults { PositionName = g.First().PositionName, SampleName = g.First().DisplayName, Results = g.ToList() })
                .ToList();
            OnPropertyChanged("Positions");
        }
    }
}
