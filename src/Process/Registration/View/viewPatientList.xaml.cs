/*
 * Code-behind for a WPF control that sends add, edit and delete command executions to the
 * vmPatientList view model held in DataContext, with one shared can-execute handler enabling all
 * of them.
 */
using System.Windows.Input;

namespace Rotor.Process.Registration.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for viewPatientList.xaml
    /// </summary>
    public partial class viewPatientList : UserControl
    {
        public viewPatientList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each execute handler ignores the command parameter and relies on the view model's own
        /// state.
        /// </summary>
        private void DeleteCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((ViewModel.vmPatientList)DataContext).DeletePatients();
        }

        private void EditCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((ViewModel.vmPatientList)DataContext).EditPerson();
        }

        private void AddCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((ViewModel.vmPatientList)DataContext).RegisterPerson();
        }

        private void Command_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The && short-circuits, so commands stay disabled rather than throwing while
            // DataContext is null.
            e.CanExecute = DataContext != null && ((ViewModel.vmPatientList)DataContext).PatientCommandCanExecute();
        }
    }
}
