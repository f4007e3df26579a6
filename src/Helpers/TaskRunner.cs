using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataAccess.Entities;
using DeviceHighDriverLib.Helpers;
using Rotor.Properties;

namespace Rotor.Helpers
{
    /// <summary>
    /// Starts device tasks on their device models and keeps the tasks that run: a task runs once, and a device runs
    /// one task at a time. When the model has calculated a finished run, the other screens are told.
    /// </summary>
    public static class TaskRunner
    {
        private static readonly object sync = new object();
        private static readonly List<DeviceTask> runningTasks = new List<DeviceTask>();

        public static event PropertyChangedEventHandler IsPropertyChanged;

        public static bool IsAnyTaskRunned
        {
            get
            {
                lock (sync)
                {
                    return runningTasks.Count > 0;
                }
            }
        }

        public static bool RunTask(IRotorDeviceModel deviceModel, DeviceTask deviceTask)
        {
            lock (sync)
            {
                if (runningTasks.Any(o => o.Id == deviceTask.Id))
                {
                    Shugar.ShowWarningMessage(Resources.TaskAlreadyRunnnedMessage);
                    return false;
                }
                if (deviceTask.IdDevice != null && runningTasks.Any(o => o.IdDevice == deviceTask.IdDevice))
                {
                    Shugar.ShowWarningMessage(Resources.CannotRunMoreTaskOnDeviceMessage);
                    return false;
                }
                runningTasks.Add(deviceTask);
            }
            OnIsAnyTaskRunnedChanged();

            if (deviceModel.RunTask(deviceTask))
            {
                return true;
            }
            Remove(deviceTask);
            return false;
        }

        /// <summary>
        /// Handler of DeviceTaskManager.RunFinishedAfterCalculate: the run has ended and its results are calculated.
        /// </summary>
        public static void RunFinishedAfterCalculate(DeviceTask task)
        {
            Remove(task);
            App.EventsManager.SendTaskCompleted(task);
        }

        private static void Remove(DeviceTask task)
        {
            lock (sync)
            {
                runningTasks.RemoveAll(o => o.Id == task.Id);
            }
            OnIsAnyTaskRunnedChanged();
        }

        private static void OnIsAnyTaskRunnedChanged()
        {
            var handler = IsPropertyChanged;
            if (handler != null)
            {
                handler(null, new PropertyChangedEventArgs("IsAnyTaskRunned"));
            }
        }
    }
}
