using System;
using System.Collections.Generic;
using CommonLib;
using DataAccess.Entities;
using DeviceDriverLib;
using DeviceHighDriverLib.CommonControls.GraphResults;
using DeviceHighDriverLib.TaskRegistration;
using Utilities.MVVM;

namespace DeviceHighDriverLib.Helpers
{
    // One device model (a driver plug-in found in the Drivers folder).
    public interface IRotorDeviceModel : IDisposable
    {
        // Matches DeviceModel.Name in the database.
        string Name { get; }

        bool IsInitialized { get; }

        IEnumerable<DeviceChannel> Channels { get; }

        DeviceUnit[] Units { get; }

        ISimpleLogger Log { set; }

        // Builds the serie registration workspace (serie, recalculate tasks if it changes).
        Func<ReagentSerie, bool, IMultiViewWorkspace> GetRegisterSerieViewModel { get; set; }

        event Action<IMultiViewWorkspace> OpenWorkspaceNeeded;

        event Action<IMultiViewWorkspace> CloseWorkspaceNeeded;

        // Runs on a worker thread (ParameterizedThreadStart, the argument is the logger): it must
        // not throw; a failure leaves IsInitialized false.
        void Initialize(object log);

        // The workspace that edits a task; task null: a new task on the device given.
        ITaskRegistration GetEditTaskViewModel(DeviceTask task, Device device);

        string GetPositionName(DeviceTaskMethodicPosition position);

        // Starts the run of a saved task on the device; false when it cannot start.
        bool RunTask(DeviceTask task);

        // Computes the results of one analysis from the run data in its folder (see
        // DeviceTaskManager) and writes them to the database.
        void Calculate(DeviceTaskMethodic taskMethodic, string taskMethodicFolder);

        // The amplification curves of one analysis, read from the run data in its folder; each curve
        // carries the PositionNum of its DeviceTaskMethodicPosition.
        IList<FluorescenseCurve> GetCurves(DeviceTaskMethodic taskMethodic, string taskMethodicFolder);

        // The editor of one channel's calculation settings, or null when the model has none.
        ICalculationSettings CreateSettingsViewModel();
    }
}
