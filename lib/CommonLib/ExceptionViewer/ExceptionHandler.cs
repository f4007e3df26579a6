using System.Windows;
using System.Windows.Threading;

namespace CommonLib.ExceptionViewer
{
    public static class ExceptionHandler
    {
        /// <summary>
        /// Logs an exception nothing else caught, tells the user and keeps the program running.
        /// </summary>
        public static void CatchUnhandledExceptions(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ApplicationLogger.Log(e.Exception);
            e.Handled = true;
            MessageBox.Show(e.Exception.Message, e.Exception.GetType().Name, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
