using System;
using DataAccess.Entities;
using Utilities.MVVM;

namespace DeviceHighDriverLib.TaskRegistration
{
    // The workspace in which a device model edits and registers a task.
    public interface ITaskRegistration : IMultiViewWorkspace
    {
        bool IsSimplifiedSamplesInputMode { set; }

        // Asks the program to run the saved task; the answer tells whether it started.
        event Func<DeviceTask, bool> RunTask;
    }
}
