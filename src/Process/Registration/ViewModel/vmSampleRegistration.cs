using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataAccess.Entities;
using Rotor.Helpers;
using Rotor.Process.Registration.Localization;
using Rotor.Process.Registration.View;
using Utilities.MVVM;

namespace Rotor.Process.Registration.ViewModel
{
    /// <summary>
    /// Registers a new sample or edits one: its identifier, biomaterial, dates, sender, patient and the methodics to
    /// order. Save asks PreviewSampleSaved whether the identifier is free, then hands the sample to SampleSaved,
    /// whose handler stores it (or keeps it in an unsaved list).
    /// </summary>
    public class vmSampleRegistration : MultiViewWorkspace<viewSampleRegistration>
    {
        private Biomaterial selectedBiomaterial;

        public vmSampleRegistration(Sample_Patient sample)
        {
            Entity = sample;
            Sample = new SampleWS(sample);
            IsNewSample = sample.IsNew();
            DisplayName = IsNewSample ? SampleRegistrationRes.RegisterNewSampleText : SampleRegistrationRes.ChangeSampleDataText;
            if (sample.SamplingDate == DateTime.MinValue)
                sample.SamplingDate = DateTime.Now;
            if (sample.CreatedOn == DateTime.MinValue)
                sample.CreatedOn = DateTime.Now;
            sample.BeginEdit();

            var patient = sample.Patient;
            PatientInfo = patient == null ? "" : patient.Info;
            PatientAdditionalInfo = patient == null ? "" : patient.AdditionalInfo;
            PatientExternalId = patient == null ? "" : patient.ExternalId;

            Methodics = Rotor.View.OrderableMethodics.Items;
            // The orders the sample has: in a list of unsaved samples its Orders, else the stored ones.
            existingOrders = (sample.OrdersInitiated
                ? sample.Orders.Select(o => new SampleOrder { Id = o.Id, IdSample = o.SampleId, IdMethodic = o.MethodicId, IdTaskMethodic = o.IdTaskMethodic < 0 ? (long?)null : o.IdTaskMethodic, Status = (int)o.OrderStatus })
                : sample.SampleOrders).ToList();
            OrderedMethodicIds = new HashSet<long>(existingOrders.Select(o => o.IdMethodic));
            SelectedMethodics = new ObservableCollection<Methodic>(Methodics.Where(o => OrderedMethodicIds.Contains(o.Id)));
            SelectedMethodics.CollectionChanged += (s, e) => OnPropertyChanged("Biomaterials");
            selectedBiomaterial = sample.IdBiomaterial > 0 ? sample.Biomaterial : null;
        }

        public event Action<SampleWS> SampleSaved;
        public event Action<SampleWS, CancelMessageEventArgs> PreviewSampleSaved;
        public event Action SampleAlreadyExists;

        public Sample_Patient Entity { get; private set; }
        public SampleWS Sample { get; private set; }
        public bool IsNewSample { get; private set; }
        public bool IsPatientInfoVisible { get; private set; } = true;

        public string PatientInfo { get; set; }
        public string PatientAdditionalInfo { get; set; }
        public string PatientExternalId { get; set; }

        /// <summary>The active methodics that may be ordered.</summary>
        public IList<Methodic> Methodics { get; private set; }
        public ObservableCollection<Methodic> SelectedMethodics { get; private set; }
        private HashSet<long> OrderedMethodicIds { get; set; }
        private readonly List<SampleOrder> existingOrders;

        /// <summary>The biomaterials every chosen methodic accepts (all when none is chosen).</summary>
        public IEnumerable<Biomaterial> Biomaterials
        {
            get
            {
                var all = Biomaterial.All().ToList();
                if (SelectedMethodics.Count == 0)
                    return all;
                var ids = SelectedMethodics.Select(o => o.Id).ToList();
                var links = MethodicBiomaterial.Find(o => ids.Contains(o.IdMethodic));
                return all.Where(b => ids.All(m => links.Any(l => l.IdMethodic == m && l.IdBiomaterial == b.Id))).ToList();
            }
        }

        /// <summary>
        /// A stored sample whose orders are already processed keeps its biomaterial; otherwise the change is confirmed.
        /// </summary>
        public Biomaterial SelectedBiomaterial
        {
            get { return selectedBiomaterial; }
            set
            {
                if (value == null || selectedBiomaterial != null && value.Id == selectedBiomaterial.Id)
                    return;
                if (!IsNewSample && selectedBiomaterial != null)
                {
                    if (Entity.SampleOrders.Any(o => o.Status != (int)DataAccess.Enums.OrderStatus.Accepted))
                    {
                        Shugar.ShowErrorMessage(SampleRegistrationRes.BiomaterialChangedError);
                        OnPropertyChanged("SelectedBiomaterial");
                        return;
                    }
                    if (!Shugar.YesNoConfirm(SampleRegistrationRes.BiomaterialChangedQuestion))
                    {
                        OnPropertyChanged("SelectedBiomaterial");
                        return;
                    }
                }
                selectedBiomaterial = value;
                Entity.Biomaterial = value;
                OnPropertyChanged("SelectedBiomaterial");
            }
        }

        public void HidePatientInfo()
        {
            IsPatientInfoVisible = false;
            MainContent.EditPatientRow = false;
            OnPropertyChanged("IsPatientInfoVisible");
        }

        public bool OnSaveSampleCanExecute()
        {
            return !string.IsNullOrEmpty(Sample.Number) && selectedBiomaterial != null;
        }

        public void OnSaveSampleExecute()
        {
            var args = new CancelMessageEventArgs();
            if (PreviewSampleSaved != null)
                PreviewSampleSaved(Sample, args);
            if (args.Cancel)
            {
                if (SampleAlreadyExists != null)
                    SampleAlreadyExists();
                return;
            }

            if (IsPatientInfoVisible)
                SavePatient();
            Entity.BiomaterialName = selectedBiomaterial.Name;
            Entity.EndEdit();
            // All its orders: a list of unsaved samples replaces the sample's orders with these.
            Sample.SampleOrders = existingOrders.Concat(SelectedMethodics.Where(o => !OrderedMethodicIds.Contains(o.Id))
                .Select(o => new SampleOrder { Sample = Entity, Methodic = o })).ToList();

            if (SampleSaved != null)
                SampleSaved(Sample);
            // A handler that stored the sample gave it its id: the open lists read it and select it.
            if (IsNewSample && !Entity.IsNew() && App.EventsManager != null)
            {
                App.EventsManager.RefreshSamples(this);
                App.EventsManager.SampleCreated(this, Entity);
            }
            CloseCommand.Execute(null);
        }

        public void OnCancelSaveSampleExecute()
        {
            Entity.CancelEdit();
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// The patient texts go to the sample's patient (a new one when it had none); all empty means no patient.
        /// </summary>
        private void SavePatient()
        {
            bool empty = string.IsNullOrEmpty(PatientInfo) && string.IsNullOrEmpty(PatientAdditionalInfo) && string.IsNullOrEmpty(PatientExternalId);
            var patient = Entity.Patient;
            if (empty)
            {
                Entity.Patient = null;
                Entity.PatientInfo = Entity.PatientInfoEx = Entity.PatientExtId = "";
                return;
            }
            var ws = new PatientWS(patient ?? new Patient()) { Info = PatientInfo, AdditionalInfo = PatientAdditionalInfo, ExternalId = PatientExternalId };
            ws.Update();
            Entity.Patient = ws.Entity;
            Entity.PatientInfo = PatientInfo;
            Entity.PatientInfoEx = PatientAdditionalInfo;
            Entity.PatientExtId = PatientExternalId;
        }
    }
}
