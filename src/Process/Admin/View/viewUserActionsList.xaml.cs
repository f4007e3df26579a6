/*
 * Code-behind that loads its XAML and passes the Refresh button click on to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using Rotor.Process.Admin.ViewModel;

namespace Rotor.Process.Admin.View
{
    public partial class viewUserActionsList : UserControl
    {
        public viewUserActionsList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assumes DataContext is a vmUserActionsList; any other context makes the cast throw.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            ((vmUserActionsList)DataContext).Refresh();
        }
    }
}
