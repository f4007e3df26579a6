using System;
using System.Windows.Input;

namespace Utilities.MVVM
{
    public interface IClosableViewModel
    {
        bool IsAutoClose { get; }

        ICommand CloseCommand { get; }
    }

    /// <summary>
    /// A view model that can ask its host to close it: CloseCommand -> OnRequestClose -> RequestClose(this).
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase, IClosableViewModel
    {
        private ICommand closeCommand;

        public ICommand CloseCommand
        {
            get { return closeCommand ?? (closeCommand = new ObjectRelayCommand(o => OnRequestClose())); }
        }

        /// <summary>
        /// True: the main window closes this workspace as soon as its tab is left.
        /// </summary>
        public bool IsAutoClose { get; set; }

        public event EventHandler RequestClose;

        protected virtual void OnRequestClose()
        {
            var handler = RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
