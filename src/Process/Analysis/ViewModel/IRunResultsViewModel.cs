/*
 * Declares the operations a run-results screen exposes for validating, recalculating,
 * re-analyzing, exporting and printing results. Most actions come with a boolean predicate of
 * matching name that reports whether the action may run, so callers can check availability before
 * invoking it.
 */
using Rotor.Commands;
using DataAccess.Entities;

namespace Rotor.Process.Analysis.ViewModel
{
    public interface IRunResultsViewModel
    {
        void EditTask();

        /// <summary>
        /// The validation predicates and their three actions all take the same
        /// ValidateCommandParameter, so one parameter object drives both the check and the
        /// operation.
        /// </summary>
        bool CanExecuteValidateCommand(ValidateCommandParameter parameter);
        bool CanExecuteValidateAllCommand(ValidateCommandParameter parameter);
        bool CanExecuteSendToLisCommand();

        bool CanValidateTask(ValidateCommandParameter parameter);
        bool CanRecalculate();
        bool CanSaveSourceDataFile();

        void Validate(ValidateCommandParameter parameter);
        void ValidateAll(ValidateCommandParameter parameter);
        void ValidateTask(ValidateCommandParameter parameter);

        void Recalculate();
        void SaveSourceDataFile();

        void RecalculateWithoutOpeningInDeviceSoftware();

        void RepeatAnalyze();
        void RepeatAnalyze4All();
        bool CanExecuteRepeatAnalyzeCommand();

        void RepeatTaskAnalyze();
        bool CanExecuteRepeatTaskAnalyzeCommand();
        
        bool CanExecuteViewOldResults();
        void ViewOldResults();
        void ShowSampleGraphResults(SampleResult_ByTask result);
        void ExportDetailsToExcel(DeviceTaskMethodic detailedResult);

        bool CanRepeatAnalyze4All();

        void CopyFakeResults();

        void ApplyResultsChanges();
        bool CanExecuteApplyResultsChanges();

        void ShowComments();
        bool CanShowComments();
        bool CanCopyFakeResults();
        void PrintTaskResults();
    }
}
