/*
 * Base view model for a sample list screen, generic over the sample entity type. It tracks the
 * selected sample and that sample's ordered methodics, and it opens the registration and patient
 * editors by swapping the workspace content. It also turns a methodic selection into orders for
 * the selected samples. Selecting a sample stores its id, which the methodics provider's search
 * expression reads, and then calls the abstract refresh so derived classes can reload methodics.
 * Before a sample is saved, a preview handler checks whether its identifier already exists within
 * a date window; after the save, the saved handler finds the sample in Samples again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using CommonLib;
using ControlLibrary.Popups;
using ControlLibrary.Popups.EditBoxes;
using DataAccess.Entities;
using DataAccess.Providers;
using DeviceHighDriverLib;
using DeviceHighDriverLib.CommonControls;
using DeviceHighDriverLib.TaskRegistration;
using Rotor.ASTM;
using Rotor.Helpers;
using Rotor.Process.Registration.Localization;
using Utilities;
using Utilities.MVVM;
using SampleListRes = Rotor.Process.Registration.Localization.SampleListRes;

namespace Rotor.Process.Registration.ViewModel {
    public abstract partial class vmSampleListBase<TContentView, T> : MultiViewWorkspace<TContentView>,
        ISampleListViewModel
        where TContentView : FrameworkElement, new()
        where T : Sample_Patient, new() {
        #region Constructors

        /// <summary>
        /// -1 marks "no selection", the same value the SelectedSample setter stores for a null
        /// sample.
        /// </summary>
        protected vmSampleListBase() {
            SelectedSampleId = -1;
            // The default range runs from OldSamplesIgnoreLastDays days before today up to today;
            // a setting of 7 on the 10th gives the 3rd to the 10th.
            SamplesShowFromDate = DateTime.Today.AddDays(-Properties.Settings.Default.OldSamplesIgnoreLastDays);
            SamplesShowToDate = DateTime.Today;
            SelectedOrderMethodics = new ObservableCollection<SampleMethodic>();
            SelectedSamples = new ObservableCollection<T>();
            SelectedSampleIndex = -1;
            // The lambda reads SelectedSampleId through this, so each evaluation uses the id
            // current at that moment, not the -1 set at construction.
            sampleMethodicsprovider = new SampleMethodicsProvider {
                SearchExpression = o => o.IdSample == SelectedSampleId
            };
        }

        #endregion

        #region IWorkspace Members

        protected SampleMethodicsProvider sampleMethodicsprovider;
        public IList<T> Samples { get; protected set; }
        public IList<SampleMethodic> SampleMethodics { get; protected set; }

        /// <summary>
        /// Returns null with no selection and every biomaterial when the sample has no methodics.
        /// Otherwise it returns only the biomaterials that suit the methodics already ordered.
        /// </summary>
        public IEnumerable<Biomaterial> Biomaterials {
            get {
                if (SelectedSample == null)
                    return null;
                if (SampleMethodics.Count == 0)
                    return Biomaterial.All().ToList();
                return BiomaterialsForMethodics.GetBiomaterialsForMethodics(SampleMethodics.Select(o => o.MethodicId));
            }
        }

        public IEnumerable<Biomaterial> BiomaterialsForFilter {
            get { return Biomaterial.All().ToList(); }
        }

        public ObservableCollection<SampleMethodic> SelectedOrderMethodics { get; set; }
        public ObservableCollection<T> SelectedSamples { get; set; }

        #endregion

        #region Command actions

        protected event Action<T> DoPrepareEditSample;
        protected event Action<vmSampleRegistration> DoPrepareSampleRegistration;
        protected event Action DoPrepareAddSampleOrder;
        protected DateTime samplesShowFromDate;
        protected DateTime samplesShowToDate;

        #region Authors activity statement

        public DateTime SamplesShowFromDate {
            get {
                // While the range is in order the getters report the stored dates, and an inverted
                // range widens the filter to all dates.
                return samplesShowFromDate <= samplesShowToDate
                           ? samplesShowFromDate
                           : DateTime.MinValue;
            }
            protected set { samplesShowFromDate = value; }
        }

        /// <summary>
        /// Paired with the getter above, an inverted range (from the 10th to the 5th) reports
        /// MinValue to MaxValue.
        /// </summary>
        public DateTime SamplesShowToDate {
            get { return samplesShowFromDate <= samplesShowToDate ? samplesShowToDate : DateTime.MaxValue; }
            protected set { samplesShowToDate = value; }
        }

        #endregion

        #region Sample registration actions

        /// <summary>
        /// New samples start with the global prefix and suffix before the editor opens.
        /// </summary>
        public void AddSample() {
            var sample = new T {
                Prefix = SampleIdControl.GlobalPrefix,
                Suffix = SampleIdControl.GlobalSuffix
            };
            DoEditSample(sample);
        }

        public void EditSample() {
            DoEditSample(SelectedSample);
        }

        public void EditPatient(Patient patient) {
            var vm = new vmPersonRegistration(patient) {SamplesVisible = false};
            vm.PersonSaved += (o) => App.EventsManager.RefreshSamples(this);
            ChangeContent(vm);
        }

        /// <summary>
        /// DoPrepareEditSample runs before the registration view model is built. The duplicate
        /// check subscribes to PreviewSampleSaved before derived classes can add handlers, and
        /// multicast delegates run in subscription order.
        /// </summary>
        private void DoEditSample(T sample) {
            if (DoPrepareEditSample != null)
                DoPrepareEditSample(sample);
            var smp = new vmSampleRegistration(sample);
            
            smp.PreviewSampleSaved += sampleRegistration_PreviewSampleSaved;
            if (DoPrepareSampleRegistration != null)
                DoPrepareSampleRegistration(smp);
            smp.SampleSaved += sampleRegistration_SampleSaved;
            // Only new samples get this one-shot handler, which re-raises SelectedSampleIndex once
            // the list content is back.
            if (sample.IsNew()) MainContentRestored += contentRestoredOnNewSampleSaved;
            
            ChangeContent(smp);
        }

        /// <summary>
        /// Finds the saved entity by reference in Samples, selects its index and clears its error
        /// flag.
        /// </summary>
        protected virtual void sampleRegistration_SampleSaved(SampleWS sample) {
            SelectedSampleIndex = Samples.IndexOf((T) sample.Entity);
            var sp = Samples[SelectedSampleIndex];
            sp.IsError = false;
        }

        private void contentRestoredOnNewSampleSaved() {
            // Unsubscribing first makes the handler fire only once per saved new sample.
            MainContentRestored -= contentRestoredOnNewSampleSaved;
            OnPropertyChanged("SelectedSampleIndex");
        }

        public void RefreshSampleMethodics() {
            DoRefreshSampleMethodics();
            OnPropertyChanged("SampleMethodics");
        }

        #endregion

        /// <summary>
        /// Single sample action может выполняться.
        /// </summary>
        public bool SampleActionCanExecute() {
            return SelectedSample != null && SelectedSampleIndex >= 0;
        }

        /// <summary>
        /// Метод может выполнить действия с выбранной пробой.
        /// </summary>
        /// <returns>true - Метод может выполнить действия с выбранной пробой. </returns>
        public bool OrderActionCanExecute() {
            return SampleActionCanExecute() && SelectedOrderMethodics.Count > 0;
        }

        #region SelectedSample

        public int SelectedSampleIndex { get; set; }
        protected long SelectedSampleId;
        protected T selectedSample;

        public T SelectedSample {
            get { return selectedSample; }
            // Assigning the same reference does nothing. Otherwise the id is updated before
            // RefreshSampleMethodics, because the provider's filter reads that id.
            set {
                if (value != selectedSample) {
                    selectedSample = value;
                    SelectedSampleId = null == SelectedSample ? -1 : SelectedSample.Id;
                    RefreshSampleMethodics();
                    OnPropertyChanged<vmSampleListBase<TContentView, T>>(o => o.SelectedSample);
                }
            }
        }

        #endregion

        #region Methodics order

        public void OrderMethodics() {
            if (DoPrepareAddSampleOrder != null)
                DoPrepareAddSampleOrder();
            var mms = new vmMethodicSelection();
            mms.SelectionComplete += OrderMethodics_MethodicSelectionComplete;
            PopupDialog.Show(mms);
        }

        /// <summary>
        /// For each selected sample and chosen methodic there are three cases. An already ordered
        /// methodic goes to the duplicate list. A methodic whose biomaterials include the sample's
        /// biomaterial becomes an order. Any other methodic goes to the mismatch list. Example: a
        /// blood sample with X already ordered and Y allowing only urine puts X in duplicates, puts
        /// Y in mismatches, and adds no order.
        /// </summary>
        private void OrderMethodics_MethodicSelectionComplete(ICollection<Methodic> _methodics) {
            var orders = new List<SampleOrder>();
            var selSamplesMethodics = GetSelectedSamplesMethodics();

            // Both maps are keyed by FullId, so samples sharing a FullId share one list of
            // methodic names.
            Dictionary<string, List<string>> notMatchVolumeBioMaterial = new Dictionary<string, List<string>>();
            Dictionary<string, List<string>> duplicatedMethodics = new Dictionary<string, List<string>>();

            foreach(var kvp in selSamplesMethodics) {
                var sample = kvp.Key;
                foreach(var methodic in _methodics) {
                    var methodicId = methodic.Id;
                    if (!kvp.Value.Any(o => o.MethodicId == methodicId)) {
                        if(!methodic.MethodicBiomaterials.Any(o=> o.IdBiomaterial == sample.IdBiomaterial)) {
                            List<string> lst;
                            if(!notMatchVolumeBioMaterial.TryGetValue(sample.FullId, out lst)) {
                                lst = new List<string>();
                                notMatchVolumeBioMaterial.Add(sample.FullId, lst);
                            }
                            lst.Add(methodic.ShortName);
                        }
                        else { // биоматериал в пробе-заказе и в методике совпадают.------------
                            orders.Add(new SampleOrder {
                                                           Sample = sample,
                                                           Methodic = methodic
                                                       }
                            );
                        }
                    }
                    else {
                        List<string> lst;
                        if(!duplicatedMethodics.TryGetValue(sample.FullId, out lst)) {
                            lst = new List<string>();
                            duplicatedMethodics.Add(sample.FullId, lst);
                        }
                        lst.Add(methodic.ShortName);
                    }
                }
            }
            // The warning lists what was rejected, but the orders that did match are still passed
            // to OrdersCreated afterwards.
            if(notMatchVolumeBioMaterial.Count > 0 || duplicatedMethodics.Count > 0) {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(MethodicOrderRes.AbortMethodicSelectionText);
                if(notMatchVolumeBioMaterial.Count > 0) {
                    sb.AppendLine();
                    sb.AppendLine(MethodicOrderRes.BiomaterialNotMatchMessage);
                    BuildSamplesString(sb, notMatchVolumeBioMaterial);
                }
                if(duplicatedMethodics.Count > 0) {
                    sb.AppendLine();
                    sb.AppendLine(MethodicOrderRes.DuplicateMethodicMessage);
                    BuildSamplesString(sb, duplicatedMethodics);
                }
                MessageBox.Show(sb.ToString(), Rotor.Properties.Resources.WelcomeText, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            OrdersCreated(orders);
        }

        /// <summary>
        /// Writes one line per sample in the form "FullId: name1,name2".
        /// </summary>
        private static void BuildSamplesString(StringBuilder sb, IEnumerable<KeyValuePair<string, List<string>>> samples) {
            foreach (var s in samples) {
                sb.AppendLine(string.Format("{0}: {1}", s.Key, string.Join(",", s.Value.ToArray())));
            }
        }

        protected abstract void DoRefreshSampleMethodics();
        protected abstract void SamplesDeleted();
        protected abstract void OrdersCreated(ICollection<SampleOrder> orders);

        /// <summary>
        /// Returns false for anything that is not a T. Patient info, additional info and external
        /// id are copied from the linked patient, or blanked when there is none. The biomaterial
        /// name is updated only when a biomaterial is set, so with none the previous name stays.
        /// </summary>
        public virtual bool SampleEditCommit(object s) {
            var editedSample = s as T;
            if (editedSample == null) return false;
            if (editedSample.Patient != null) {
                editedSample.PatientInfo = editedSample.Patient.Info;
                editedSample.PatientInfoEx = editedSample.Patient.AdditionalInfo;
                editedSample.PatientExtId = editedSample.Patient.ExternalId;
            }
            else {
                editedSample.PatientInfo = "";
                editedSample.PatientInfoEx = "";
                editedSample.PatientExtId = "";
            }
            if (editedSample.Biomaterial != null) {
                editedSample.BiomaterialName = editedSample.Biomaterial.Name;
            }
            return true;
        }

        public void SampleEditBegin() {
            // Removing before adding keeps CheckupExistence subscribed once, however often editing
            // begins.
            SelectedSample.OnValidate -= CheckupExistence;
            SelectedSample.OnValidate += CheckupExistence;
            SelectedSample.BeginEdit();
        }

        public void SampleEditCancel(object s) {
            var sample = s as T;
            if (sample != null) sample.CancelEdit();
        }

        protected abstract void DoDeleteOrders(ICollection<SampleMethodic> orders);

        /// <summary>
        /// A selected sample that is in error is remembered. The method then returns false while
        /// that remembered sample is still in error, even after the selection moves to another
        /// sample.
        /// </summary>
        public bool CanDoAnything() {
            if (SelectedSampleIndex >= 0)
                if (SelectedSample != null)
                    if (SelectedSample.IsError)
                        ErroredSample = SelectedSample;
            return ErroredSample == null || !ErroredSample.IsError;
        }

        private T ErroredSample;

        #endregion

        #region Samples export

        public bool CanImportSampleFromLis() {
            return LisDataExchangeDriver.CanImportSamplesFromLis();
        }

        public void ImportAllSamplesFromLis() {
            LisDataExchangeDriver.RequestAllSamplesFromLis();
        }

        /// <summary>
        /// Empty or cancelled input sends no request; a non-empty error text from the driver is
        /// shown to the user.
        /// </summary>
        public void ImportSampleFromLis() {
            try {
                var sampleNumber = EditBoxBase<EditBoxView>.ShowWithTitle(SampleListRes.EnterSampleIdentifierMessage,
                                                                          EditBoxMode.NoValidation);
                if (!string.IsNullOrEmpty(sampleNumber)) {
                    var error = LisDataExchangeDriver.RequestSampleFromLis(sampleNumber);
                    if (!string.IsNullOrEmpty(error))
                        MessageBox.Show(error);
                }
            }
            catch (Exception ex) {
                new UnknownException(ex);
            }
        }

        public void ExportSamplesToFile(string filename) {
            ApplicationLogger.Debug("ExportSamplesToFile");
            SamplesImport<T>.WriteSamplesInfo(filename, Samples);
            ApplicationLogger.Debug("ExportSamplesToFile done");
        }

        public bool CanExportSamplesToFile() {
            // Export is possible only when Samples holds at least one sample.
            return Samples.Count > 0;
        }

        public abstract bool DoBeforeExportSamples();

        #endregion

        /// <summary>
        /// Derived classes receive the live collection, which is cleared right after DoDeleteOrders
        /// returns, so they must finish using it before then.
        /// </summary>
        public void DeleteOrder() {
            DoDeleteOrders(SelectedOrderMethodics);
            SelectedOrderMethodics.Clear();
        }

        protected abstract Dictionary<T, IList<SampleMethodic>> GetSelectedSamplesMethodics();

        public void DeleteSamples() {
            DoDeleteSamples();
        }

        /// <summary>
        /// The check runs only when the number, prefix or suffix differs from the stored entity. A
        /// CreatedOn of MinValue, meaning it was never set, is replaced by today.
        /// </summary>
        protected void sampleRegistration_PreviewSampleSaved(SampleWS obj, CancelMessageEventArgs e) {
            var identifierChanged = obj.Number != obj.Entity.Number || obj.Prefix != obj.Entity.Prefix || obj.Suffix != obj.Entity.Suffix;
            if (identifierChanged)
                CheckupExistence(new SampleValidateInfo(obj.Prefix, obj.Number, obj.Suffix, obj.CreatedOn.Equals(DateTime.MinValue)?DateTime.Today:obj.CreatedOn, obj.Id, e));
        }

        /// <summary>
        /// A match is another sample (different Id) with the same prefix, number and suffix,
        /// created from OldSamplesIgnoreLastDays days before CreatedOn to one day after. With a
        /// setting of 7 and CreatedOn on the 10th, the window is the 3rd to the 11th inclusive.
        /// </summary>
        protected virtual void CheckupExistence(SampleValidateInfo e) {
            var sample =
                Sample.Find(o =>
                            o.Id != e.Id &&
                            o.Prefix == e.Prefix &&
                            o.Number == e.Number &&
                            o.Suffix == e.Suffix &&
                            o.CreatedOn >= e.CreatedOn.AddDays(-Properties.Settings.Default.OldSamplesIgnoreLastDays) &&
                            o.CreatedOn <= e.CreatedOn.AddDays(1)).FirstOrDefault();
            e.Args.Cancel = sample != null;
            // The message is assigned even when Cancel is false.
            e.Args.Message = SampleCancelEditMessage.SampleExistsForDate;
        }
        #endregion
    }
}
