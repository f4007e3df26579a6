/*
 * Code-behind that forwards the control's Ok and Cancel commands to its view model: Cancel calls
 * Commit with true, Ok calls Commit with false, and Ok is enabled only when a view model is set
 * and reports it can commit.
 */
namespace Rotor.Process.Registration.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using global::Utilities.Xaml;
    using ViewModel;

    /// <summary>
    /// Логика взаимодействия для viewMethodicSelection.xaml
    /// </summary>
    public partial class viewMethodicSelection : UserControl
    {
        public viewMethodicSelection()
        {

            InitializeComponent();
        }

        public void ActivateFilterStyle()
        {
            // Replaces the control's style with one looked up by key in a shared resource
            // dictionary.
            Style = XamlUtilites.GetResource<Style>("/ResourceLibrary;component/ResDictionary.xaml", "FilterControl");
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmMethodicSelection)DataContext).Commit(true);
        }

        private void Ok_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check keeps the command disabled until DataContext is assigned; a
            // DataContext of another type makes the cast throw.
            e.CanExecute = DataContext != null && ((vmMethodicSelection)DataContext).CanCommit();
        }

        private void Ok_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmMethodicSelection)DataContext).Commit(false);
        }
    }
}
