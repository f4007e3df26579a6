using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ControlLibrary.Popups
{
    // Popups are called from worker threads and before any Application exists; this finds a thread that can show them.
    public static class UiThread
    {
        public static T Invoke<T>(Func<T> func)
        {
            var app = Application.Current;
            if (app != null && !app.Dispatcher.CheckAccess() && !app.Dispatcher.HasShutdownStarted)
            {
                return app.Dispatcher.Invoke(func);
            }
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                return func();
            }
            var result = default(T);
            var thread = new Thread(() =>
            {
                result = func();
                System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeShutdown();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }

        // The window a new modal popup belongs to: the active one of this thread, else the main window.
        public static Window FindOwner(Window exclude)
        {
            var app = Application.Current;
            if (app == null || !app.CheckAccess())
            {
                return null;
            }
            var owner = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != exclude) ?? app.MainWindow;
            return owner != null && owner != exclude && owner.IsVisible ? owner : null;
        }
    }
}
