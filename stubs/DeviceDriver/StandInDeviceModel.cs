// Stand-in for a PCR device driver: a device model with channels and rotors but no hardware; its runs yield no data, so each analysis is recorded as not measured.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonLib;
using DataAccess.Entities;
using DataAccess.Enums;
using DeviceDriverLib;
using DeviceHighDriverLib.CommonControls.GraphResults;
using DeviceHighDriverLib.Helpers;
using DeviceHighDriverLib.TaskRegistration;
using Utilities.MVVM;

namespace DeviceDriver
{
    public class StandInDeviceModel : IRotorDeviceModel
    {
        public const string ModelName = "Stand-in PCR";

        private static readonly DeviceChannel[] channels =
        {
            new DeviceChannel("Green", "Green (FAM)"),
            new DeviceChannel("Yellow", "Yellow (HEX)"),
            new DeviceChannel("Orange", "Orange (ROX)"),
            new DeviceChannel("Red", "Red (Cy5)")
        };

        private static readonly DeviceUnit[] units =
        {
            new DeviceUnit("36-луночный ротор"),
            new DeviceUnit("72-луночный ротор")
        };

        private ISimpleLogger log;

        public event Action<IMultiViewWorkspace> OpenWorkspaceNeeded;
        public event Action<IMultiViewWorkspace> CloseWorkspaceNeeded;

        public string Name
        {
            get { return ModelName; }
        }

        public bool IsInitialized { get; private set; }

        public IEnumerable<DeviceChannel> Channels
        {
            get { return channels; }
        }

        public DeviceUnit[] Units
        {
            get { return units; }
        }

        public ISimpleLogger Log
        {
            set { log = value; }
        }

        public Func<ReagentSerie, bool, IMultiViewWorkspace> GetRegisterSerieViewModel { get; set; }

        // There is no hardware to connect to, so it only takes the logger.
        public void Initialize(object logger)
        {
            try
            {
                if (logger is ISimpleLogger)
                    log = (ISimpleLogger)logger;
                IsInitialized = true;
                Write("initialized (no hardware)");
            }
            catch (Exception)
            {
                IsInitialized = false;
            }
        }

        public ITaskRegistration GetEditTaskViewModel(DeviceTask task, Device device)
        {
            return new StandInTaskRegistration(this, task, device);
        }

        // The analysis of a new task: the methodic with its serie, a position for each sample with an open order of the
        // methodic (within the settings given to DeviceTaskManager), the order linked to it, then the methodic's
        // controls (reagents of a type other than 0, a sample), each with a reagent repeat of its own; the optional ones
        // (RequireConstraint 2) only when the methodic's positions are to be filled.
        public static void AddAnalysis(DeviceTask task, Methodic methodic, ReagentSerie serie)
        {
            var analysis = new DeviceTaskMethodic { IdTask = task.Id, IdMethodic = methodic.Id, IdSerie = serie.Id };
            analysis.Save();
            var mix = methodic.ReactionMixes.FirstOrDefault();
            long? idMix = mix == null ? (long?)null : mix.Id;
            long idMethodic = methodic.Id;
            DateTime from = DateTime.Today.AddDays(-DeviceTaskManager.OldSamplesIgnoreLastDays);
            int position = 0;
            foreach (var order in SampleOrder.Find(o => o.IdMethodic == idMethodic && o.IdTaskMethodic == null).OrderBy(o => o.Id))
            {
                var sample = order.Sample;
                if (sample.CreatedOn < from || DeviceTaskManager.FilterDataByUser && sample.CreatedBy != DataAccess.Environment.UserInfo)
                    continue;
                position++;
                new DeviceTaskMethodicPosition { IdTaskMethodic = analysis.Id, PositionNum = position, PositionOrder = position, IdSample = sample.Id, IdReactionMix = idMix }.Save();
                order.IdTaskMethodic = analysis.Id;
                order.Save();
            }
            foreach (var reagent in methodic.Reagents.Where(o => o.Type != 0 && (DeviceTaskManager.NeedToFillMethodicPositions || o.RequireConstraint != 2)).OrderBy(o => o.ReagentsOrder))
            {
                var repeat = new ReagentRepeat { IdReagent = reagent.Id };
                repeat.Save();
                position++;
                new DeviceTaskMethodicPosition { IdTaskMethodic = analysis.Id, PositionNum = position, PositionOrder = position, IdReagentRepeat = repeat.Id, IdReactionMix = idMix }.Save();
            }
        }

        public string GetPositionName(DeviceTaskMethodicPosition position)
        {
            return position.PositionNum.ToString();
        }

        // The run ends at once without data; then every analysis of the task is calculated.
        public bool RunTask(DeviceTask task)
        {
            if (!IsInitialized)
                return false;
            task.Status = (int)DeviceTaskStatus.InWork;
            task.LaunchDate = DateTime.Now;
            task.ModifiedOn = DateTime.Now;
            task.ModifiedBy = DataAccess.Environment.UserInfo;
            task.Save();
            Write(string.Format("task {0} run: no device, no data", task.Id));
            DeviceTaskManager.CompleteRun(this, task);
            return true;
        }

        // No run data exist, so the positions of the analysis are recorded as not measured.
        public void Calculate(DeviceTaskMethodic taskMethodic, string taskMethodicFolder)
        {
            int positions = taskMethodic.DeviceTaskMethodicPositions.Count();
            taskMethodic.Status = (int)DeviceTaskMethodicStatus.Error;
            taskMethodic.ErrorMessage = string.Format("Позиции не измерены ({0}): данных прибора нет.", positions);
            taskMethodic.Save();
            Write(string.Format("task methodic {0}: {1} positions not measured, folder {2}", taskMethodic.Id, positions, Path.GetFullPath(taskMethodicFolder)));
        }

        // The stand-in measures nothing, so no analysis has curves.
        public IList<FluorescenseCurve> GetCurves(DeviceTaskMethodic taskMethodic, string taskMethodicFolder)
        {
            return new List<FluorescenseCurve>();
        }

        // The stand-in has no calculation settings to edit.
        public ICalculationSettings CreateSettingsViewModel()
        {
            return null;
        }

        public void Dispose()
        {
            IsInitialized = false;
            Write("closed");
        }

        private void Write(string text)
        {
            if (log != null)
                log.Information(ModelName + ": " + text);
        }
    }
}
