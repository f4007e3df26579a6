/*
 * Lists the reagent series of one methodic, chosen from a virtualized methodic list sorted by
 * ShortName. Series can be added, edited, deleted and switched between positive and non-positive
 * status. The series provider's search expression reads selectedMethodicId whenever it queries, so
 * setting SelectedMethodic updates that field and refreshes Entities. The value -1 means no
 * methodic is selected. A serie can be deleted only if no device task methodic references it;
 * before deletion, methodics' last-used reference to it is cleared and its serie values are
 * deleted.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Linq.Expressions;
using CommonLib;
using System.Windows;
using ControlLibrary.Popups.MessageBox;
using DataAccess.Entities;
using DataAccess.Providers;
using Utilities.MVVM;
using Rotor.Process.Analysis.View;
using Rotor.ViewModel;
using Rotor.Process.Analysis.Localization;
using Rotor.Properties;
using SubSonic.Query;
using Utilities.DataVirtualization;
using DataAccess.Enums;

namespace Rotor.Process.Analysis.ViewModel
{
    class vmSerieList : vmEntityList<ReagentSerie, viewSerieList, vmRegisterSerie, viewRegisterSerie, ReagentSeriesProvider, ReagentSerie>
    {
        public vmSerieList()
        {
            // -1 matches no methodic id, so the list is empty and Add is disabled until a methodic
            // is chosen.
            selectedMethodicId = -1;

            DisplayName = SerieListRes.SerieList;

            ItemsProvider<Methodic> methodicProvider = new ItemsProvider<Methodic>();
            methodicProvider.SortDirection = ListSortDirection.Ascending;
            methodicProvider.UntypedSortField = "ShortName";

            // The search expression captures selectedMethodicId rather than a fixed value. Later
            // changes to the field take effect on the next Refresh.
            MethodicList = new VirtualizingCollection<Methodic>(methodicProvider);

            ((ItemsProvider<ReagentSerie>)Entities.ItemsProvider).SearchExpression = (o => o.IdMethodic == selectedMethodicId);
        }

        protected override bool OnAddCanExecute(object obj)
        {
            bool res = base.OnAddCanExecute(obj);
            // Adding also requires a selected methodic, because doEdit gives a new serie the
            // selected methodic.
            res = res && !(selectedMethodicId == -1);
            return res;
        }


        public VirtualizingCollection<Methodic> MethodicList { get; private set; }

        private long selectedMethodicId;
        private Methodic selectedMethodic;

        public Methodic SelectedMethodic
        {
            get { return selectedMethodic; }
            // Setting null resets the id to -1, and the refresh requeries the series for the new
            // selection.
            set
            {
                selectedMethodic = value;
                if (selectedMethodic != null)
                    selectedMethodicId = SelectedMethodic.Id;
                else selectedMethodicId = -1;
                this.Entities.Refresh();
            }
        }

        #region ChangeStatus2Positive RelayCommand

        /// <summary>
        /// A new command instance is created on every get.
        /// </summary>
        public RelayCommand<ReagentSerie> ChangeStatus2Positive
        {
            get { return new RelayCommand<ReagentSerie>(OnChangeStatus2PositiveExecute, OnChangeStatus2PositiveCanExecute); }
        }

        /// <summary>
        /// New becomes Positive and Invalid becomes InvalidPositive. Any other status is saved
        /// unchanged. Exceptions are wrapped in UnknownException rather than propagated.
        /// </summary>
        protected virtual void OnChangeStatus2PositiveExecute(ReagentSerie obj)
        {
            try
            {
                switch ((SerieStatus)obj.Status)
                {
                    case SerieStatus.New:
                        obj.Status = (int)SerieStatus.Positive;
                        break;
                    case SerieStatus.Invalid:
                        obj.Status = (int)SerieStatus.InvalidPositive;
                        break;
                }
                obj.Save();
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
            }
        }

        /// <summary>
        /// Enabled only when editing is allowed and the status is one that Execute changes. If an
        /// exception occurs, the command is disabled.
        /// </summary>
        protected virtual bool OnChangeStatus2PositiveCanExecute(ReagentSerie obj)
        {
            try
            {
                if (OnEditCanExecute(obj))
                {
                    var val = (SerieStatus)obj.Status;
                    return val == SerieStatus.New || val == SerieStatus.Invalid;
                }
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
            }
            return false;
        }

        #endregion ChangeStatus2Positive RelayCommand

        #region ChangeStatus2Negative RelayCommand

        public RelayCommand<ReagentSerie> ChangeStatus2Negative
        {
            get { return new RelayCommand<ReagentSerie>(OnChangeStatus2NegativeExecute, OnChangeStatus2NegativeCanExecute); }
        }

        /// <summary>
        /// The reverse of ChangeStatus2Positive: Positive becomes New and InvalidPositive becomes
        /// Invalid.
        /// </summary>
        protected virtual void OnChangeStatus2NegativeExecute(ReagentSerie obj)
        {
            try
            {
                switch ((SerieStatus)obj.Status)
                {
                    case SerieStatus.Positive:
                        obj.Status = (int)SerieStatus.New;
                        break;
                    case SerieStatus.InvalidPositive:
                        obj.Status = (int)SerieStatus.Invalid;
                        break;
                }
                obj.Save();
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
            }
        }

        /// <summary>
        /// Enabled only for Positive or InvalidPositive series that can be edited.
        /// </summary>
        protected virtual bool OnChangeStatus2NegativeCanExecute(ReagentSerie obj)
        {
            try
            {
                if (OnEditCanExecute(obj))
                {
                    var val = (SerieStatus)obj.Status;
                    return val == SerieStatus.Positive || val == SerieStatus.InvalidPositive;
                }
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
            }
            return false;
        }

        #endregion ChangeStatus2Negative RelayCommand

        protected override string ConfirmDeleteMessage
        {
            get { return SerieListRes.ConfirmDeleteSerieMessage; }
        }

        /// <summary>
        /// A null entity means Add, so a new serie is created for the selected methodic.
        /// </summary>
        protected override void doEdit(ReagentSerie entity)
        {
            if (entity == null)
                entity = new ReagentSerie { Methodic = this.SelectedMethodic };

            base.doEdit(entity);
        }

        protected override void doRemove(ReagentSerie entity)
        {
            // If even one device task methodic references the serie, deletion is blocked, and the
            // message names that task's id.
            var task = entity.DeviceTaskMethodics.FirstOrDefault();
            if (task == null)
            {
                // Methodics whose IdLastUsedSerie points to this serie have it set to null before
                // the serie is removed.
                new Update<Methodic>(new ROTOR_DB_dboDB().Provider).Set(o => o.IdLastUsedSerie == null).Where(o => o.IdLastUsedSerie == entity.Id).Execute();
                // The serie values are deleted before the base removal of the serie itself.
                foreach (var svalue in entity.SerieValues)
                {
                    svalue.Delete();
                }

                base.doRemove(entity);
            }
            else
            {
                MessageBox.Show(string.Format(SerieListRes.CannotDeleteSerieBecauseMessage, task.Task.Id));
            }
        }
    }
}
