using System;
using System.Windows;
using System.Windows.Input;
using CommonLib;
using DataAccess.Entities;
using DataAccess.Providers;
using Rotor.Helpers;
using Utilities.MVVM;

namespace Rotor.ViewModel
{
    /// <summary>
    /// An entity list with add, edit and delete: add and edit open TEditVM in place of the list, delete asks
    /// ConfirmDeleteMessage first. The list is read again after each change.
    /// </summary>
    public abstract class vmEntityList<TEntity, TListView, TEditVM, TEditView, TProvider, TItem>
        : vmEntityListBase<TEntity, TListView, TProvider>
        where TEntity : EntityBase<TEntity>, new()
        where TListView : FrameworkElement, new()
        where TEditVM : vmEditEntityBase<TEntity, TEditView>, new()
        where TEditView : FrameworkElement, new()
        where TProvider : ItemsProvider<TEntity>, new()
    {
        private ICommand addCommand;
        private ICommand editCommand;
        private ICommand deleteCommand;

        public ICommand AddCommand
        {
            get { return addCommand ?? (addCommand = new ObjectRelayCommand(o => doEdit(null), OnAddCanExecute)); }
        }

        public ICommand EditCommand
        {
            get { return editCommand ?? (editCommand = new RelayCommand<TEntity>(doEdit, OnEditCanExecute)); }
        }

        public ICommand DeleteCommand
        {
            get { return deleteCommand ?? (deleteCommand = new RelayCommand<TEntity>(OnDeleteExecute, OnEditCanExecute)); }
        }

        protected abstract string ConfirmDeleteMessage { get; }

        protected virtual bool OnAddCanExecute(object obj)
        {
            return true;
        }

        protected virtual bool OnEditCanExecute(TEntity obj)
        {
            return obj != null;
        }

        /// <summary>
        /// Opens the edit workspace for the entity; null means a new one.
        /// </summary>
        protected virtual void doEdit(TEntity entity)
        {
            var vm = new TEditVM();
            vm.Initialize(entity ?? new TEntity());
            vm.RecordSaved += (s, e) => Entities.Refresh();
            ChangeContent(vm);
        }

        protected virtual void doRemove(TEntity entity)
        {
            entity.Delete();
            Entities.Refresh();
        }

        private void OnDeleteExecute(TEntity entity)
        {
            if (!Shugar.YesNoConfirm(ConfirmDeleteMessage))
            {
                return;
            }
            try
            {
                doRemove(entity);
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
            }
        }
    }
}
