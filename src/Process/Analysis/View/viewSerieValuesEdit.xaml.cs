/*
 * Forwards the Save and Close routed commands of the serie values editor to its vmSerieValuesEdit
 * DataContext. Save is enabled only while the model's CanSave allows it.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Rotor.Process.Analysis.ViewModel;

namespace Rotor.Process.Analysis.View
{
    public partial class viewSerieValuesEdit : UserControl
    {
        public viewSerieValuesEdit()
        {
            InitializeComponent();
        }

        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The DataContext may still be null when WPF first asks, so it is checked before the
            // cast.
            e.CanExecute = DataContext != null && ((vmSerieValuesEdit)DataContext).CanSave();
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmSerieValuesEdit)DataContext).Save();
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmSerieValuesEdit)DataContext).Close();
        }
    }
}
