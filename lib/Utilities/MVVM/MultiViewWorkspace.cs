using System;
using System.ComponentModel;
using System.Windows;

namespace Utilities.MVVM
{
    /// <summary>
    /// A workspace with its own view (MainContent, created when first asked for) that can show a child workspace's
    /// view in its place (ChangeContent) until the child closes or ShowPreviousContent is called.
    /// </summary>
    public abstract class MultiViewWorkspace<TView> : WorkspaceViewModel, IMultiViewWorkspace
        where TView : FrameworkElement, new()
    {
        private IMultiViewWorkspace child;
        private TView mainContent;

        public TView MainContent
        {
            get
            {
                if (mainContent == null)
                    mainContent = new TView();
                return mainContent;
            }
        }

        /// <summary>
        /// The view shown now: MainContent, or the current view of the child workspace. MainContent gets this view
        /// model as its DataContext here, once the derived constructors have set the properties it binds.
        /// </summary>
        public FrameworkElement Content
        {
            get
            {
                if (child != null)
                    return child.Content;
                if (MainContent.DataContext == null)
                    MainContent.DataContext = this;
                return MainContent;
            }
        }

        /// <summary>
        /// Raised when MainContent is shown again after a child workspace.
        /// </summary>
        public event Action MainContentRestored;

        protected void ChangeContent(IMultiViewWorkspace workspace)
        {
            if (workspace == null)
                throw new ArgumentNullException("workspace");
            if (ReferenceEquals(workspace, child))
                return;
            IMultiViewWorkspace previous = DetachChild();
            child = workspace;
            child.RequestClose += Child_RequestClose;
            child.PropertyChanged += Child_PropertyChanged;
            OnPropertyChanged("Content");
            if (previous != null)
                previous.Dispose();
        }

        /// <summary>
        /// Shows MainContent again and disposes the child; nothing happens when no child is shown.
        /// </summary>
        protected void ShowPreviousContent()
        {
            IMultiViewWorkspace previous = DetachChild();
            if (previous == null)
                return;
            OnPropertyChanged("Content");
            previous.Dispose();
            var handler = MainContentRestored;
            if (handler != null)
                handler();
        }

        private IMultiViewWorkspace DetachChild()
        {
            IMultiViewWorkspace previous = child;
            if (previous != null)
            {
                previous.RequestClose -= Child_RequestClose;
                previous.PropertyChanged -= Child_PropertyChanged;
                child = null;
            }
            return previous;
        }

        private void Child_RequestClose(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, child))
                ShowPreviousContent();
        }

        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Content")
                OnPropertyChanged("Content");
        }

        internal override void ReleaseContent()
        {
            IMultiViewWorkspace previous = DetachChild();
            if (previous != null)
                previous.Dispose();
        }
    }
}
