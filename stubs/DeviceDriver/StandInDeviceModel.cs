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
