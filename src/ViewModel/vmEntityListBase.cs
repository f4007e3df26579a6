using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using DataAccess.Entities;
using DataAccess.Providers;
using Utilities.DataVirtualization;
using Utilities.MVVM;

namespace Rotor.ViewModel
{
    /// <summary>
    /// A workspace listing the entities of one table, read page by page through TProvider, with the rows the view
    /// has selected.
    /// </summary>
    public abstract class vmEntityListBase<TEntity, TView, TProvider> : MultiViewWorkspace<TView>
        where TEntity : EntityBase<TEntity>, new()
        where TView : FrameworkElement, new()
        where TProvider : ItemsProvider<TEntity>, new()
    {
        private TEntity selectedItem;
        private IList<TEntity> selectedItems = new ObservableCollection<TEntity>();

        protected vmEntityListBase()
        {
            Entities = new VirtualizingCollection<TEntity>(new TProvider());
        }

        public VirtualizingCollection<TEntity> Entities { get; private set; }

        public TEntity SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// The rows selected in the view; the view may hand over its own list.
        /// </summary>
        public IList<TEntity> SelectedItems
        {
            get { return selectedItems; }
            set
            {
                selectedItems = value ?? new ObservableCollection<TEntity>();
                OnPropertyChanged("SelectedItems");
            }
        }
    }
}
