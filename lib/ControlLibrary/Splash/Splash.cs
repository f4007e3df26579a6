/*
 * Runs a splash window of type T on a background STA thread with its own dispatcher, keeping the
 * single instance in a static field guarded by sync. Start blocks until the window is shown, and
 * Stop closes it on the window's own thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ControlLibrary.Splash
{
    // Shows a splash window of type T on its own thread, so it keeps painting while the caller loads.
    public static class Splash<T> where T : Window, new()
    {
        private static readonly object sync = new object();
        private static T window;

        public static void Start()
        {
            lock (sync)
            {
                if (window != null)
                {
                    return;
                }
            }
            // The finally releases Start even if creating or showing the window throws, so the
            // caller does not wait forever.
            using (var ready = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        var w = new T { Topmost = true, ShowInTaskbar = false, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                        // Closing the window shuts down this thread's dispatcher, so
                        // Dispatcher.Run returns and the thread ends.
                        w.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                        w.Show();
                        lock (sync)
                        {
                            window = w;
                        }
                    }
                    finally
                    {
                        ready.Set();
                    }
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
        }

        // Closes the splash; safe when it was never started or is already stopped.
        public static void Stop()
        {
            T w;
            lock (sync)
            {
                w = window;
                window = null;
            }
            if (w != null)
            {
                // The window belongs to the splash thread, so Close is posted to that thread's
                // dispatcher.
                w.Dispatcher.BeginInvoke(new Action(w.Close));
            }
        }
    }
}
