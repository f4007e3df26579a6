/*
 * Shows registered samples as a paged list, along with the methodics ordered for them, and keeps
 * both in step with app-wide sample and task events. Both lists are read through providers. The
 * sample provider's search expression limits rows by creation date and, when the setting is on, by
 * the current user. Just before a query runs, a hook can add a join that keeps only samples with
 * orders for the methodics picked in a popup. Edits, new orders, deleted orders and saved samples
 * are written to storage first and then followed by a refresh, so the lists re-read the stored
 * state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;
using DataAccess.Providers;
using Utilities.DataVirtualization;
using System.IO;
using Rotor.Properties;
using Rotor.ViewModel;
using Rotor.Process.Analysis.ViewModel;
using Rotor.Helpers;
using Rotor.Interoperability;
using Rotor.Process.Registration.Localization;
using Rotor.Process.Registration.View;
using ControlLibrary.Popups;
using Utilities.MVVM;


namespace Rotor.Process.Registration.ViewModel
{
    class vmSampleList : vmSampleListBase<viewSampleList, Sample_Patient>
    {
        /// <summary>
        /// Reads both date bounds on every call, so it follows later changes to the from and to
        /// dates; the upper bound is the to-date plus one day, so samples created on the to-date
        /// are included.
        /// </summary>
        public Func<Sample, bool> SampleSearchExpression { get; private set; }

        public vmSampleList()
        {
            DisplayName = SampleListRes.SamplesText;

            App.EventsManager.OnRefreshSamples += EventsManager_RefreshSamples;
            App.EventsManager.OnTaskCreated += EventsManager_RefreshSamples;
            App.EventsManager.OnSampleCreated += EventsManager_OnSampleCreated;
            this.MainContent.SamplesFilterApplied += new System.Action(MainContent_SamplesFilterApplied);

            provider = new SamplePatientItemsProvider();
            // Lets the methodic filter add a join to each query the provider builds.
            provider.OnQueryConstructed += new System.Action<SubSonic.Query.SqlQuery>(provider_OnQueryConstructed);

            // Computed once here, so the provider's upper bound stays at the to-date plus one day
            // as of construction, while SamplesShowFromDate is read each time the expression is
            // evaluated.
            var dateto = SamplesShowToDate.AddDays(1);
            if (Settings.Default.FilterDataByUser)
            {
                provider.SearchExpression = o => o.CreatedOn >= this.SamplesShowFromDate && o.CreatedOn <= dateto && o.CreatedBy == DataAccess.Environment.UserInfo;
            }
            else
            {
                provider.SearchExpression = o => o.CreatedOn >= this.SamplesShowFromDate && o.CreatedOn <= dateto;
            }

            Samples = new VirtualizingCollection<Sample_Patient>(provider, 30);
            SampleMethodics = new VirtualizingCollection<SampleMethodic>(sampleMethodicsprovider);

            MaxDate = DateTime.Today;
            SampleSearchExpression = new Func<Sample, bool>(o => (o.CreatedOn >= this.SamplesShowFromDate && o.CreatedOn <= this.SamplesShowToDate.AddDays(1)));
        }

        private void EventsManager_OnSampleCreated(object sender, DataEventArgs<Sample> e)
        {
            if (e.Data == null)
            {
                return;
            }
            // Only the Id is set on the object passed to IndexOf; a negative result means the
            // sample is not in the loaded list, and then no change is raised.
            Sample_Patient s = new Sample_Patient { Id = e.Data.Id };
            SelectedSampleIndex = Samples.IndexOf(s);
            if (SelectedSampleIndex >= 0)
            {
                OnPropertyChanged<vmSampleList>(o => o.SelectedSampleIndex);
            }
        }

        /// <summary>
        /// Handles both OnRefreshSamples and OnTaskCreated; the selection is cleared before the
        /// lists are re-read.
        /// </summary>
        private void EventsManager_RefreshSamples(object sender, EventArgs e)
        {
            SelectedSample = null;
            this.RefreshSamples();
            this.RefreshSampleMethodics();
        }

        /// <summary>
        /// Replaces the date-bounded expression from the constructor, leaving at most the user
        /// condition, or no condition when per-user filtering is off.
        /// </summary>
        void MainContent_SamplesFilterApplied()
        {
            if (Settings.Default.FilterDataByUser)
            {
                provider.SearchExpression = o => o.CreatedBy == DataAccess.Environment.UserInfo;
            }
            else
            {
                provider.SearchExpression = null;
            }
        }

        /// <summary>
        /// Обработка пробирки после сохранения
        /// </summary>
        /// <param name="sample">Сохраненная проба</param>
        protected override void sampleRegistration_SampleSaved(SampleWS sample)
        {
            // The sample is updated before the base handling sees it; the list is read again so a new one is in it.
            sample.Update();
            RefreshSamples();
            base.sampleRegistration_SampleSaved(sample);
        }
        
        /// <summary>
        /// Set-only; a new sample is saved first so it exists in storage before the list is re-read
        /// and the row is looked up by Id to select it.
        /// </summary>
        public virtual DataAccess.Entities.Sample FindedSample
        {
            set
            {
                if (value != null)
                {
                    if (value.IsNew())
                    {
                        value.Save();
                    }
                    this.RefreshSamples();
                    SelectedSampleIndex = Samples.IndexOf(new Sample_Patient() { Id = value.Id });
                    if (SelectedSampleIndex >= 0)
                    {
                        OnPropertyChanged<vmSampleList>(o => o.SelectedSampleIndex);
                    }
                }
            }
        }

        public DateTime MaxDate { get; set; }

        /// <summary>
        /// The change notification makes bindings read the refreshed collection again.
        /// </summary>
        public void RefreshSamples()
        {
            ((IRefreshableVirtualizingCollection)Samples).Refresh();
            OnPropertyChanged("Samples");
        }

        protected override void DoRefreshSampleMethodics()
        {
            ((IRefreshableVirtualizingCollection)SampleMethodics).Refresh();
        }

        /// <summary>
        /// Raises the app-wide refresh, which also reaches this instance's
        /// EventsManager_RefreshSamples through its subscription.
        /// </summary>
        protected override void SamplesDeleted()
        {
            App.EventsManager.RefreshSamples(this);
        }

        /// <summary>
        /// One provider is reused, and its expression is replaced for each selected sample before
        /// FetchAll runs; Add throws if the same sample occurs twice in SelectedSamples.
        /// </summary>
        protected override Dictionary<Sample_Patient, IList<SampleMethodic>> GetSelectedSamplesMethodics()
        {
            SampleMethodicsProvider prv = new SampleMethodicsProvider();
            Dictionary<Sample_Patient, IList<SampleMethodic>> result = new Dictionary<Sample_Patient, IList<SampleMethodic>>();
            foreach (Sample_Patient item in SelectedSamples)
            {
                prv.SearchExpression = o => o.IdSample == item.Id;
                result.Add(item, prv.FetchAll());
            }
            return result;
        }

        protected override void OrdersCreated(ICollection<SampleOrder> orders)
        {
            foreach (var item in orders)
            {
                item.Save();
            }
            this.RefreshSampleMethodics();
        }

        protected override void DoDeleteOrders(ICollection<SampleMethodic> orders)
        {
            List<SampleMethodic> lstorders = new List<SampleMethodic>();
            lstorders.AddRange(orders);
            // Matches each selected methodic to the stored order with the same Id; methodics with
            // no matching order are skipped.
            IEnumerable<SampleOrder> result = from td in lstorders
                                              join so in SampleOrder.All()
                                              on td.Id equals so.Id
                                              select so;
            foreach (SampleOrder item in result)
            {
                // A failure in the delete or the report for one order shows a message and moves on
                // to the next order; if the delete succeeded before the report failed, the order
                // stays deleted.
                try
                {
                    item.Delete();
                    ASTM.LisDataExchangeDriver.SendRejectedOrderToLis(item);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format(SampleListRes.MethodicDeleteError, item.Methodic.ShortName, ex.Message));
                    continue;
                }
            }
            // Refreshes once after all orders, not after each one.
            this.RefreshSampleMethodics();
        }

        /// <summary>
        /// Returns true only when the base accepts the edit, the object is a Sample_Patient and
        /// validation reports no error; only then is it saved and its patient's samples refreshed.
        /// </summary>
        public override bool SampleEditCommit(object s)
        {
            if (base.SampleEditCommit(s))
            {
                Sample_Patient sample = s as Sample_Patient;
                if (sample != null)
                {
                    sample.Validate();
                    if (sample.IsError)
                    {
                        return false;
                    }
                    sample.Save();
                    if (sample.Patient != null)
                    {
                        App.EventsManager.RefreshPatientSamples(this, sample.Patient);
                    }
                    return true;
                }
            }
            return false;
        }

        public void SaveSample()
        {
            SelectedSample.Save();
        }

        public bool IsMethodicFilterEnabled { get; set; }

        /// <summary>
        /// When the flag is set, the methodic picker opens and the result arrives in
        /// order_SelectionComplete; when cleared, the list is re-read and the query hook skips the
        /// join even though methodicIds keeps its old values.
        /// </summary>
        public void ToggleFilterByMethodic()
        {
            if (IsMethodicFilterEnabled)
            {
                vmMethodicSelection order = new vmMethodicSelection();
                order.ActivateFilterStyle();
                order.SelectionComplete += order_SelectionComplete;
                PopupDialog.Show(order);
            }
            else
            {
                OnPropertyChanged<vmSampleList>(o => o.IsMethodicFilterEnabled);
                RefreshSamples();
            }
        }

        /// <summary>
        /// The report receives the provider's current query, so it uses the same filters as the
        /// list; the window is non-modal and not kept on top.
        /// </summary>
        public void PrintSamples()
        {
            vmSamplesReport report = new vmSamplesReport(provider.GetQuery());
            var w = PopupDialog.Create(report) as System.Windows.Window;
            w.Topmost = false;
            w.Show();
        }

        public bool CanPrintSamples()
        {
            return CanDoAnything() && Samples.Count > 0;
        }

        /// <summary>
        /// Adds the join only when the flag is set and at least one methodic Id is stored; for
        /// example, Ids 3 and 7 keep samples that have an order whose methodic Id is 3 or 7.
        /// </summary>
        void provider_OnQueryConstructed(SubSonic.Query.SqlQuery query)
        {
            if (IsMethodicFilterEnabled && methodicIds.Count > 0)
            {
                query.InnerJoin(DatabaseInfo.cschema.Sample_PatientDef.Id, DatabaseInfo.cschema.SampleOrdersDef.IdSample).And(SampleOrdersTable.IdMethodicColumnQualifiedName).In(methodicIds);
            }
        }

        /// <summary>
        /// An empty selection turns the filter off and raises the change, but does not re-read the
        /// list.
        /// </summary>
        private void order_SelectionComplete(ICollection<Methodic> _methodics)
        {
            methodicIds.Clear();
            foreach (Methodic item in _methodics)
            {
                methodicIds.Add(item.Id);
            }
            IsMethodicFilterEnabled = methodicIds.Count > 0;
            OnPropertyChanged<vmSampleList>(o => o.IsMethodicFilterEnabled);
            if (IsMethodicFilterEnabled)
            {
                RefreshSamples();
            }
        }

        /// <summary>
        /// Unsubscribes from the events attached in the constructor so the app-wide events manager
        /// no longer calls this instance.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            App.EventsManager.OnRefreshSamples -= EventsManager_RefreshSamples;
            App.EventsManager.OnTaskCreated -= EventsManager_RefreshSamples;
            App.EventsManager.OnSampleCreated -= EventsManager_OnSampleCreated;
        }

        public override bool DoBeforeExportSamples()
        {
            return true;
        }
        
        SamplePatientItemsProvider provider;


        /// <summary>
        /// Ids chosen in the methodic picker; it is read by the query hook whenever the filter flag
        /// is set.
        /// </summary>
        List<long> methodicIds = new List<long>();
    }
}
