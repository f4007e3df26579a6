/*
 * Registers a new reagent serie or edits an existing one. Initialize fills ValuesList with the
 * serie's parameter values, sorted by parameter name; for a new serie it then switches the content
 * to a barcode-entry view or a manual entry view, depending on the scanner setting. Both child
 * views report back through events. Their handlers copy the serie name, expiration date and values
 * onto Entity, then either refresh the display rows or call OnSaveExecute. After a save, every
 * SerieValue is stored against Entity, and completed device tasks that used the serie can be
 * recalculated once the user confirms.
 */
using System;
using System.Windows;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using ControlLibrary.Popups.MessageBox;
using CommonLib;
using DataAccess.Entities;
using MethodicDescriptionLib.Enums;
using MethodicDescriptionLib.Publication;
using Rotor.Process.Analysis.View;
using Rotor.ViewModel;
using Rotor.Process.Analysis.Localization;
using SubSonic.DataProviders;
using SubSonic.Query;
using Utilities.MVVM;
using Rotor.Properties;

namespace Rotor.Process.Analysis.ViewModel
{
    /// <summary>
    /// Edit view model for one ReagentSerie. It keeps the serie's parameter values in ValuesList
    /// alongside the entity and saves them together with it.
    /// </summary>
    public class vmRegisterSerie : vmEditEntityBase<ReagentSerie, viewRegisterSerie>
    {
        public vmRegisterSerie()
        {
            // A concrete List is required because Initialize casts ValuesList to List<SerieValue>
            // to sort it. Assigning another IList implementation would make that cast throw.
            ValuesList = new List<SerieValue>();
            Barcodes = new List<string>();
            // White marks a serie with no entered data yet. Black is set for existing series and
            // whenever scanned or typed data arrives.
            ForeBrash = Brushes.White;
            DisplayName = RegisterSerieRes.Serie;
            // When true, saving an existing serie offers to recalculate completed tasks that used
            // it.
            RecalculateTasksIfChanged = true;
        }

        /// <summary>
        /// Raised for any property change on the serie, so the header text follows edits to Serie,
        /// ExpirationOn or Methodic.
        /// </summary>
        void entity_SerieHeaderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("SerieHeaderText");
        }

        public override void Initialize(ReagentSerie serie)
        {
            base.Initialize(serie);

            // A new serie defaults to today's expiration and gets one unsaved SerieValue per
            // configurable parameter flagged IsSerieValue == 1. These values are stored only in
            // OnRecordSaved.
            if (serie.IsNew())
            {
                serie.ExpirationOn = DateTime.Today;

                foreach (var c in serie.Methodic.ConfigurableParameters)
                {
                    if (c.IsSerieValue == 1)
                    {
                        var sv = new SerieValue { ConfParam = c, Serie = serie };
                        ValuesList.Add(sv);
                    }
                }
                ForeBrash = Brushes.White;
            }
            else
            {
                // An existing serie reuses its stored values, so edits change those same objects.
                foreach (var sv in serie.SerieValues)
                {
                    ValuesList.Add(sv);
                }
                ForeBrash = Brushes.Black;
            }

            ((List<SerieValue>)ValuesList).Sort((a, b) => string.Compare(a.ConfParam.Name, b.ConfParam.Name));

            serie.PropertyChanged += entity_SerieHeaderPropertyChanged;

            // The entry view is opened only after ValuesList is filled and sorted, because both
            // entry paths fill values by position in that order.
            if (serie.IsNew())
            {
                if (Settings.Default.UseBarcodeScanner)
                {
                    EnterBarcodes();
                }
                else
                {
                    EditValues();
                }
            }
        }

        public IList<SerieValue> ValuesList { get; set; }

        public bool RecalculateTasksIfChanged { get; set; }

        protected override string EntityName
        {
            get { return RegisterSerieRes.SerieRegistration; }
        }

        /// <summary>
        /// Save is enabled only when an expiration date later than DateTime.MinValue and a
        /// non-empty serie name are set. Since new series default to today, in practice the name
        /// decides.
        /// </summary>
        protected override bool OnSaveCanExecute(object obj)
        {
            if (Entity == null) return false;

            return Entity.ExpirationOn > DateTime.MinValue 
                && !string.IsNullOrEmpty(Entity.Serie);
        }

        protected override void OnSaveExecute(object obj)
        {
            // The serie's own Id is excluded, so re-saving an existing serie passes. The same
            // serie name under a different methodic is allowed.
            if (Entity != null && ReagentSerie.Exists(s => s.Id != Entity.Id && s.IdMethodic == Entity.IdMethodic && s.Serie == Entity.Serie))
            {
                MessageDialog.ShowWarning(string.Format(RegisterSerieRes.SerieExistErrorMessage, Entity.Serie, Entity.Methodic.Name));
                return;
            }
            base.OnSaveExecute(obj);
        }

        /// <summary>
        /// Each value is pointed at Entity before saving, so values created for a new serie are
        /// linked to the serie record that was just saved.
        /// </summary>
        protected override void OnRecordSaved(ReagentSerie rec)
        {
            foreach (var sv in ValuesList)
            {
                sv.Serie = Entity;
                sv.Save();
            }

            base.OnRecordSaved(rec);

            // Recalculation runs only for a serie that is no longer new after the base save, and
            // only if RecalculateTasksIfChanged is set.
            if (Entity != null && !Entity.IsNew() && RecalculateTasksIfChanged)
            {
                RecalculateDeviceTasks();
            }
        }

        /// <summary>
        /// Finds task methodics of completed device tasks that used this serie and asks the user
        /// before doing anything. It then recalculates the task methodics that join to calibration
        /// task methodics, followed by the rest. Each task is recalculated only if its device model
        /// is found and initialized. The progress dialog counts across both passes and is hidden in
        /// finally, even if a calculation throws.
        /// </summary>
        private void RecalculateDeviceTasks()
        {
            IDataProvider provider = new ROTOR_DB_dboDB().Provider;
            // Subquery of the ids of device tasks whose status is Complete.
            var subQuery = new Select(provider, DeviceTasksTable.IdColumn).From<DeviceTask>().Where(o => o.Status == (int)TasksLib.Process.DeviceTaskState.Complete);
            var query = new Select(provider).From<DeviceTaskMethodic>().Where(DeviceTaskMethodicsTable.IdTaskColumn).In(subQuery).And(DeviceTaskMethodicsTable.IdSerieColumn).IsEqualTo(Entity.Id);
            var tasks = query.ToList<DeviceTaskMethodic>();
            // With no matching tasks, no prompt or progress dialog is shown.
            if (tasks.Count > 0)
            {
               // Answering No leaves every task result as it was.
               if (MessageBox.Show(RegisterSerieRes.AskForRecalculateTaskMethodicsAfterReagentSerieSavedMessage, Resources.WelcomeText, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;

               try
               {
                   ControlLibrary.Popups.ProgressBarDialog.Show(0, tasks.Count);

                   // Distinct is needed because the inner join yields one row per matching
                   // calibration task methodic. Without it, one task methodic with several
                   // calibration rows would be recalculated several times.
                   var distinctQuery = new Select(provider) { Distinct = true };
                   // Same filter as the first query (completed tasks, this serie), restricted to
                   // task methodics that have calibration task methodic rows.
                   distinctQuery.From<DeviceTaskMethodic>().InnerJoin(DataAccess.Entities.DatabaseInfo.cschema.DeviceTaskMethodicsDef.Id, DataAccess.Entities.DatabaseInfo.cschema.CalibrationTaskMethodicsDef.IdTaskMethodic)
                   .Where(DeviceTaskMethodicsTable.IdColumnQualifiedName).In(new Select(provider , DeviceTaskMethodicsTable.IdColumnQualifiedName).From<DeviceTaskMethodic>().Where(DeviceTaskMethodicsTable.IdTaskColumn).In(new Select(provider, DeviceTasksTable.IdColumnQualifiedName).From<DeviceTask>().Where(o => o.Status == (int)TasksLib.Process.DeviceTaskState.Complete)).And(DeviceTaskMethodicsTable.IdSerieColumnQualifiedName).IsEqualTo(Entity.Id));
                   var autoTasks = distinctQuery.ToList<DeviceTaskMethodic>();

                   var cnt = 0;
                   foreach (var task in autoTasks)
                   {
                       // For example, with 5 tasks of which 2 are in autoTasks, the progress value
                       // runs 1 to 2 here and 3 to 5 in the second loop.
                       ControlLibrary.Popups.ProgressBarDialog.Value = ++cnt;
                       var model = App.GetDeviceModel(task.Task.DeviceModel.Name, true);
                       if (model != null && model.IsInitialized)
                       {
                           // Filtered results are marked dirty before recalculating so the
                           // calculation rebuilds them.
                           DeviceHighDriverLib.Helpers.DeviceTaskManager.SetFilteredResultsDirty(task);
                           DeviceHighDriverLib.Helpers.DeviceTaskManager.CalculateTaskMethodic(model, task);
                       }
                   }

                   // Task methodics not in autoTasks, processed after the first pass.
                   foreach (var task in tasks.Except(autoTasks))
                   {
                       ControlLibrary.Popups.ProgressBarDialog.Value = ++cnt;
                       var model = App.GetDeviceModel(task.Task.DeviceModel.Name, true);
                       if (model != null && model.IsInitialized)
                       {
                           DeviceHighDriverLib.Helpers.DeviceTaskManager.SetFilteredResultsDirty(task);
                           DeviceHighDriverLib.Helpers.DeviceTaskManager.CalculateTaskMethodic(model, task);
                       }
                   }

                   // The task list refresh and the finished event are sent only after both passes
                   // complete without throwing.
                   App.EventsManager.RefreshTaskList();
                   App.EventsManager.SendCalculateFinished();

               }
               finally
               {
                   ControlLibrary.Popups.ProgressBarDialog.Hide();
               }
            }
        }

        public List<String> Barcodes { get; set; }

        /// <summary>
        /// Manual entry path. The child view edits Entity and ValuesList directly, and closing it
        /// closes this view through CloseCommand.
        /// </summary>
        public void EditValues()
        {
            var vm = new vmSerieValuesEdit(Entity, ValuesList);
            vm.ValuesEntered += vm_ValuesEntered;
            vm.SerieEntered += vm_SerieEntered;
            vm.RequestClose += (sender, args) => CloseCommand.Execute(null);
            ChangeContent(vm);
        }

        /// <summary>
        /// obj[0] must be the serie name string and obj[1] the expiration DateTime. The casts throw
        /// on other types.
        /// </summary>
        void vm_SerieEntered(object[] obj)
        {
            Entity.Serie = (string) obj[0];
            Entity.ExpirationOn = (DateTime)obj[1];
            OnPropertyChanged("ParameterRows");
            OnPropertyChanged("BarcodesRows");
            ForeBrash = Brushes.Black;
            OnPropertyChanged("ForeBrash");
        }

        /// <summary>
        /// Values are applied by position in the sorted ValuesList, then the serie is saved. For
        /// example, values {1.5, 2} set the first two parameters in name order to "1.5" and "2",
        /// formatted with the current culture.
        /// </summary>
        void vm_ValuesEntered(IEnumerable<double> values)
        {
            var x = 0;
            foreach (double v in values)
            {
                ValuesList[x++].Value = v.ToString();
            }
            OnSaveExecute(null);
        }

        /// <summary>
        /// Barcode entry path. The child view can switch to manual entry, which calls EditValues
        /// and replaces this content.
        /// </summary>
        public void EnterBarcodes()
        {
            var vm = new vmBarcodeList(Entity.Methodic.Name);
            vm.BarcodesEntered += vm_BarcodesEntered;
            vm.ChangeToManualView += EditValues;
            vm.OnClose += () => CloseCommand.Execute(null);  
            ChangeContent(vm);
        }

        /// <summary>
        /// Returns false when the scan is rejected and true when it is accepted. If
        /// BarcodeConfiguration.GetValues throws, the exception is wrapped in UnknownException and
        /// the scan is rejected.
        /// </summary>
        private bool vm_BarcodesEntered(string[] barcodes)
        {
            BarcodeValue[] values;
            try
            {
                values = BarcodeConfiguration.GetValues(barcodes, ValuesList.Count);
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
                return false;
            }

            int i = 0;
            var isSerieBarcodeOk = false;
            var isDateBarcodeOk = false;
            var isMethodicBarcodeOk = false;

            // A null entry in the decoded values is treated as missing data, and the whole scan is
            // rejected.
            foreach (var barcodeValue in values)
            {
                if (barcodeValue == null)
                {
                    MessageDialog.ShowError(RegisterSerieRes.NotEnoughDataErrorMessage);
                    return false;
                }

                switch (barcodeValue.SystemType)
                {
                    // The scanned methodic id must equal the serie's methodic; otherwise nothing
                    // further is applied.
                    case BarcodeValueSystemType.MethodicId:
                        isMethodicBarcodeOk = true;
                        if (Entity.Methodic.Id != (long)barcodeValue.Value)
                        {
                            MessageDialog.ShowError(RegisterSerieRes.InvalidMethodicErrorMessage);
                            return false;
                        }
                        break;
                    case BarcodeValueSystemType.ReagentDate:
                        isDateBarcodeOk = true;
                        Entity.ExpirationOn = (DateTime)barcodeValue.Value;
                        break;
                    case BarcodeValueSystemType.SerieValue:
                        isSerieBarcodeOk = true;
                        Entity.Serie = (string)barcodeValue.Value;
                        break;
                    // Any other kind of value fills the next parameter in ValuesList order, and i
                    // counts how many were filled.
                    default:
                        ValuesList[i++].Value = barcodeValue.Value.ToString();
                        break;
                }
            }
            // All three of methodic, expiration date and serie name must appear in the scan.
            // Otherwise it is rejected, even though fields already applied to Entity remain set.
            if (!isMethodicBarcodeOk || !isDateBarcodeOk || !isSerieBarcodeOk)
            {
                MessageDialog.ShowError(RegisterSerieRes.NotEnoughDataErrorMessage);
                return false;
            }

            // With no lot values scanned the serie is saved, which closes the view; otherwise
            // the filled rows are displayed.
            if (i > 0)
            {
                OnPropertyChanged("ParameterRows");
                OnPropertyChanged("BarcodesRows");
                ForeBrash = Brushes.Black;
                OnPropertyChanged("ForeBrash"); 
            }
            else
            {
                OnSaveExecute(null);
            }
            return true;
        }

        /// <summary>
        /// A barcode is accepted when BarcodeConfiguration.BarcodeControlSum returns zero.
        /// </summary>
        public bool CheckBarcode(string barcode)
        {
            return BarcodeConfiguration.BarcodeControlSum(barcode) == 0;
        }

        public int GetBarcodesCount()
        {
            return 0;
        }

        #region UI-properties

        public string SerieHeaderText
        {
            // Three lines: the methodic name, the serie name, and the expiration date. The date is
            // left empty while ExpirationOn is still DateTime.MinValue.
            get { return string.Format("{4} \"{5}\"\n{0} \"{3}\"\n{1}: {2}", RegisterSerieRes.ReagentSerieText, RegisterSerieRes.ExpirationDate, entity.ExpirationOn > DateTime.MinValue ? entity.ExpirationOn.ToShortDateString() : "" ,entity.Serie, RegisterSerieRes.MethodicText, entity.Methodic.Name); }
        }

        /// <summary>
        /// Built anew on each get, so raising ParameterRows makes the view read the current values.
        /// Each row has two cells: the parameter name and its value text.
        /// </summary>
        public List<System.Windows.Documents.TableRow> ParameterRows
        {
            get
            {
                var res = new List<System.Windows.Documents.TableRow>();
                foreach (var sv in ValuesList)
                {
                    var row = new System.Windows.Documents.TableRow();
                    var c = new System.Windows.Documents.TableCell();
                    var p = new System.Windows.Documents.Paragraph();
                    p.Inlines.Add(new System.Windows.Documents.Run { Text = sv.ConfParam.Name });
                    c.Blocks.Add(p);
                    row.Cells.Add(c);

                    c = new System.Windows.Documents.TableCell();
                    p = new System.Windows.Documents.Paragraph();
                    p.Inlines.Add(new System.Windows.Documents.Run { Text = sv.Value });
                    c.Blocks.Add(p);
                    row.Cells.Add(c);

                    res.Add(row);
                }
                return res;
            }
        }

        /// <summary>
        /// One single-cell row per entry in Barcodes, holding the text returned by Code128.Encode
        /// for that entry.
        /// </summary>
        public List<System.Windows.Documents.TableRow> BarcodesRows
        {
            get
            {
                var res = new List<System.Windows.Documents.TableRow>();
                foreach (var bar in Barcodes)
                {
                    var row = new System.Windows.Documents.TableRow();
                    var c = new System.Windows.Documents.TableCell();
                    var p = new System.Windows.Documents.Paragraph();
                    p.Inlines.Add(new System.Windows.Documents.Run { Text = MethodicDescriptionLib.Publication.Code128.Encode(bar) });
                    c.Blocks.Add(p);
                    row.Cells.Add(c);
                    res.Add(row);
                }
                return res;
            }
        }

        /// <summary>
        /// The setter is private, so code in this class raises ForeBrash changes explicitly after
        /// assigning it.
        /// </summary>
        public Brush ForeBrash { get; private set; }
        #endregion

    }
}
