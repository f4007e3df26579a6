using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using global::Utilities.MVVM;

namespace ControlLibrary.Popups
{
    // A window that shows a workspace's view, titled with its DisplayName; it closes when the workspace asks to
    // close, and disposes the workspace when it closes. The modal forms dim the main window meanwhile.
    public class PopupDialog : Window
    {
        private static Window mainWindow;
        private static Border dimmer;
        private static int dimCount;

        private readonly IMultiViewWorkspace workspace;

        private PopupDialog(IMultiViewWorkspace workspace)
        {
            this.workspace = workspace;
            Topmost = true;
            SetBinding(TitleProperty, new Binding("DisplayName") { Source = workspace, Mode = BindingMode.OneWay });
            Content = workspace.Content;
            workspace.RequestClose += Workspace_RequestClose;
            workspace.PropertyChanged += Workspace_PropertyChanged;
            var owner = UiThread.FindOwner(this);
            if (owner == null && mainWindow != null && mainWindow.CheckAccess() && mainWindow.IsVisible)
            {
                owner = mainWindow;
            }
            Owner = owner;
            ShowInTaskbar = owner == null;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        // owner: the main window; dimmer: a half-transparent layer over it, shown while a modal popup is open.
        public static void Initialize(Window owner, Border dimmer)
        {
            mainWindow = owner;
            PopupDialog.dimmer = dimmer;
        }

        // Builds the window without showing it.
        public static PopupDialog Create(IMultiViewWorkspace workspace)
        {
            var dialog = new PopupDialog(workspace);
            var area = dialog.Owner != null
                ? new Size(dialog.Owner.ActualWidth, dialog.Owner.ActualHeight)
                : new Size(SystemParameters.WorkArea.Width, SystemParameters.WorkArea.Height);
            dialog.Width = area.Width * 0.8;
            dialog.Height = area.Height * 0.8;
            return dialog;
        }

        // Shows the workspace modally in a large window; returns when it is closed.
        public static void Show(IMultiViewWorkspace workspace)
        {
            Create(workspace).ShowModal();
        }

        // Shows the workspace modally in a window sized to its view; returns when it is closed.
        public static void ShowMinimized(IMultiViewWorkspace workspace)
        {
            var dialog = new PopupDialog(workspace)
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize
            };
            dialog.ShowModal();
        }

        private void ShowModal()
        {
            SetDimmed(true);
            try
            {
                ShowDialog();
            }
            finally
            {
                SetDimmed(false);
            }
        }

        private static void SetDimmed(bool on)
        {
            if (dimmer == null || !dimmer.CheckAccess())
            {
                return;
            }
            dimCount += on ? 1 : -1;
            dimmer.Visibility = dimCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Workspace_RequestClose(object sender, EventArgs e)
        {
            Close();
        }

        private void Workspace_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Content")
            {
                Content = workspace.Content;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            workspace.RequestClose -= Workspace_RequestClose;
            workspace.PropertyChanged -= Workspace_PropertyChanged;
            // Frees the view, which may be shown elsewhere later.
            Content = null;
            base.OnClosed(e);
            workspace.Dispose();
        }
    }
}
