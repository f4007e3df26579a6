/*
 * Keeps a local, editable list of samples and their methodic orders before they are stored. New
 * samples get negative temporary ids from nextSampleId, and deleting a sample that is not new
 * records it in deletedsamples. Duplicate checks look in the list first and defer to the base
 * class only when nothing matches. Orders come lazily from a provider on selection, from created
 * orders, or from the service reply after a save; each path ends by rebuilding SampleMethodics,
 * the collection shown for the selected sample. Saving is allowed only when the list is non-empty
 * and free of errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Rotor.Process.Registration.View;
using Rotor.Process.Registration.ViewModel;
using DataAccess.Entities;
using DataAccess.Enums;
using Rotor;
using Rotor.Helpers;

namespace Rotor.Process.Registration.ViewModel
{
    /// <summary>
    /// Хэлпер для логики работы со списком образцов с возможностью отмены
    /// </summary>
    public abstract partial class vmSampleListWithCancel<TContentView, T> : vmSampleListBase<TContentView, T>
        where TContentView : FrameworkElement, new()
        where T : Sample_Patient, ISampleWithOrders, new()
    {
        protected vmSampleListWithCancel()
        {
            Samples = new ObservableCollection<T>();
            SampleMethodics = new ObservableCollection<SampleMethodic>();
        }

        #region Переменные
        /// <summary>
        /// Holds only samples that were not new when deleted; new ones are simply dropped from
        /// Samples.
        /// </summary>
        readonly List<T> deletedsamples = new List<T>();
        /// <summary>
        /// Counts down from -1, so each temporary id is negative, unique in this list and distinct
        /// from 0, which marks a sample the saved-sample handler must still add.
        /// </summary>
        protected int nextSampleId = -1;
        #endregion

        #region Методы
        /// <summary>
        /// Проверка на существование в списке
        /// </summary>
        protected override void CheckupExistence(SampleValidateInfo e)
        {
            // A match needs the same prefix, number and suffix, a different id, and a creation
            // time near the checked one. For example, with OldSamplesIgnoreLastDays at 30 and the
            // checked sample created on day D, entries from D−30 through D+1 count.
            var found = Samples.FirstOrDefault(
                        o => (o.Id != e.Id) && (o.Prefix == e.Prefix) && (o.Number == e.Number) && (o.Suffix == e.Suffix)
                            && (o.CreatedOn >= e.CreatedOn.AddDays(-Properties.Settings.Default.OldSamplesIgnoreLastDays))
                            && (o.CreatedOn <= e.CreatedOn.AddDays(1)));

            // Если найден в списке - исключить
            e.Args.Cancel = (found != null);
            // Set whether or not a match was found.
            e.Args.Message = SampleCancelEditMessage.SampleExists;

            // A duplicate in the list is enough; the base check runs only when none is found.
            if (!e.Args.Cancel)
                base.CheckupExistence(e);
        }


        #region команда SaveSample
        public bool SaveSampleCanExecute()
        {
            return (Samples.Count > 0) &&
                    (!Samples.Any(o => o.IsError));
        }
        #endregion

        #endregion

        #region События
        /// <summary>
        /// Событие сохранения образцов
        /// </summary>
        public event Action Saved;
        /// <summary>
        /// Вызывает событие сохранения образцов
        /// </summary>
        void OnSaved()
        {
            // Saved has no default handler, so the null check avoids an exception when nobody
            // subscribed.
            if (Saved != null)
                Saved();
        }

        protected event Action<T> OnSave;

        public override bool SampleEditCommit(object s)
        {
            if (base.SampleEditCommit(s))
            {
                var sample = s as T;
                if (sample != null)
                {
                    // Revalidating after a committed edit refreshes IsError, which
                    // SaveSampleCanExecute reads; a rejected edit or an object that is not T
                    // returns false.
                    sample.Validate();
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Обработка событий родительского класса
        /// <summary>
        /// Обновление назначений методик образца
        /// </summary>
        protected override void DoRefreshSampleMethodics()
        {

            // Cleared first, so with no selected sample the display ends up empty.
            SampleMethodics.Clear();
            if (SelectedSample != null)
            {
                // Если назначения методик образца на загружены - загрузить
                if (!SelectedSample.OrdersInitiated)
                {
                    // Orders are fetched once per sample; OrdersInitiated keeps later selections
                    // from appending the same items again.
                    foreach (var methodic in sampleMethodicsprovider.FetchAll())
                        SelectedSample.Orders.Add(methodic);
                    SelectedSample.OrdersInitiated = true;
                }

                // Добавление методик в коллекцию отображения
                foreach (var methodic in SelectedSample.Orders)
                    SampleMethodics.Add(methodic);
            }
        }

        protected override void SamplesDeleted()
        {

        }

        protected override Dictionary<T, IList<SampleMethodic>> GetSelectedSamplesMethodics()
        {
            // Сбор методик
            Dictionary<T, IList<SampleMethodic>> result = new Dictionary<T, IList<SampleMethodic>>();
            foreach (T o in SelectedSamples)
            {
                // Dictionary.Add throws if SelectedSamples holds the same sample twice.
                result.Add(o, o.Orders);
            }
            return result;
        }

        /// <summary>
        /// Each order's sample must be in Samples, because otherwise IndexOf returns -1 and the
        /// indexer throws.
        /// </summary>
        protected override void OrdersCreated(ICollection<SampleOrder> orders)
        {
            // Для каждого назначения
            foreach (var sampleorder in orders)
            {
                // Находим образец
                var sample = Samples[Samples.IndexOf((T)sampleorder.Sample)];

                // Ищем методику
                bool found = false;
                // Matching on methodic id keeps one order per methodic, so an order for a methodic
                // already on the sample is ignored.
                foreach (var sm in sample.Orders)
                {
                    // Найдено назначение методики - выход
                    if (sm.MethodicId == sampleorder.Methodic.Id)
                    {
                        found = true; break;
                    }
                }

                // Если не найдено - добавление элемента
                if (!found)
                {
                    sample.Orders.Add(new SampleMethodic()
                    {
                        Code = sampleorder.Methodic.Code,
                        Id = sampleorder.Id,
                        MethodicId = sampleorder.IdMethodic,
                        SampleId = sampleorder.IdSample,
                        OrderStatus = (OrderStatus)sampleorder.Status,
                        MethodicStatus = (MethodicStatus)sampleorder.Methodic.Status,
                        ShortName = sampleorder.Methodic.ShortName
                    });
                }
            }
            // Rebuilds the display from Orders, then PropertyChanged notifies bindings.
            RefreshSampleMethodics();
            OnPropertyChanged("SampleMethodics");
        }
        #endregion

        #region Обработка событий от dsSaampleRegistration
        protected override void sampleRegistration_SampleSaved(SampleWS sample)
        {
            sample.UpdateLite();
            // Id 0 means the sample is not in the list yet: it is appended and gets the next
            // temporary id on both the wrapper and its entity.
            if (sample.Id == 0)
            {
                Samples.Add((T)sample.Entity);
                sample.Entity.Id = sample.Id = nextSampleId--;
            }
            // Назначения присоединяются в сервисе - нужно добавить из ответа сервиса
            if (sample.SampleOrders != null) 
            {
                ((T)sample.Entity).Orders.Clear();
                // Orders returned by the service replace the entity's orders wholesale; a missing
                // IdTaskMethodic becomes -1.
                foreach (var smorder in sample.SampleOrders)
                {
                    ((T)sample.Entity).Orders.Add(new SampleMethodic()
                        {
                            Code = smorder.Methodic.Code,
                            IdTaskMethodic = smorder.IdTaskMethodic ?? -1,
                            Id = smorder.Id,
                            MethodicId = smorder.IdMethodic,
                            MethodicStatus = (MethodicStatus) smorder.Methodic.Status,
                            SampleId = smorder.IdSample,
                            OrderStatus = (OrderStatus) smorder.Status,
                            ShortName = smorder.Methodic.ShortName
                        });
                }
            }
            // The base handler runs after the orders are rebuilt, and the display refresh runs
            // last.
            base.sampleRegistration_SampleSaved(sample);
            RefreshSampleMethodics();
        }
        #endregion

        #region Реализации абстрактных методов базового класса (методы выполнения команд)
        /// <summary>
        /// Iterates a copy of orders, so removal stays valid even when orders is SampleMethodics
        /// itself, the collection being modified.
        /// </summary>
        protected override void DoDeleteOrders(ICollection<SampleMethodic> orders)
        {
            // Удалить назначения
            foreach (var order in orders.ToList())
            {
                SelectedSample.Orders.Remove(order);
                SampleMethodics.Remove(order);
            }
        }

        protected override void DoDeleteSamples()
        {
            // Selected samples are copied into an array first, so the removal loop does not
            // enumerate SelectedSamples while Samples changes.
            T[] samples = new T[SelectedSamples.Count];
            int i = 0;
            // Забираем список выделенных образцов
            foreach (T s in SelectedSamples)
            {
                samples[i++] = s;
            }

            // Удаляем образцы из списка отображения
            foreach (var s in samples)
            {
                if (!s.IsNew())
                    deletedsamples.Add(s);
                Samples.Remove(s);
            }
        }
        #endregion
    }
}
