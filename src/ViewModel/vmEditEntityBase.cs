using System;
using System.Windows;
using System.Windows.Input;
using CommonLib;
using DataAccess.Entities;
using Utilities.MVVM;

namespace Rotor.ViewModel
{
    /// <summary>
    /// A workspace editing one entity: Save stores it, tells RecordSaved and closes.
    /// </summary>
    public abstract class vmEditEntityBase<TEntity, TView> : MultiViewWorkspace<TView>
        where TEntity : EntityBase<TEntity>, new()
        where TView : FrameworkElement, new()
    {
        protected TEntity entity;
        private ICommand saveCommand;

        public event EventHandler<RecordSavedEventArgs<TEntity>> RecordSaved;

        protected TEntity Entity
        {
            get { return entity; }
        }

        protected abstract string EntityName { get; }

        public virtual void Initialize(TEntity entity)
        {
            this.entity = entity;
            if (string.IsNullOrEmpty(DisplayName))
            {
                DisplayName = EntityName;
            }
            OnPropertyChanged("Entity");
        }

        public ICommand SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new ObjectRelayCommand(OnSaveExecute, OnSaveCanExecute)); }
        }

        protected virtual bool OnSaveCanExecute(object obj)
        {
            return entity != null;
        }

        protected virtual void OnSaveExecute(object obj)
        {
            try
            {
                entity.Save();
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
                return;
            }
            OnRecordSaved(entity);
        }

        protected virtual void OnRecordSaved(TEntity rec)
        {
            var handler = RecordSaved;
            if (handler != null)
            {
                handler(this, new RecordSavedEventArgs<TEntity>(rec));
            }
            CloseCommand.Execute(null);
        }
    }
}
