/*
 * Collects cross-screen notifications about samples, tasks, patients, persons, authorizations,
 * calculations and results in one manager. Each event keeps its handlers in the inherited EventSet
 * under its own static EventKey, and a matching public method raises it, so one screen can notify
 * every subscribed screen without holding references to them. Events that carry data wrap the
 * object in DataEventArgs, which handlers read as e.Data. Overloads without a sender pass the
 * manager itself. Task completion is the one event the manager also handles: the constructor hooks
 * its own handler to OnTaskCompleted.
 */
using System;
using System.Collections.Generic;
using DataAccess.Entities;
using Rotor.Process.Analysis.ViewModel;
using Utilities.MVVM;

namespace Rotor.Interoperability
{
    public class RotorEventsManager : InterEventsManager
    {

        /// <summary>
        /// The key is static, so all instances share one key object per event; the add, remove and
        /// Raise calls for one event must all use that same key, or handlers attached under one key
        /// are never reached by raising under another.
        /// </summary>
        protected static readonly EventKey ekRefreshSamples = new EventKey();
        public event EventHandler OnRefreshSamples
        {
            add { this.EventSet.Add(ekRefreshSamples, value); }
            remove { this.EventSet.Remove(ekRefreshSamples, value); }
        }

        /// <summary>
        /// Carries no data; handlers get EventArgs.Empty and have to reload the samples themselves.
        /// </summary>
        public void RefreshSamples(object sender)
        {
            this.EventSet.Raise(ekRefreshSamples, sender, EventArgs.Empty);
        }

        protected static readonly EventKey ekSamplesCreated = new EventKey();
        public event EventHandler<DataEventArgs<Sample>> OnSampleCreated
        {
            add { this.EventSet.Add(ekSamplesCreated, value); }
            remove { this.EventSet.Remove(ekSamplesCreated, value); }
        }

        /// <summary>
        /// The new sample travels as e.Data, so handlers can add it to their lists without
        /// reloading everything.
        /// </summary>
        public void SampleCreated(object sender, Sample sample)
        {

            this.EventSet.Raise(ekSamplesCreated, sender, new DataEventArgs<Sample>(sample));

        }

        protected static readonly EventKey ekTaskCreated = new EventKey();
        public event EventHandler<DataEventArgs<DeviceTask>> OnTaskCreated
        {
            add { this.EventSet.Add(ekTaskCreated, value); }
            remove { this.EventSet.Remove(ekTaskCreated, value); }
        }

        public void TaskCreated(object sender, DeviceTask task)
        {
            this.EventSet.Raise(ekTaskCreated, sender, new DataEventArgs<DeviceTask>(task));
        }

        protected static readonly EventKey ekRefreshPatientSamples = new EventKey();
        public event EventHandler<DataEventArgs<Patient>> OnRefreshPatientSamples
        {
            add { this.EventSet.Add(ekRefreshPatientSamples, value); }
            remove { this.EventSet.Remove(ekRefreshPatientSamples, value); }
        }

        /// <summary>
        /// Handlers learn from e.Data which patient's samples changed.
        /// </summary>
        public void RefreshPatientSamples(object sender, Patient patient)
        {
            this.EventSet.Raise(ekRefreshPatientSamples, sender, new DataEventArgs<Patient>(patient));
        }

        protected static readonly EventKey ekRefreshPersons = new EventKey();
        public event EventHandler OnRefreshPersons
        {
            add { this.EventSet.Add(ekRefreshPersons, value); }
            remove { this.EventSet.Remove(ekRefreshPersons, value); }
        }

        public void RefreshPersons(object sender)
        {
            this.EventSet.Raise(ekRefreshPersons, sender, new EventArgs());
        }

        protected static readonly EventKey eknRefreshTaskList = new EventKey();
        public event EventHandler OnRefreshTaskList
        {
            add { this.EventSet.Add(eknRefreshTaskList, value); }
            remove { this.EventSet.Remove(eknRefreshTaskList, value); }
        }

        public void RefreshTaskList(object sender)
        {
            this.EventSet.Raise(eknRefreshTaskList, sender, new EventArgs());
        }
        /// <summary>
        /// Raises the same event as the overload above, with the manager as sender, for callers
        /// that have no sender of their own.
        /// </summary>
        public void RefreshTaskList()
        {
            this.EventSet.Raise(eknRefreshTaskList, this, new EventArgs());
        }

        protected static readonly EventKey ekTaskCompleted = new EventKey();
        /// <summary>
        /// Событие завершения выполнения задачи на АМ
        /// </summary>
        public event EventHandler<DataEventArgs<DeviceTask>> OnTaskCompleted
        {
            add { this.EventSet.Add(ekTaskCompleted, value); }
            remove { this.EventSet.Remove(ekTaskCompleted, value); }
        }

        /// <summary>
        /// The manager is always the sender here, and the handler attached in the constructor
        /// receives this event along with outside subscribers.
        /// </summary>
        public void SendTaskCompleted(DeviceTask data)
        {
            this.EventSet.Raise(ekTaskCompleted, this, new DataEventArgs<DeviceTask>(data));
        }

        /// <summary>
        /// Attaching in the constructor means every instance handles task completion without any
        /// setup by its callers.
        /// </summary>
        public RotorEventsManager()
        {
            OnTaskCompleted += new EventHandler<DataEventArgs<DeviceTask>>(EventsManager_OnTaskCompleted);
        }

        /// <summary>
        /// Завершение рассчетов
        /// </summary>
        protected static readonly EventKey ekCalculateFinished = new EventKey();
        /// <summary>
        /// Событие завершения рассчетов
        /// </summary>
        public event EventHandler OnCalculateFinished
        {
            add { this.EventSet.Add(ekCalculateFinished, value); }
            remove { this.EventSet.Remove(ekCalculateFinished, value); }
        }

        public void SendCalculateFinished()
        {
            this.EventSet.Raise(ekCalculateFinished, this, EventArgs.Empty);
        }

        protected static readonly EventKey eknRefreshAuthorizedList = new EventKey();
        public event EventHandler OnRefreshAuthorizedList
        {
            add { this.EventSet.Add(eknRefreshAuthorizedList, value); }
            remove { this.EventSet.Remove(eknRefreshAuthorizedList, value); }
        }

        public void RefreshAuthorizedList(object sender)
        {
            this.EventSet.Raise(eknRefreshAuthorizedList, sender, new EventArgs());
        }
        /// <summary>
        /// Raises the same event as the overload above, with the manager itself as sender.
        /// </summary>
        public void RefreshAuthorizedList()
        {
            this.EventSet.Raise(eknRefreshAuthorizedList, this, new EventArgs());
        }

        protected static readonly EventKey eknRefreshResultList = new EventKey();
        public event EventHandler<DataEventArgs<KeyValuePair<Int64, IEnumerable<SampleResult>>>> OnRefreshResultList
        {
            add { this.EventSet.Add(eknRefreshResultList, value); }
            remove { this.EventSet.Remove(eknRefreshResultList, value); }
        }

        /// <summary>
        /// Runs whenever OnTaskCompleted is raised. CreateWorkspace reports through isExisting
        /// whether the done-tasks workspace was already present; only in that case is
        /// SendTaskCompleted called, which raises OnTaskCompleted again with the same task.
        /// </summary>
        private void EventsManager_OnTaskCompleted(object sender, DataEventArgs<DeviceTask> e)
        {
            bool isExisting;

            App.MainViewModel.CreateWorkspace<vmDoneDeviceTasksList>(out isExisting);
            if (isExisting)
            {
                this.SendTaskCompleted(e.Data);
            }
        }

        /// <summary>
        /// Packs the task id as Key and its results as Value; for example RefreshResultList(this,
        /// 42, results) gives handlers e.Data.Key == 42 and e.Data.Value == results.
        /// </summary>
        public void RefreshResultList(object sender, long taskId, IEnumerable<SampleResult> results)
        {
            EventSet.Raise(eknRefreshResultList, sender, new DataEventArgs<KeyValuePair<long, IEnumerable<SampleResult>>>(new KeyValuePair<long, IEnumerable<SampleResult>>(taskId, results)));
        }

        /// <summary>
        /// Same packing as the overload above, with the manager as sender.
        /// </summary>
        public void RefreshResultList(long taskId, IEnumerable<SampleResult> results)
        {
            EventSet.Raise(eknRefreshResultList, this, new DataEventArgs<KeyValuePair<long, IEnumerable<SampleResult>>>(new KeyValuePair<long, IEnumerable<SampleResult>>(taskId, results)));
        }
    }
}
