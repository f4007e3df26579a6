using System.Linq;
using System.Windows;

namespace DeviceHighDriverLib.CommonControls
{
    internal static class DialogOwner
    {
        // The active window of the program, else its main window; null when there is none.
        public static Window Find()
        {
            var app = Application.Current;
            if (app == null || !app.CheckAccess())
                return null;
            var owner = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow;
            return owner != null && owner.IsVisible ? owner : null;
        }
    }
}
