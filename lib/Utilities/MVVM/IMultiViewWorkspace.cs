using System;
using System.ComponentModel;
using System.Windows;

namespace Utilities.MVVM
{
    /// <summary>
    /// A workspace shown in a tab or a popup: its current view is Content; it raises RequestClose (sender = itself)
    /// when it wants to be closed, and its host disposes it then.
    /// </summary>
    public interface IMultiViewWorkspace : IClosableViewModel, INotifyPropertyChanged, IDisposable
    {
        string DisplayName { get; }

        FrameworkElement Content { get; }

        event EventHandler RequestClose;
    }
}
