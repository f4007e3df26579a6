/*
 * Code-behind for an about panel: clicked hyperlinks are opened outside the app by starting their
 * URI as a process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using Utilities;

namespace Rotor.View
{
    /// <summary>
    /// Логика взаимодействия для viewAbout.xaml
    /// </summary>
    public partial class viewAbout : UserControl
    {
        public viewAbout()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Handled is set only after the start succeeds.
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception _ex)
            {
                // Any failure goes to the UnknownException constructor, and the navigation stays
                // unhandled.
                new CommonLib.UnknownException(_ex);
            }
            
        }
    }
}
