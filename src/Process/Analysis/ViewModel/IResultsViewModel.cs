/*
 * Five numbered command slots, each a CanExecute check paired with an Execute action taking an
 * untyped parameter, the shape WPF command bindings call into.
 */
namespace Rotor.Process.Analysis.ViewModel
{
    public interface IResultsViewModel
    {
        bool CanExecuteCommand1(object parameter);
        bool CanExecuteCommand2(object parameter);
        bool CanExecuteCommand3(object parameter);
        bool CanExecuteCommand4(object parameter);
        bool CanExecuteCommand5(object parameter);

        void ExecuteCommand1(object parameter);
        void ExecuteCommand2(object parameter);
        void ExecuteCommand3(object parameter);
        void ExecuteCommand4(object parameter);
        void ExecuteCommand5(object parameter);
    }
}
