/*
 * Edits one patient through a PatientWS wrapper and keeps a list of that patient's samples,
 * limited to a creation-date range and, when FilterDataByUser is set, to samples the current user
 * created. The range set in the constructor is kept in fromDate and toDate, so a refresh event for
 * the same patient reloads that range. RefreshSamples replaces stored samples while keeping
 * unsaved ones. Save writes the patient, refreshes the person list, then saves samples or closes,
 * and raises PersonSaved last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using Rotor.Helpers;
using Rotor.Interoperability;
using Rotor.Process.Registration.Localization;
using Rotor.Process.Registration.View;
using DataAccess.Entities;
using Rotor.Properties;
using Environment = DataAccess.Environment;

namespace Rotor.Process.Registration.ViewModel {
	/// <summary>
	/// View Model for detail personal info
	/// </summary>
	public class vmPersonRegistration : vmSampleListWithCancel<viewPersonRegistration, Sample_Patient> {
		/// <summary>
		/// Save completed
		/// </summary>
		public event Action<Patient> PersonSaved = a => {};

		/// <summary>
		/// Base for person save
		/// </summary>
		public PatientWS EditingPatient { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public vmPersonRegistration(Patient person) : base() {
			// Save reads this flag to choose between saving the samples and just closing.
			this.SamplesVisible = true;
			if (App.EventsManager != null)
				App.EventsManager.OnRefreshPatientSamples += this.EventsManager_OnRefreshSamples;
			EditingPatient = new PatientWS(person);
			DisplayName = person.IsNew() 
				? PersonRegistrationRes.RegisterNewPersonText 
				: PersonRegistrationRes.ChangePersonDataText;
			// The upper bound adds one day so that samples created during the whole end date are
			// included; for example, with an end date of the 10th, anything created up to midnight
			// at the start of the 11th qualifies.
			SampleSearchExpression = o => o.CreatedOn >= this.SamplesShowFromDate && o.CreatedOn <= this.SamplesShowToDate.AddDays(1);
			var samples = Settings.Default.FilterDataByUser
				? Sample_Patient.Find(o => o.IdPatient == EditingPatient.Id)
				                .Where(o => o.CreatedOn >= this.SamplesShowFromDate && o.CreatedOn <= this.SamplesShowToDate.AddDays(1) && o.CreatedBy == Environment.UserInfo) 
				: Sample_Patient.Find(o => o.IdPatient == EditingPatient.Id)
				                .Where(o => o.CreatedOn >= this.SamplesShowFromDate && o.CreatedOn <= this.SamplesShowToDate.AddDays(1));
			foreach (var sample in samples) Samples.Add(sample);
			// Kept so that EventsManager_OnRefreshSamples reloads the same range the list was
			// built with.
			fromDate = this.SamplesShowFromDate;
			toDate = this.SamplesShowToDate;
			DoPrepareEditSample += prepareEditSample;
			DoPrepareSampleRegistration += (o) => o.HidePatientInfo();
			OnSave += this.vmPersonRegistration_OnSave;
		}

		private void EventsManager_OnRefreshSamples(object sender, DataEventArgs<Patient> e) {
			// Events for any other patient are ignored.
			if (Equals(e.Data, EditingPatient.Entity)) {
				RefreshSamples(this.fromDate, this.toDate);
			}
		}

		private DateTime fromDate, toDate;
		public void RefreshSamples(ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter.DateTimeFilterViewModel newValue) {
			fromDate = DateTime.MinValue;
			// One day is taken off MaxValue because the query adds a day to the upper bound, and
			// MaxValue.AddDays(1) would throw ArgumentOutOfRangeException.
			toDate = DateTime.MaxValue.AddDays(-1);
			// A disabled filter leaves the full range, whatever min and max it carries.
			if (newValue.IsEnabled) {
				if (newValue.MinValue != null) fromDate = newValue.MinValue.Value;
				if (newValue.MaxValue != null) toDate = newValue.MaxValue.Value;
			}
			RefreshSamples(fromDate, toDate);
		}

		public void RefreshSamples(DateTime from, DateTime to) {
			var samples = Settings.Default.FilterDataByUser
				? Sample_Patient.Find(o => o.IdPatient == EditingPatient.Id)
					.Where(o => o.CreatedOn >= from && o.CreatedOn <= to.AddDays(1) && o.CreatedBy == Environment.UserInfo)
				: Sample_Patient.Find(o => o.IdPatient == EditingPatient.Id)
					.Where(o => o.CreatedOn >= from && o.CreatedOn <= to.AddDays(1));
			// Unsaved samples are left in the list, stored samples outside the range are removed,
			// and stored samples already present are not added twice.
			var list = new List<Sample_Patient>();
			// The stored samples are copied into a separate list first, so Samples can be changed
			// while that list is walked.
			foreach (var sample in Samples) {
				if (!sample.IsNew()) {
					list.Add(sample);
				}
			}
			foreach (var sample in list) {
				if (!samples.Contains(sample)) Samples.Remove(sample);
			}
			foreach (var sample in samples) {
				if (!list.Contains(sample)) {
					Samples.Add(sample);
				}
			}
		}

		private void vmPersonRegistration_OnSave(Sample_Patient sample) {
			// Only unsaved samples are linked to the edited patient; stored ones keep their
			// patient.
			if (sample.IsNew()) sample.Patient = EditingPatient.Entity;
		}

		/// <summary>
		/// Maximal date available for birthday form;
		/// </summary>
		public DateTime MaxDate => DateTime.Today;

		public bool CanSaveExecute() {
			// At least one of Info, AdditionalInfo or ExternalId must be filled in, and
			// CanDoAnything must also allow it.
			return EditingPatient != null && (!string.IsNullOrEmpty(EditingPatient.Info) ||
					!string.IsNullOrEmpty(EditingPatient.AdditionalInfo) ||
					!string.IsNullOrEmpty(EditingPatient.ExternalId))
					&& this.CanDoAnything();
		}

		public void Cancel() {
			this.CloseCommand.Execute(null);
		}

		public void Save() {
			EditingPatient.Update();
			App.EventsManager.RefreshPersons(this);
			if (SamplesVisible)
				SaveSamples();
			else
				this.CloseCommand.Execute(null);
			PersonSaved(EditingPatient.Entity);
		}

		/// <summary>
		/// Sample already exists event
		/// </summary>
		public event Action SampleAlreadyExistsAction = () => {};

		/// <summary>
		/// Finded sample
		/// </summary>
		public Sample FindedSample {
			set {
				// A new sample is matched by FullId against unsaved samples already in the list.
				// If none matches, it is added with a temporary id taken from nextSampleId, which
				// is then decremented so the next addition gets a different id. A stored sample is
				// looked up by Id through IndexOf, and an index below zero raises
				// SampleAlreadyExistsAction.
				if (value != null) {
					Sample_Patient find;
					if (value.IsNew()) {
						find = new Sample_Patient {
							Prefix = value.Prefix,
							Number = value.Number,
							Suffix = value.Suffix,
						};
						find.BiomaterialName = find.Biomaterial.Name;
						// ix starts at -1 and is incremented before each test, so it equals the
						// current element's index when a match breaks the loop.
						var ix = SelectedSampleIndex = -1;
						foreach (Sample_Patient sampleInfo in Samples) {
							ix++;
							if (sampleInfo.IsNew() && sampleInfo.FullId.Equals(find.FullId)) {
								find = sampleInfo;
								SelectedSampleIndex = ix;
								break;
							}
						}
						if (SelectedSampleIndex < 0) {
							find.Id = nextSampleId--;
							Samples.Add(find);
							SelectedSampleIndex = Samples.IndexOf(find);
						}
					} else {
						find = new Sample_Patient { Id = value.Id };
						SelectedSampleIndex = Samples.IndexOf(find);
					}
					if (SelectedSampleIndex >= 0)
						OnPropertyChanged("SelectedSampleIndex");
					else SampleAlreadyExistsAction();
				}
			}
		}

		protected void prepareEditSample(Sample sample) {
			sample.Patient = EditingPatient.Entity;
		}
		
		protected override void OnDispose() {
			base.OnDispose();
			// Removes the handler added in the constructor, so refresh events no longer reach this
			// instance after it is disposed.
			App.EventsManager.OnRefreshPatientSamples -= this.EventsManager_OnRefreshSamples;
		}

		/// <summary>
		/// Sample Search Expression function
		/// </summary>
		public Func<Sample, bool> SampleSearchExpression { get; private set; }

		/// <summary>
		/// Flag that indicates is samples list visible by business logic
		/// </summary>
		public bool SamplesVisible { get; set; }

		public override bool DoBeforeExportSamples() {
			// The patient is saved only when the user confirms, and the answer is returned to the
			// caller.
			bool result = Shugar.YesNoConfirm(PersonRegistrationRes.SavePatientBeforeExport);
			if (result)
				Save();
			return result;
		}
	}
}
