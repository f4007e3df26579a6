/*
 * Pairs a display name with a command for menu binding; the constructor rejects a null command
 * with ArgumentNullException, and Command cannot be replaced afterwards.
 */
using System;
using System.Windows.Input;
using Utilities.MVVM;

namespace Rotor.ViewModel
{
    /// <summary>
    /// A UI-friendly wrapper for a CommandViewModel.
    /// </summary>
    class MenuCommandViewModel : ViewModelBase
    {
        public MenuCommandViewModel(string displayName, ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            base.DisplayName = displayName;
            Command = command;
        }

        public ICommand Command { get; private set; }
    }
}
