using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rotor.Process.Processing.ViewModel;

namespace Rotor.Process.Processing.View
{
    public partial class viewStatisticParameters : UserControl
    {
        public viewStatisticParameters()
        {
            InitializeComponent();
        }

        // Moves the clicked item from the list's collection to the one in its Tag (available <-> selected).
        // The target is taken first: a change of a selection rebuilds the available lists of the view model.
        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var list = (ListBox)sender;
            var target = list.Tag as IList;
            var source = list.ItemsSource as IList;
            var item = list.SelectedItem;
            if (item == null || target == null || source == null)
            {
                return;
            }
            source.Remove(item);
            target.Add(item);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            ((vmStatisticParameters)DataContext).Save();
        }
    }
}
