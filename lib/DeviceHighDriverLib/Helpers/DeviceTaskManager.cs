using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DataAccess.Entities;

namespace DeviceHighDriverLib.Helpers
{
    // The files and the calculation of device tasks. Each analysis (task methodic) keeps its files
    // in ResultsPath\<task id>\<task methodic id>\: the run data the device model writes there,
    // the calculation stages (processing settings, processed results, filtered results; a
    // missing stage file is computed again by the next calculation) and the user's calculation
    // parameters. The settings are set by the program at start and after they change.
    public static class DeviceTaskManager
    {
        public const string ProcSettingsFileName = "ProcSettings.xml";
        public const string ProcessedResultsFileName = "ProcessedResults.xml";
        public const string FilteredResultsFileName = "FilteredResults.xml";
        private const string UserProcSettingsFileName = "UserProcSettings.xml";

        public static bool SimplifiedSamplesInputMode { get; set; }
        // Samples registered before this many days ago are not offered for new tasks.
        public static uint OldSamplesIgnoreLastDays { get; set; }
        public static bool FilterDataByUser { get; set; }
        public static bool NeedToFillMethodicPositions { get; set; }
        public static string MethodicFilesPath { get; set; }
        public static string MatrixAutoFillFilesPath { get; set; }
        public static string FilterFunctionsFilesPath { get; set; }
        public static string AnalysisTemplatesPath { get; set; }
        public static string ResultsPath { get; set; }

        public static event Action CalculateFinished;
        public static event Action NeedRefreshTaskList;
        // A run has ended and all its analyses are calculated.
        public static event Action<DeviceTask> RunFinishedAfterCalculate;
        public static event Action<DeviceTask> TaskSaved;

        public static string GetTaskFolder(DeviceTask task)
        {
            return Path.Combine(ResultsPath, task.Id.ToString());
        }

        public static string GetTaskMethodicFolder(DeviceTaskMethodic taskMethodic)
        {
            return Path.Combine(Path.Combine(ResultsPath, taskMethodic.IdTask.ToString()), taskMethodic.Id.ToString());
        }

        // The user's calculation parameters of one analysis; they are in force while the file exists.
        public static string GetUserProcSettingsFilePath(DeviceTaskMethodic taskMethodic)
        {
            return Path.Combine(GetTaskMethodicFolder(taskMethodic), UserProcSettingsFileName);
        }

        // The methodic's channel settings changed: the processing settings are taken from it anew
        // (for the channels the model has), and so everything after them is computed again.
        public static void SetProcSettingsDirty(IRotorDeviceModel model, DeviceTaskMethodic taskMethodic)
        {
            SetProcessedResultsDirty(taskMethodic);
            WriteProcSettings(model, taskMethodic);
        }

        public static void SetProcessedResultsDirty(DeviceTaskMethodic taskMethodic)
        {
            DeleteStage(taskMethodic, ProcessedResultsFileName);
            SetFilteredResultsDirty(taskMethodic);
        }

        public static void SetFilteredResultsDirty(DeviceTaskMethodic taskMethodic)
        {
            DeleteStage(taskMethodic, FilteredResultsFileName);
        }

        // The device model computes the missing stages and writes the results to the database.
        public static void CalculateTaskMethodic(IRotorDeviceModel model, DeviceTaskMethodic taskMethodic)
        {
            string folder = GetTaskMethodicFolder(taskMethodic);
            Directory.CreateDirectory(folder);
            if (!File.Exists(Path.Combine(folder, ProcSettingsFileName)))
                WriteProcSettings(model, taskMethodic);
            model.Calculate(taskMethodic, folder);
            var handler = CalculateFinished;
            if (handler != null)
                handler();
        }

        // Called by a device model when a run has ended: every analysis of the task is calculated.
        public static void CompleteRun(IRotorDeviceModel model, DeviceTask task)
        {
            foreach (DeviceTaskMethodic taskMethodic in task.DeviceTaskMethodics.ToList())
            {
                CalculateTaskMethodic(model, taskMethodic);
            }
            var handler = RunFinishedAfterCalculate;
            if (handler != null)
                handler(task);
            RefreshTaskList();
        }

        // Called by a device model after it saved a task.
        public static void OnTaskSaved(DeviceTask task)
        {
            var handler = TaskSaved;
            if (handler != null)
                handler(task);
            RefreshTaskList();
        }

        public static void RefreshTaskList()
        {
            var handler = NeedRefreshTaskList;
            if (handler != null)
                handler();
        }

        // The database rows are deleted separately (DataBaseHelper).
        public static void DeleteDeviceTask(IRotorDeviceModel model, DeviceTask task)
        {
            DeleteFolder(GetTaskFolder(task));
        }

        public static void DeleteDeviceTaskMethodicFileResults(DeviceTaskMethodic taskMethodic)
        {
            DeleteFolder(GetTaskMethodicFolder(taskMethodic));
        }

        private static void WriteProcSettings(IRotorDeviceModel model, DeviceTaskMethodic taskMethodic)
        {
            var designations = new HashSet<string>(model.Channels.Select(o => o.Designation));
            var settings = taskMethodic.Methodic.ChannelSettings
                .Where(o => designations.Contains(o.ChannelName))
                .Select(o => new ProcChannelSettings { ChannelName = o.ChannelName, CalculationSettings = o.CalculationSettings })
                .ToList();
            string folder = GetTaskMethodicFolder(taskMethodic);
            Directory.CreateDirectory(folder);
            using (var stream = new FileStream(Path.Combine(folder, ProcSettingsFileName), FileMode.Create))
            {
                new XmlSerializer(typeof(List<ProcChannelSettings>)).Serialize(stream, settings);
            }
        }

        private static void DeleteStage(DeviceTaskMethodic taskMethodic, string fileName)
        {
            string path = Path.Combine(GetTaskMethodicFolder(taskMethodic), fileName);
            if (File.Exists(path))
                File.Delete(path);
        }

        private static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    // The calculation settings of one channel as the processing stage uses them.
    public class ProcChannelSettings
    {
        public string ChannelName { get; set; }
        public string CalculationSettings { get; set; }
    }
}
