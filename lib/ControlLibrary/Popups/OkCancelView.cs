/*
 * Wraps any element in a view with OK and Cancel buttons below it, and shows that view in a modal
 * window. ShowDialog builds the window around the view and blocks. Either button records Confirmed
 * and closes whichever window hosts the view, and ShowDialog then returns Confirmed. The static
 * button styles can be assigned by the application, and ApplyStyle uses them for the message
 * dialog's buttons too.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ControlLibrary.Popups
{
    // A view that puts OK and Cancel buttons under some content; the small input dialogs are built on it.
    public class OkCancelView : UserControl
    {
        private readonly Button okButton;

        /// <summary>
        /// Shared by every view and by the message dialog; null keeps the default button look.
        /// </summary>
        public static Style OkButtonStyle { get; set; }

        public static Style CancelButtonStyle { get; set; }

        public OkCancelView(FrameworkElement content)
        {
            okButton = new Button { Content = Texts.Ok, MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            var cancelButton = new Button { Content = Texts.Cancel, MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
            ApplyStyle(okButton, OkButtonStyle);
            ApplyStyle(cancelButton, CancelButtonStyle);
            okButton.Click += (s, e) => Close(true);
            cancelButton.Click += (s, e) => Close(false);

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(8)
            };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);
            var root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            // Replaces any margin the content had, so every wrapped element gets the same spacing
            // from the window edge.
            content.Margin = new Thickness(12, 12, 12, 0);
            root.Children.Add(content);
            Content = root;
        }

        public bool IsOkEnabled
        {
            get { return okButton.IsEnabled; }
            set { okButton.IsEnabled = value; }
        }

        /// <summary>
        /// False until OK or Confirm; Cancel sets it false, and Escape or the window's close box
        /// leave it false.
        /// </summary>
        public bool Confirmed { get; private set; }

        /// <summary>
        /// Lets a caller confirm as if OK were pressed, for example on a double click in a list.
        /// </summary>
        internal void Confirm()
        {
            Close(true);
        }

        private void Close(bool confirmed)
        {
            Confirmed = confirmed;
            // The view keeps no reference to its window. It looks up the one hosting it and does
            // nothing when it is not hosted in one.
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.Close();
            }
        }

        internal static void ApplyStyle(Button button, Style style)
        {
            // The styles come from the UI thread; a popup on another thread keeps the default look.
            if (style != null && style.CheckAccess())
            {
                button.Style = style;
            }
        }

        // Shows the view modally (call it inside UiThread.Invoke); true when the user pressed OK.
        internal bool ShowDialog(string title)
        {
            var window = new Window
            {
                Title = title,
                Content = this,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                MinWidth = 300,
                Topmost = true,
                ShowInTaskbar = Application.Current == null
            };
            window.Owner = UiThread.FindOwner(window);
            window.WindowStartupLocation = window.Owner != null
                ? WindowStartupLocation.CenterOwner
                : WindowStartupLocation.CenterScreen;
            window.ShowDialog();
            // Detaches the view so it is no longer the content of the closed window.
            window.Content = null;
            return Confirmed;
        }
    }
}
