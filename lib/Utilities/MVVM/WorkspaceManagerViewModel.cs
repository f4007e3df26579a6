/*
 * Keeps the open workspaces in a collection whose change events hook and unhook RequestClose, so a
 * workspace added to Workspaces by any code is removed, deselected and disposed when it asks to
 * close.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Data;
using Utilities.SpecialCollections;

namespace Utilities.MVVM
{
    /// <summary>
    /// Holds the open workspaces (tabs). A workspace that raises RequestClose is removed and disposed.
    /// </summary>
    public class WorkspaceManagerViewModel<TView> : MultiViewWorkspace<TView>
        where TView : System.Windows.FrameworkElement, new()
    {
        private IMultiViewWorkspace activeWorkspace;

        public WorkspaceManagerViewModel()
        {
            // items may be added from driver threads; the collection marshals them to the creating thread
            Workspaces = new SafeNotifiedCollection<IMultiViewWorkspace>();
            Workspaces.CollectionChanged += Workspaces_CollectionChanged;
        }

        public ObservableCollection<IMultiViewWorkspace> Workspaces { get; private set; }

        /// <summary>
        /// The selected workspace (bindable to the tab control's SelectedItem).
        /// </summary>
        public IMultiViewWorkspace ActiveWorkspace
        {
            get { return activeWorkspace; }
            set
            {
                activeWorkspace = value;
                OnPropertyChanged("ActiveWorkspace");
            }
        }

        /// <summary>
        /// Besides the property, moves the current item of the collection's default view, so
        /// controls that follow the current item select the workspace too.
        /// </summary>
        protected void SetActiveWorkspace(IMultiViewWorkspace workspace)
        {
            ActiveWorkspace = workspace;
            var view = CollectionViewSource.GetDefaultView(Workspaces);
            if (view != null)
                view.MoveCurrentTo(workspace);
        }

        private void Workspaces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Replace carries both lists, so the old item is unhooked and the new one hooked in
            // one pass.
            if (e.OldItems != null)
            {
                foreach (IMultiViewWorkspace workspace in e.OldItems)
                    workspace.RequestClose -= Workspace_RequestClose;
            }
            if (e.NewItems != null)
            {
                foreach (IMultiViewWorkspace workspace in e.NewItems)
                    workspace.RequestClose += Workspace_RequestClose;
            }
        }

        private void Workspace_RequestClose(object sender, EventArgs e)
        {
            var workspace = (IMultiViewWorkspace)sender;
            // Removing first raises CollectionChanged, which unhooks this handler, so the tab
            // leaves the view before its view model is disposed.
            Workspaces.Remove(workspace);
            // Only the selected workspace clears the selection; closing a background tab keeps the
            // current one.
            if (ReferenceEquals(activeWorkspace, workspace))
                ActiveWorkspace = null;
            workspace.Dispose();
        }
    }
}
