/*
 * Backs a run's result list. It holds the run's results, the user's selection and each result's
 * fluorescence curves, and lets the user stage authorize, reject and rerun decisions in NewStatus
 * without saving them. Validate, RepeatAnalyze and their CanExecute guards act either on
 * SelectedResults or on the whole ResultList. ApplyResultsChanges then copies each differing
 * NewStatus into ResultStatus, sends it to the LIS, updates and saves the sample order and the
 * result, and promotes tasks whose results are all checked. ResultDataDictionary must have an
 * entry for every result id before validation or graph display. RefreshStatuses merges in stored
 * changes without losing staged ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AstmLib.Messages;
using AstmLib.Specifications.Results;
using ControlLibrary.Popups;
using DataAccess.Entities;
using DataAccess.Enums;
using DeviceHighDriverLib.CommonControls;
using DeviceHighDriverLib.CommonControls.GraphResults;
using Rotor.ASTM;
using Rotor.Commands;
using Utilities.MVVM;


namespace Rotor.Process.Analysis.ViewModel
{
    public class RunResults : ViewModelBase
    {
        /// <summary>
        /// The RunData this view model belongs to. Its DataContextKind decides whether the graph
        /// window gets a recalculate command.
        /// </summary>
        private readonly RunData owner;

        public ObservableCollection<SampleResult_ByTask> SelectedResults { get; set; }

        public SampleResult_ByTask SelectedResut { get; set; }

        /// <summary>
        /// Curves of each result, keyed by result Id. Validate, CanExecuteValidateCommand and
        /// ShowSampleGraphResults index it directly, so a result id with no entry throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<long, List<FluorescenseCurve>> ResultDataDictionary { get; set; }

        public IList<SampleResult_ByTask> ResultList { get; set; }

        public RunData Parent
        {
            get
            {
                return owner;
            }
        }

        public RunResults(string displayName, RunData parent)
        {
            owner = parent;
            DisplayName = displayName;
            SelectedResults = new ObservableCollection<SampleResult_ByTask>();
        }

        /// <summary>
        /// Authorize and AuthorizeAll map to Verify and Reject maps to Reject. Any other parameter
        /// falls back to NotChecked.
        /// </summary>
        private static ResultStatus GetStatus(ValidateCommandParameter parameter)
        {
            ResultStatus status = ResultStatus.NotChecked;

            switch (parameter)
            {
                case ValidateCommandParameter.Authorize:
                case ValidateCommandParameter.AuthorizeAll:
                    {
                        status = ResultStatus.Verify;
                        break;
                    }
                case ValidateCommandParameter.Reject:
                    {
                        status = ResultStatus.Reject;
                        break;
                    }
            }

            return status;
        }

        public void OnResultListPropertyChanged()
        {
            OnPropertyChanged<RunResults>(o => o.ResultList);
        }

        /// <summary>
        /// Only stages NewStatus; nothing is stored until ApplyResultsChanges. A result is skipped
        /// if its stored status is already Rerun or Verify, or if any of its curves is
        /// questionable.
        /// </summary>
        private void Validate(ValidateCommandParameter parameter, IEnumerable<SampleResult_ByTask> results)
        {
            if (results == null)
            {
                return;
            }

            ResultStatus status = GetStatus(parameter);
            foreach (SampleResult_ByTask result in results)
            {
                if (result.ResultStatus != (int)ResultStatus.Rerun && result.ResultStatus != (int)ResultStatus.Verify && !ResultDataDictionary[result.Id].Any(o => o.IsEstimationQuestionable))
                {
                    result.NewStatus = status;
                }
            }

            OnPropertyChanged<RunResults>(o => o.ResultList);
        }

        public void Validate(ValidateCommandParameter parameter)
        {
            Validate(parameter, SelectedResults);
        }

        public void ValidateAll(ValidateCommandParameter parameter)
        {
            // Only unchecked results whose result lines all lack Error are passed on. For example,
            // a NotChecked result with one errored line is left out, while a Reject one is never
            // included.
            Validate(parameter, ResultList.Where(o => o.ResultStatus == (int)ResultStatus.NotChecked && o.Results.All(x => !x.Error)));
        }

        public bool CanExecuteSendToLisCommand()
        {
            return CanExecuteSendToLisCommand(SelectedResults);
        }

        private static bool CanExecuteSendToLisCommand(IEnumerable<SampleResult_ByTask> results)
        {
            // Looks at the stored ResultStatus only, so a result merely staged as Verify does not
            // yet enable sending.
            return results != null && results.Any(o => o.ResultStatus == (int)ResultStatus.Verify);
        }

        public bool CanExecuteValidateCommand(ValidateCommandParameter parameter)
        {
            return CanExecuteValidateCommand(parameter, SelectedResults);
        }

        public bool CanExecuteValidateAllCommand(ValidateCommandParameter parameter)
        {
            return CanExecuteValidateCommand(parameter, ResultList);
        }

        private bool CanExecuteValidateCommand(ValidateCommandParameter parameter, IEnumerable<SampleResult_ByTask> results)
        {
            if (results == null)
            {
                return false;
            }

            // A single result with a questionable curve disables the command outright. With two or
            // more results this check is skipped, and Validate filters the questionable ones per
            // result.
            if (results.Count() == 1)
            {
                if (ResultDataDictionary[results.First().Id].Any(o => o.IsEstimationQuestionable))
                {
                    return false;
                }
            }

            switch (parameter)
            {
                case ValidateCommandParameter.AuthorizeAll:
                    {
                        // Enabled when some result is not yet staged as Verify, is not stored as
                        // Rerun, and has no errored line.
                        return results.Any(o => o.NewStatus != ResultStatus.Verify && o.ResultStatus != (int)ResultStatus.Rerun && !o.Results.Any(r => r.Error));
                    }

                case ValidateCommandParameter.Authorize:
                    {
                        return results.Any(o => o.NewStatus != ResultStatus.Verify && o.ResultStatus != (int)ResultStatus.Rerun);
                    }

                case ValidateCommandParameter.Reject:
                    {
                        // Reject also excludes results already stored as Verify, so an authorized
                        // result cannot be rejected here.
                        return results.Any(o => o.NewStatus != ResultStatus.Reject && o.ResultStatus != (int)ResultStatus.Rerun && o.ResultStatus != (int)ResultStatus.Verify);
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        public bool CanExecuteRepeatAnalyzeAllCommand()
        {
            return CanExecuteRepeatAnalyseCommand(ResultList);
        }

        public bool CanExecuteRepeatAnalyzeCommand()
        {
            return CanExecuteRepeatAnalyseCommand(SelectedResults);
        }

        private static bool CanExecuteRepeatAnalyseCommand(IEnumerable<SampleResult_ByTask> results)
        {
            // Enabled when some result is neither staged for rerun nor stored as Rerun or Verify.
            return results != null && results.Any(o => o.NewStatus != ResultStatus.Rerun && o.ResultStatus != (int)ResultStatus.Rerun && o.ResultStatus != (int)ResultStatus.Verify);
        }

        private void RepeatAnalyze(ICollection<SampleResult_ByTask> results)
        {
            if (results == null || results.Count == 0)
            {
                return;
            }

            // A null return from the dialog leaves every result unchanged and raises no
            // notification.
            RepeatAnalyseDialog.RepeatAnalyseData data = RepeatAnalyseDialogShowmen.Show(false);
            if (data != null)
            {
                repeatsResults(data, results);
                OnPropertyChanged<RunResults>(o => ResultList);
            }
        }

        public void RepeatAnalyze4All()
        {
            RepeatAnalyze(ResultList);
        }

        public void RepeatAnalyze()
        {
            RepeatAnalyze(SelectedResults);
        }

        /// <summary>
        /// Static, so it can stage reruns for any result set. Results stored as Rerun or Verify are
        /// skipped, and rejected results are included only when IsIncludeRejected is set. The
        /// reason and comment are staged with the status, and ApplyResultsChanges later copies them
        /// onto the order.
        /// </summary>
        public static void repeatsResults(RepeatAnalyseDialog.RepeatAnalyseData data, IEnumerable<SampleResult_ByTask> results)
        {
            if (results == null)
            {
                return;
            }

            //Овтор и отбрасывание
            foreach (SampleResult_ByTask result in results)
                if (result.ResultStatus != (int)ResultStatus.Rerun
                    && result.ResultStatus != (int)ResultStatus.Verify
                    && (result.ResultStatus != (int)ResultStatus.Reject || data.IsIncludeRejected))
                {
                    result.NewStatus = ResultStatus.Rerun;
                    result.NewOrderRepeatReason = data.OrderRepeatReason;
                    result.NewComment = data.Comment;
                }
        }

        public bool CanExecuteViewOldResults()
        {
            // Old results are offered only when the selected result's order carries a Reason,
            // which ApplyResultsChanges sets when a rerun is applied.
            if ((SelectedResut != null) && (SelectedResut.Order != null))
            {
                return SelectedResut.Order.Reason != null;
            }
            return false;
        }

        /// <summary>
        /// Assumes SelectedResut and its order exist, as checked by CanExecuteViewOldResults. The
        /// dialog is keyed by prefix, number and suffix joined together, plus the order id.
        /// </summary>
        public void ViewOldResults()
        {
            // == ИСТОРИЯ АНАЛИЗОВ == //
            vmOldSampleResultsDialog dialog = new vmOldSampleResultsDialog(SelectedResut.Prefix + SelectedResut.Number + SelectedResut.Suffix, SelectedResut.IdOrder);
            PopupDialog.Show(dialog);

        }

        public void ApplyResultsChanges()
        {
            if (ResultList == null)
            {
                return;
            }

            ApplyResultsChanges(ResultList);
            OnPropertyChanged<RunResults>(o => ResultList);
        }

        /// <summary>
        /// Touches only results whose NewStatus differs from ResultStatus. A staged Rerun sets the
        /// order to Rerunning, copies the staged reason and comment onto it, and clears
        /// IdTaskMethodic. A staged Verify or Reject marks the order Resulted. For example, a
        /// result stored NotChecked with NewStatus Verify is sent to the LIS, its order becomes
        /// Resulted, and both are saved.
        /// </summary>
        public static void ApplyResultsChanges(IEnumerable<SampleResult_ByTask> resultList)
        {
            List<SampleOrder> updatedOrders = new List<SampleOrder>();
            foreach (SampleResult_ByTask result in resultList)
            {
                if (result.ResultStatus != (int)result.NewStatus)
                {
                    // The stored status is updated before sending, so the LIS receives the new
                    // status.
                    result.ResultStatus = (int)result.NewStatus;
                    // == Send new result status to LIS == //
                    LisDataExchangeDriver.SendSampleResultsToLis(result);

                    if (result.NewStatus == ResultStatus.Rerun)
                    {
                        var thisSampleOrder = result.Order;
                        updatedOrders.Add(thisSampleOrder);
                        thisSampleOrder.Status = (int) StatusEnum.Rerunning;
                        thisSampleOrder.Reason = (int) result.NewOrderRepeatReason;
                        thisSampleOrder.IdTaskMethodic = null;
                        thisSampleOrder.Comments = result.NewComment;
                        thisSampleOrder.Save();
                    }
                    else if ((result.NewStatus == ResultStatus.Verify) || (result.NewStatus == ResultStatus.Reject))
                    {
                        result.Order.Status = (int) StatusEnum.Resulted;
                        result.Order.Save();
                    }

                    // == Save result in DB == //
                    result.Save();

                    continue;
                }

            }

            // A run's task (Complete) becomes CompleteActual once none of its results is left unchecked.
            foreach (long idTask in resultList.Select(o => o.IdTask).Distinct().ToList())
            {
                // Each distinct task is loaded once, and an id with no task is skipped. The check
                // runs on the task's SampleResults as loaded, not on resultList.
                DeviceTask task = DeviceTask.SingleOrDefault(o => o.Id == idTask);
                if (task != null && task.Status == (int)TasksLib.Process.DeviceTaskState.Complete
                    && task.SampleResults.All(o => o.ResultStatus != (int)ResultStatus.NotChecked))
                {
                    task.Status = (int)TasksLib.Process.DeviceTaskState.CompleteActual;
                    task.Save();
                }
            }

            // Runs after every save, even when no result changed.
            App.EventsManager.RefreshAuthorizedList();
        }

        public bool CanExecuteApplyResultsChanges()
        {
            if (ResultList != null)
            {
                // Apply is enabled while at least one staged change is pending.
                return ResultList.Any(o => o.ResultStatus != (int)o.NewStatus);
            }
            return false;
        }

        /// <summary>
        /// Copies stored statuses from freshly loaded results by Id, but only onto results with no
        /// pending change (ResultStatus equal to NewStatus), so staged edits survive. NewStatus is
        /// reset to match, and results missing from the argument are left as they are.
        /// </summary>
        public void RefreshStatuses(IEnumerable<SampleResult> results)
        {
            if (ResultList == null)
            {
                return;
            }

            foreach (SampleResult_ByTask result in ResultList)
            {
                SampleResult samplresult = results.FirstOrDefault(o => o.Id == result.Id);
                if ((samplresult != null) && (result.ResultStatus == (int)result.NewStatus))
                {
                    result.ResultStatus = samplresult.ResultStatus;
                    result.NewStatus = (ResultStatus)result.ResultStatus;
                }
            }
        }

        public void ShowSampleGraphResults()
        {
            if (SelectedResut == null)
            {
                return;
            }

            List<PositionGraphResults> results = new List<PositionGraphResults>();

            // Groups the selected result's curves by PositionNum, and each group's first curve
            // supplies the position and sample names. For example, curves at positions 1, 1 and 2
            // give two graph entries holding two curves and one curve.
            Dictionary<int, List<FluorescenseCurve>> positions = new Dictionary<int, List<FluorescenseCurve>>();
            foreach (var curve in ResultDataDictionary[SelectedResut.Id])
            {
                if (!positions.ContainsKey(curve.PositionNum))
                {
                    positions.Add(curve.PositionNum, new List<FluorescenseCurve>());
                }

                positions[curve.PositionNum].Add(curve);
            }


            foreach (int key in positions.Keys)
            {
                if (positions[key].Count > 0)
                {
                    results.Add(new PositionGraphResults()
                    {
                        PositionName = positions[key][0].PositionName,
                        SampleName = positions[key][0].DisplayName,
                        Results = positions[key]
                    });
                }
            }

            ObjectRelayCommand command = null;
            // A recalculate command is offered only in InstantDataChangeKind mode. Otherwise null
            // is passed and the graphs show without it.
            if (owner.DataContextKind == RunData.DataContextMode.InstantDataChangeKind)
            {
                command = new ObjectRelayCommand(
                    o =>
                    {
                        owner.Recalculate();
                    },
                    o => owner.CanRecalculate());
            }

            SampleGraphResults.Show(results, command);
        }
    }
}
