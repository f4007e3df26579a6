using System;
using System.Collections.Generic;
using System.Threading;
using CommonLib;

namespace Utilities.TaskScheduler
{
    /// <summary>
    /// One scheduled run of a callback.
    /// </summary>
    public class TimerTask
    {
        internal Timer Timer;

        internal TimerTask(Action<TimerTask> callback)
        {
            Callback = callback;
        }

        internal Action<TimerTask> Callback { get; private set; }
    }

    /// <summary>
    /// Runs callbacks once after a delay, on a pool thread. A callback that wants to repeat adds itself again.
    /// </summary>
    public static class TaskScheduler
    {
        private static readonly HashSet<TimerTask> pending = new HashSet<TimerTask>();

        public static void Add(long delayMilliseconds, Action<TimerTask> callback)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            var task = new TimerTask(callback);
            lock (pending)
            {
                pending.Add(task);
                task.Timer = new Timer(Run, task, Timeout.Infinite, Timeout.Infinite);
            }
            task.Timer.Change(Math.Max(0, delayMilliseconds), Timeout.Infinite);
        }

        private static void Run(object state)
        {
            var task = (TimerTask)state;
            lock (pending)
            {
                pending.Remove(task);
            }
            task.Timer.Dispose();
            try
            {
                task.Callback(task);
            }
            catch (Exception ex)
            {
                // an exception on a timer thread would end the program: log it; the task is not repeated
                ApplicationLogger.Log(ex);
            }
        }
    }
}
