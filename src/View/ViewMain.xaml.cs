/*
 * Code-behind for a view that forwards ribbon commands to the vmMain in its DataContext and closes
 * auto-closing tabs once they lose selection. Command wiring lives in markup; the handlers here
 * only delegate to view-model methods.
 */
using Utilities.MVVM;
using System.Windows.Input;
using Rotor.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Rotor.View
{
    public partial class viewMain : UserControl
    {
        public viewMain()
        {
            InitializeComponent(); 
        }

        #region Обработчики команд

        /// <summary>
        /// Each handler needs DataContext to be a vmMain, because the direct cast throws for any
        /// other type.
        /// </summary>
        private void CreateNewTask_Executed(object sender, ExecutedRoutedEventArgs e) { ((vmMain)DataContext).CreateNewTask(); }
        private void DoneDeviceTasks_Executed(object sender, ExecutedRoutedEventArgs e) { ((vmMain)DataContext).ShowDoneDeviceTasks(); }
        private void SampleList_Executed(object sender, ExecutedRoutedEventArgs e) { ((vmMain)DataContext).ShowSampleList(); }
        private void ResultList_Executed(object sender, ExecutedRoutedEventArgs e) { ((vmMain)DataContext).ShowResultList(); }
        private void Exit_Executed(object sender, ExecutedRoutedEventArgs e) { ((vmMain)DataContext).Exit(); }

        #endregion Обработчики команд

        #region Прочие обработчики событий

        private void RibbonCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every command routed to this handler stays enabled, whatever the view-model state.
            e.CanExecute = true;
        }        

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems holds the items just deselected, so a tab marked IsAutoClose is closed
            // as soon as the user leaves it.
            foreach (var item in e.RemovedItems)
            {
                var model = item as IClosableViewModel;
                if (model != null && model.IsAutoClose)
                {
                    model.CloseCommand.Execute(null);
                }                
            }
        }

        #endregion Прочие обработчики событий

    }
}
