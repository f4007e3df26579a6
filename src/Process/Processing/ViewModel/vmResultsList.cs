/*
 * Backs a list of authorized results that can be browsed by device task, by sample or by patient.
 * Three virtualizing collections read from providers, and the view model pushes the date range,
 * user filter and printed-only flag into those providers. Picking a task or patient narrows the
 * sample provider to that id and reloads samples. Picking a sample fills Orders, which feeds
 * Results. The action methods reset, print, export or send to LIS the results behind the current
 * selection, and most then raise app-wide refresh events; the handlers subscribed in the
 * constructor are removed in OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Rotor.ASTM;
using Rotor.Helpers;
using ControlLibrary.Popups;
using DataAccess;
using DataAccess.Entities;
using DataAccess.Enums;
using DataAccess.Providers;
using Rotor.Process.Processing.Localization;
using Rotor.Process.Processing.View;
using Rotor.Properties;
using SubSonic.Query;
using Utilities.DataVirtualization;
using Utilities.MVVM;
using Microsoft.Reporting.WinForms;

namespace Rotor.Process.Processing.ViewModel
{
    class vmResultsList : MultiViewWorkspace<viewResultList> {
        bool onlyNPrinted;
        public bool OnlyNPrinted
        {
            get { return onlyNPrinted; }
            set
            {
                // Only the sample provider receives this flag, but refresh reloads whichever
                // collection the current grouping shows. In task or patient grouping the flag
                // therefore reaches the list when the samples reload.
                if (onlyNPrinted != value)
                {
                    onlyNPrinted = value;
                    ((SampleTaskProvider)Samples.ItemsProvider).OnlyNPrinted = value;

                    refresh();
                }
            }
        }

        DateTime resultsFilterFromDate;
        public DateTime ResultsFilterFromDate {
          get { return resultsFilterFromDate; }
          set {
            if (resultsFilterFromDate != value) {
                SetFromDate(value);
                refresh();
            }
          }
        }

        /// <summary>
        /// Writes the bound into all three providers without reloading, so the constructor can set
        /// the range before any grouping exists; the property setter adds the reload.
        /// </summary>
        void SetFromDate(DateTime value) {
            resultsFilterFromDate = value;
            ((SampleTaskProvider)Samples.ItemsProvider).ResultsFrom = value;
            ((DeviceTasksWithResultsProvider)DeviceTasks.ItemsProvider).ResultsFrom = value;
            ((PatientsWithResultsProvider)Patients.ItemsProvider).ResultsFrom = value;
        }

        /// <summary>
        /// Providers get the next midnight instead of the picked date, so results stamped at any
        /// time on the chosen day fall before the upper bound. For a To date of some day at 00:00,
        /// ResultsTo becomes 00:00 of the following day.
        /// </summary>
        void SetToDate(DateTime value) {
            resultsFilterToDate = value;
            ((SampleTaskProvider)Samples.ItemsProvider).ResultsTo = value.AddDays(1);
            ((DeviceTasksWithResultsProvider)DeviceTasks.ItemsProvider).ResultsTo = value.AddDays(1);
            ((PatientsWithResultsProvider)Patients.ItemsProvider).ResultsTo = value.AddDays(1);
        }

        DateTime resultsFilterToDate;
        public DateTime ResultsFilterToDate {
            get { return resultsFilterToDate; }
            set {
                if (resultsFilterToDate != value) {
                    SetToDate(value);
                    refresh();
                }
            }
        }

		/// <summary>
		/// The two event subscriptions made here must stay paired with the removals in OnDispose.
		/// </summary>
		public vmResultsList() {
			DisplayName = ResultsListRes.AuthorizedResultsText;

			App.EventsManager.OnRefreshAuthorizedList += EventsManager_OnRefreshAuthorizedList;
			App.EventsManager.OnCalculateFinished += EventsManager_OnCalculateFinished;

			SelectedSamples = new ObservableCollection<SampleTask>();

            // With FilterDataByUser on, each provider is limited through CreatedBy to the current
            // user's records; otherwise it sees every user's data.
            var sampleTaskProvider = Settings.Default.FilterDataByUser ? new SampleTaskProvider() { CreatedBy = DataAccess.Environment.UserInfo } : new SampleTaskProvider();
            var deviceTasksWithResultsProvider = Settings.Default.FilterDataByUser ? new DeviceTasksWithResultsProvider() { CreatedBy = DataAccess.Environment.UserInfo } : new DeviceTasksWithResultsProvider();
            var patientsWithResultsProvider = Settings.Default.FilterDataByUser ? new PatientsWithResultsProvider() { CreatedBy = DataAccess.Environment.UserInfo } : new PatientsWithResultsProvider();
            Samples = new VirtualizingCollection<SampleTask>(sampleTaskProvider);
            DeviceTasks = new VirtualizingCollection<DeviceTask>(deviceTasksWithResultsProvider);
            Patients = new VirtualizingCollection<Patient>(patientsWithResultsProvider);

			Orders = new ObservableCollection<SampleTaskOrder>();

			// The default window runs from today minus DefaultAuthorizedResultsViewPeriod days
			// through the end of today; for a period of 7 that is eight calendar days.
			SetFromDate(DateTime.Today.AddDays(-Settings.Default.DefaultAuthorizedResultsViewPeriod));
            SetToDate(DateTime.Today);

            // This runs last because its setter clears SelectedTask, refreshes Samples and
            // refreshes DeviceTasks, so the providers and Orders must already exist. The field
            // starts false, so the setter does run.
            this.IsGroupedByTasks = true;
		}

		private void EventsManager_OnCalculateFinished(object sender, EventArgs e)
		{
			refresh();
		}

		/// <summary>
		/// Reloads only the collection at the top of the current grouping, then clears the
		/// dependent selections. Clearing SelectedPatient or SelectedTask goes through their
		/// setters, which set the sample provider's id filter to -1 and reload Samples as well.
		/// </summary>
		void refresh() {
			if (IsGroupedByPatients) {
				Patients.Refresh();
				SelectedPatient = null;
			} else if (IsGroupedByTasks) {
				DeviceTasks.Refresh();
				SelectedTask = null;
			} else {
				Samples.Refresh();
			}

			SelectedSample = null;
			SelectedOrder = null;
		}

		/// <summary>
		/// The reload runs only when the event arrives with a non-null sender.
		/// </summary>
		void EventsManager_OnRefreshAuthorizedList(object sender, EventArgs e) {
			if (sender != null) {
				refresh();
			}
		}

		public VirtualizingCollection<SampleTask> Samples { get; private set; }

		/// <summary>
		/// Multi-selection kept by the view, separate from SelectedSample. It drives the bulk
		/// reset, print, export and LIS commands.
		/// </summary>
		public ObservableCollection<SampleTask> SelectedSamples { get; private set; }

		SampleTask selectedSample;

		/// <summary>
		/// SelectedOrder is cleared before Orders is rebuilt from the sample's SampleTaskOrders, so
		/// no order from the previous sample stays selected. Results is announced too because its
		/// value depends on the sample.
		/// </summary>
		public SampleTask SelectedSample {
			get { return selectedSample; }
			set {
				if (selectedSample != value) {
					selectedSample = value;

					SelectedOrder = null;

					Orders.Clear();

					if (selectedSample != null) {
						foreach (var sampleTaskOrder in selectedSample.SampleTaskOrders) {
							Orders.Add(sampleTaskOrder);
						}
					}

					OnPropertyChanged<vmResultsList>(o => o.SelectedSample);
					OnPropertyChanged<vmResultsList>(o => o.Orders);
					OnPropertyChanged<vmResultsList>(o => o.Results);
				}
			}
		}

		/// <summary>
		/// Returns the narrowest set available: null with no sample, the selected order's sets if
		/// one is chosen, in task grouping only the sample's sets for the selected task, and
		/// otherwise all of the sample's sets. In task grouping this relies on SelectedTask being
		/// set whenever a sample is selected.
		/// </summary>
		public List<SampleResultSet> Results {
			get {
				if (SelectedSample == null) {
					return null;
				} else if (SelectedOrder != null) {
					return SelectedOrder.GetResultSets();
				} else if (IsGroupedByTasks) {
					return SelectedSample.GetResultSets(SelectedTask.Id);
				} else {
					return SelectedSample.GetResultSets();
				}
			}
		}

		public VirtualizingCollection<DeviceTask> DeviceTasks { get; private set; }

		DeviceTask selectedTask;
		/// <summary>
		/// The sample provider's filter is written and Samples reloaded on every assignment, even
		/// an unchanged one, so re-selecting the same task reloads its samples. A null task sets
		/// IdTask to -1 and clears IdPatient, which restricts samples to that id rather than
		/// lifting the filter.
		/// </summary>
		public DeviceTask SelectedTask {
			get { return selectedTask; }
			set {
				((SampleTaskProvider)Samples.ItemsProvider).IdPatient = null;
				((SampleTaskProvider)Samples.ItemsProvider).IdTask = value != null ? value.Id : -1;

				if (selectedTask != value) {
					selectedTask = value;

					if (value != null) {
						((SampleTaskProvider)Samples.ItemsProvider).IdTask = selectedTask.Id;
					}

					SelectedSample = null;

					OnPropertyChanged<vmResultsList>(o => o.SelectedTask);
				}
				Samples.Refresh();
			}
		}

		public VirtualizingCollection<Patient> Patients { get; private set; }

		Patient selectedPatient;
		/// <summary>
		/// Mirrors SelectedTask with the roles swapped: IdTask is cleared, IdPatient becomes the
		/// patient id or -1 for null, and Samples is reloaded on every assignment.
		/// </summary>
		public Patient SelectedPatient {
			get { return selectedPatient; }
			set {
				((SampleTaskProvider)Samples.ItemsProvider).IdTask = null;
				((SampleTaskProvider)Samples.ItemsProvider).IdPatient = value != null ? value.Id : -1;

				if (selectedPatient != value) {
					selectedPatient = value;

					if (value != null) {
						((SampleTaskProvider)Samples.ItemsProvider).IdPatient = selectedPatient.Id;
					}

					SelectedSample = null;

					OnPropertyChanged<vmResultsList>(o => o.SelectedPatient);
				}
				Samples.Refresh();
			}
		}

		public ObservableCollection<SampleTaskOrder> Orders { get; private set; }

		SampleTaskOrder selectedOrder;

		/// <summary>
		/// Results is announced with the order because choosing an order narrows Results to that
		/// order's sets.
		/// </summary>
		public SampleTaskOrder SelectedOrder {
			get { return selectedOrder; }
			set {
				if (selectedOrder != value) {
					selectedOrder = value;

					OnPropertyChanged<vmResultsList>(o => o.SelectedOrder);
					OnPropertyChanged<vmResultsList>(o => o.Results);
				}
			}
		}

		bool isGroupedByTasks;

		/// <summary>
		/// The three grouping flags are mutually exclusive only through their true branches:
		/// setting one true turns the other two off. Setting a flag false just stores and notifies,
		/// so the caller must set the new grouping true. The recursion stops because the cleared
		/// flags take the false path.
		/// </summary>
		public bool IsGroupedByTasks {
			get { return isGroupedByTasks; }
			set {
				if (isGroupedByTasks != value) {
					isGroupedByTasks = value;
					if (value) {
						IsGroupedBySamples = false;
						IsGroupedByPatients = false;

						SelectedSample = null;
						SelectedOrder = null;
						SelectedTask = null;

						DeviceTasks.Refresh();
					}
					OnPropertyChanged<vmResultsList>(o => IsGroupedByTasks);
				}
			}
		}

		bool isGroupedBySamples;
		public bool IsGroupedBySamples {
			get { return isGroupedBySamples; }
			set {
				if (isGroupedBySamples != value) {
					isGroupedBySamples = value;
					// In sample grouping both id filters become null, so the sample provider lists
					// every sample in the date range instead of one task's or one patient's.
					if (value) {
						IsGroupedByTasks = false;
						IsGroupedByPatients = false;
						SelectedSample = null;
						SelectedOrder = null;
						((SampleTaskProvider)Samples.ItemsProvider).IdTask = null;
						((SampleTaskProvider)Samples.ItemsProvider).IdPatient = null;
						Samples.Refresh();
					}
					OnPropertyChanged<vmResultsList>(o => IsGroupedBySamples);
				}
			}
		}

		bool isGroupedByPatients;

		public bool IsGroupedByPatients {
			get { return isGroupedByPatients; }
			set {
				if (isGroupedByPatients != value) {
					isGroupedByPatients = value;
					// Clearing SelectedPatient also reloads Samples with IdPatient -1 before the
					// patient list itself is reloaded.
					if (value) {
						IsGroupedByTasks = false;
						IsGroupedBySamples = false;
						SelectedSample = null;
						SelectedOrder = null;
						SelectedPatient = null;
						Patients.Refresh();
					}

					OnPropertyChanged<vmResultsList>(o => IsGroupedByPatients);
				}
			}
		}


		/// <summary>
		/// Takes the result ids of the selected samples' orders, limited to the selected task in
		/// task grouping, and loads those SampleResult rows. Each row is set to NotChecked and its
		/// order status to 3, and the order and result are saved. Tasks in CompleteActual drop back
		/// to Complete, and each affected task gets a result-list refresh before the global lists
		/// refresh. An empty selection does nothing.
		/// </summary>
		public void DeAuthorizeResults() {
			if (SelectedSamples.Count == 0) {
				return;
			}
			var resIds = new List<long>();
			if (IsGroupedByTasks) {
				resIds= SelectedSamples.SelectMany(o => o.SampleTaskOrders).Where(o => o.IdTask == SelectedTask.Id).Select(o => o.IdResult).ToList();
				 
			} else {
				resIds=SelectedSamples.SelectMany(o => o.SampleTaskOrders).Select(p=>p.IdResult).ToList();
			}

            var taskIds = new List<long>();
			var results = new Select(new DataAccess.Entities.ROTOR_DB_dboDB().Provider).From<SampleResult>().Where(SampleResultsTable.IdColumn).In(resIds).ExecuteTypedList<SampleResult>();
			foreach (SampleResult sampleResult in results) {
                sampleResult.ResultStatus = (int)ResultStatus.NotChecked;
                sampleResult.Order.Status = 3;
                sampleResult.Order.Save();
				sampleResult.Save();
				// Keeps each task id once, so each task is loaded, saved and notified a single
				// time even when many results share it.
				if (!taskIds.Contains(sampleResult.IdTask)) {
					taskIds.Add(sampleResult.IdTask);
				}
			}
			var deviceTasks = new Select(new DataAccess.Entities.ROTOR_DB_dboDB().Provider).From<DeviceTask>().Where(DeviceTasksTable.IdColumn).In(taskIds).ExecuteTypedList<DeviceTask>();
			foreach (DeviceTask deviceTask in deviceTasks) {
				if (deviceTask.Status == (int)TasksLib.Process.DeviceTaskState.CompleteActual) {
					deviceTask.Status = (int)TasksLib.Process.DeviceTaskState.Complete;
					deviceTask.Save();
				}
				// Every affected task is notified with the full list of loaded results, not only
				// the results that belong to it.
				App.EventsManager.RefreshResultList(this, deviceTask.Id, results);
			}
			App.EventsManager.RefreshTaskList();
			App.EventsManager.RefreshAuthorizedList();
		}

		/// <summary>
		/// Works on all SampleResults of the selected task whatever samples are selected, with the
		/// same status changes as DeAuthorizeResults.
		/// </summary>
		public void DeAuthorizeTaskResults() {
			if (SelectedTask == null) {
				return;
			}
            var results = SelectedTask.SampleResults.ToList();
			foreach (SampleResult sampleResult in results) {
                sampleResult.ResultStatus = (int)ResultStatus.NotChecked;
                sampleResult.Order.Status = 3;
                sampleResult.Order.Save();
				sampleResult.Save();
			}
			if (SelectedTask.Status == (int)TasksLib.Process.DeviceTaskState.CompleteActual) {
				SelectedTask.Status = (int)TasksLib.Process.DeviceTaskState.Complete;
				SelectedTask.Save();
			}
			App.EventsManager.RefreshResultList(this, SelectedTask.Id, results);
			App.EventsManager.RefreshTaskList();
			App.EventsManager.RefreshAuthorizedList();
		}

		/// <summary>
		/// Touches only the one result whose id matches the order's IdResult and the one task
		/// matching its IdTask.
		/// </summary>
		public void DeAuthorizeOrderResults() {
			if (SelectedOrder == null) {
				return;
			}

			var results = new Select(new DataAccess.Entities.ROTOR_DB_dboDB().Provider).From<SampleResult>().Where(SampleResultsTable.IdColumn).IsEqualTo(SelectedOrder.IdResult).ExecuteTypedList<SampleResult>();
			foreach (SampleResult sampleResult in results) {
                sampleResult.ResultStatus = (int)ResultStatus.NotChecked;
                sampleResult.Order.Status = 3;
                sampleResult.Order.Save();
				sampleResult.Save();
			}
			var deviceTasks = new Select(new DataAccess.Entities.ROTOR_DB_dboDB().Provider).From<DeviceTask>().Where(DeviceTasksTable.IdColumn).IsEqualTo(SelectedOrder.IdTask).ExecuteTypedList<DeviceTask>();
			foreach (DeviceTask deviceTask in deviceTasks) {
				if (deviceTask.Status == (int)TasksLib.Process.DeviceTaskState.CompleteActual) {
					deviceTask.Status = (int)TasksLib.Process.DeviceTaskState.Complete;
					deviceTask.Save();
				}
				App.EventsManager.RefreshResultList(this, deviceTask.Id, results);
			}
			App.EventsManager.RefreshTaskList();
			App.EventsManager.RefreshAuthorizedList();
		}

		public bool CanExecuteCmdWithSelectedSample() {
			return SelectedSamples.Count > 0;
		}

		public bool CanExecuteCmdWithSelectedOrder() {
			return SelectedOrder != null;
		}

		/// <summary>
		/// Commands over all results need a task or patient to be chosen and at least one sample
		/// loaded for it.
		/// </summary>
		public bool CanExecuteCmdWithAllResults() {
			return (SelectedTask != null || SelectedPatient != null)
			    && Samples.Count > 0;
		}

		/// <summary>
		/// Result ids of the selected samples, limited to orders of the selected task in task
		/// grouping, the same rule DeAuthorizeResults applies.
		/// </summary>
		IEnumerable<long> SelectedSampleResults {
			get {
                List<SampleTaskOrder> sampleTaskOrders = new List<SampleTaskOrder>();
                if (IsGroupedByTasks)
                {
                    sampleTaskOrders = SelectedSamples.SelectMany(o => o.SampleTaskOrders).Where(o => o.IdTask == SelectedTask.Id).ToList();
                }
                else
                {
                    sampleTaskOrders = SelectedSamples.SelectMany(o => o.SampleTaskOrders).ToList();
                }
				
                return sampleTaskOrders.Select(o => o.IdResult);
			}
		}
		/// <summary>
		/// Assumes SelectedOrder is not null, which is what CanExecuteCmdWithSelectedOrder checks.
		/// </summary>
		IEnumerable<long> SelectedOrderResults {
			get {
				return SelectedOrder.GetResultSets().Select(o => o.IdResult);
			}
		}

		/// <summary>
		/// Iterates every item of Samples under the current filters rather than the selection,
		/// applying the same task limit in task grouping.
		/// </summary>
		IEnumerable<long> SampleResults {
			get {
                List<SampleTaskOrder> sampleTaskOrders = new List<SampleTaskOrder>();
                if (IsGroupedByTasks)
                {
                    sampleTaskOrders = Samples.SelectMany(o => o.SampleTaskOrders).Where(o => o.IdTask == SelectedTask.Id).ToList();
                }
                else
                {
                    sampleTaskOrders = Samples.SelectMany(o => o.SampleTaskOrders).ToList();
                }

				return sampleTaskOrders.Select(o => o.IdResult);
			}
		}

		/// <summary>
		/// Show is non-modal, so the report window opens and this returns at once. Topmost is
		/// turned off so the window does not stay above the main window.
		/// </summary>
		public void PrintSelectedSampleResults() {
			var form = PopupDialog.Create(new vmResultListReport(SelectedSampleResults));
			form.Topmost = false;
			form.Show();
		}

		public void PrintSampleResults() {
			var form = PopupDialog.Create(new vmResultListReport(SampleResults));
			form.Topmost = false;
			form.Show();
		}

		/// <summary>
		/// Builds the same table the report view uses and writes its first table to CSV, so the
		/// export matches the report's columns.
		/// </summary>
		public static void ExportResults(IEnumerable<long> results, string fileName) {
			var resultSet = vmResultListReport.FillResultTable(results);
			Exports.ExportTableToCSV(resultSet.Tables[0], fileName);
		}

		/// <summary>
		/// Joins each result to its order and methodic to get that methodic's print template path,
		/// then groups result ids by template, with null and empty paths sharing the "" key. One
		/// report window opens per template. For example, results 5 and 6 with template A and
		/// result 7 with none give two windows, keyed "A" and "".
		/// </summary>
		static void PrintBlank(IEnumerable<long> results) {
			var reports = new Dictionary<string, HashSet<long>>();
			var query = new Select(new DataAccess.Entities.ROTOR_DB_dboDB().Provider, MethodicsTable.PrintTemplateFilePathColumnQualifiedName, SampleResultsTable.IdColumnQualifiedName).
										From<SampleResult>().
										InnerJoin(DataAccess.Entities.DatabaseInfo.cschema.SampleResultsDef.IdOrder, DataAccess.Entities.DatabaseInfo.cschema.SampleOrdersDef.Id).
										InnerJoin(DataAccess.Entities.DatabaseInfo.cschema.SampleOrdersDef.IdMethodic, DataAccess.Entities.DatabaseInfo.cschema.MethodicsDef.Id).
										Where(DataAccess.Entities.DatabaseInfo.cschema.SampleResultsDef.Id).In(results).
										OrderAsc(DataAccess.Entities.SampleOrdersTable.IdMethodicColumnQualifiedName);
			// Column 0 is the template path and may be DBNull; column 1 is the result id. The
			// HashSet drops a result id that appears more than once.
			using (var reader = query.ExecuteReader()) {
				while (reader.Read()) {
					string reportTemplate = null;
					if (!reader.IsDBNull(0)) {
						reportTemplate = reader.GetString(0);
					}
					var id = reader.GetInt64(1);
					if (String.IsNullOrEmpty(reportTemplate)) {
						reportTemplate = "";
					}
					HashSet<long> items;
					if (reports.TryGetValue(reportTemplate, out items)) {
						items.Add(id);
					} else {
						reports.Add(reportTemplate, new HashSet<long>() { id });
					}
				}
			}
			foreach (var report in reports) {
				var form = PopupDialog.Create(new vmResultListReport(report.Value, report.Key));
				form.Topmost = false;
				form.Show();
                var provider = new ROTOR_DB_dboDB().Provider;
                // The ids are joined with commas, so ids 5 and 6 give "where id in (5,6)".
                // PrintsCount is raised as soon as the window opens, without waiting for anything
                // to be printed.
                StringBuilder updateSql = new StringBuilder("UPDATE SampleResults set PrintsCount=PrintsCount+1 where id in (");

                bool first = true;
                foreach (long resId in report.Value)
                {
                    if (first)
                    { updateSql.AppendFormat("{0}", resId); first = false; }
                    else
                        updateSql.AppendFormat(",{0}", resId);
                }
                updateSql.AppendFormat(")");

                QueryCommand updateQuery = new QueryCommand(updateSql.ToString(), provider);
                provider.ExecuteQuery(updateQuery);
			}
		}


		public void PrintResultsBlank() {
			PrintBlank(SelectedSampleResults);
		}

		public void PrintAllResultsBlank() {
			PrintBlank(SampleResults);
		}

		/// <summary>
		/// Without removing these handlers the app-wide events manager would keep this instance
		/// alive and keep refreshing it after disposal.
		/// </summary>
		protected override void OnDispose() {
			base.OnDispose();
			App.EventsManager.OnRefreshAuthorizedList -= EventsManager_OnRefreshAuthorizedList;
			App.EventsManager.OnCalculateFinished -= EventsManager_OnCalculateFinished;
		}

		public void ExportAllResults(string fileName) {
			ExportResults(SampleResults, fileName);
		}

		internal void ExportResults(string fileName) {
			ExportResults(SelectedSampleResults, fileName);
		}

		internal void ExportOrderResults(string fileName) {
			ExportResults(SelectedOrderResults, fileName);
		}

		/// <summary>
		/// For each selected sample, collects its order ids, limited to the selected task in task
		/// grouping. Each order is reloaded by id, and only the last entry of its SampleResults is
		/// sent. An order that is not found or has no results is skipped silently.
		/// </summary>
		public void SendResultsToLis() {
			foreach (SampleTask task in SelectedSamples) {
				List<long> orderIds = new List<long>();
				if (IsGroupedByTasks) {
					orderIds = task.SampleTaskOrders.Where(o => o.IdTask == SelectedTask.Id).Select(o => o.IdOrder).ToList();
				} else {
					orderIds = task.SampleTaskOrders.Select(o => o.IdOrder).ToList();
				}
				foreach (long id in orderIds) {
					SampleOrder order = SampleOrder.SingleOrDefault(o => o.Id == id);
					if (order != null) {
                        if (order.SampleResults.Count() > 0)
                        {
                            LisDataExchangeDriver.SendSampleResultsToLis(order.SampleResults.Last());
                        }
					}
				}
			}
		}

		public bool CanSendResultsToLis() {
			return SelectedSamples.Count > 0;
		}
	}
}
