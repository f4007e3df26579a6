/*
 * Code-behind for a WPF sample list control: it exposes header and import templates and a column
 * width as dependency properties, and routes grid and command events to the ISampleListViewModel
 * held in DataContext. Every CanExecute handler that consults the view model reports false while
 * DataContext is null, but several Executed handlers cast and call it without a check, so those
 * depend on DataContext being set when they run. A cell edit calls SampleEditBegin, then
 * SampleEditCommit or SampleEditCancel as it ends, and a date picker change arriving after an edit
 * has ended commits the selected row once more. The CreatedOn column filter is seeded once from
 * the view model's date range.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAccess.Entities;
using Microsoft.Windows.Controls;
using Rotor.Helpers;
using Rotor.Process.Registration.Localization;
using Microsoft.Win32;
using System.IO;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridBeginningEditEventArgs = Microsoft.Windows.Controls.DataGridBeginningEditEventArgs;
using DataGridCellEditEndingEventArgs = Microsoft.Windows.Controls.DataGridCellEditEndingEventArgs;
using DataGridEditAction = Microsoft.Windows.Controls.DataGridEditAction;

namespace Rotor.Process.Registration.View
{
    public partial class SampleList
    {
        /// <summary>
        /// Set once the CreatedOn filter has been seeded, so later registrations of that filter
        /// leave its value untouched.
        /// </summary>
        private bool isFiltredValueSet = false;
        /// <summary>
        /// True from the end of a cell edit until the next date picker change or edit start; lets
        /// DatePicker_SelectedDateChanged commit only a change that follows an ended edit.
        /// </summary>
        private bool isEditEnding = false;

        /// <summary>
        /// When false, dgSamples_FilterRegistered does not seed the CreatedOn filter with the view
        /// model's dates.
        /// </summary>
        public bool UseSamplesFilter { get; set; }

        /// <summary>
        /// Template slots for the right and left header areas and an extra import control, each
        /// null by default.
        /// </summary>
        public static readonly DependencyProperty RightHeaderTemplateProperty =
            DependencyProperty.Register("RightHeaderTemplate", typeof (ControlTemplate), typeof (SampleList),
                                        new PropertyMetadata(null));

        public ControlTemplate RightHeaderTemplate
        {
            get { return (ControlTemplate) GetValue(RightHeaderTemplateProperty); }
            set { SetValue(RightHeaderTemplateProperty, value); }
        }

        public static readonly DependencyProperty LeftHeaderTemplateProperty =
            DependencyProperty.Register("LeftHeaderTemplate", typeof (ControlTemplate), typeof (SampleList),
                                        new PropertyMetadata(null));

        public ControlTemplate LeftHeaderTemplate
        {
            get { return (ControlTemplate) GetValue(LeftHeaderTemplateProperty); }
            set { SetValue(LeftHeaderTemplateProperty, value); }
        }

        public static readonly DependencyProperty AdditionalImportCtrlTemplateProperty =
            DependencyProperty.Register("AdditionalImportCtrlTemplate", typeof (ControlTemplate), typeof (SampleList),
                                        new PropertyMetadata(null));

        public ControlTemplate AdditionalImportCtrlTemplate
        {
            get { return (ControlTemplate)GetValue(AdditionalImportCtrlTemplateProperty); }
            set { SetValue(AdditionalImportCtrlTemplateProperty, value); }
        }

        public SampleList()
        {
            InitializeComponent();
            // Filter seeding is on unless the host sets this to false after construction.
            UseSamplesFilter = true;
        }

        private void DeleteSampleCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // DeleteSamples runs only when the user answers yes.
            if (Shugar.YesNoConfirm(SampleListRes.ConfirmDeleteSampleMessage))
                ((ViewModel.ISampleListViewModel) DataContext).DeleteSamples();
        }

        private void EditSampleCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((ViewModel.ISampleListViewModel)DataContext).EditSample();
        }

        private void AddSampleCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((ViewModel.ISampleListViewModel)DataContext).AddSample();
        }

        private void DeleteSampleCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check short-circuits before the view model call, which would otherwise
            // throw on a null DataContext.
            e.CanExecute = DataContext != null && ((ViewModel.ISampleListViewModel)DataContext).SampleActionCanExecute();
        }

        private void OrderMethodics_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((ViewModel.ISampleListViewModel)DataContext).OrderMethodics();
        }

        private void DeleteOrderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // DeleteOrder runs only when the user answers yes.
            if (Shugar.YesNoConfirm(SampleListRes.ConfirmDeleteSampleOrder))
                ((ViewModel.ISampleListViewModel)DataContext).DeleteOrder();
        }

        private void DeleteOrderCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((ViewModel.ISampleListViewModel)DataContext).OrderActionCanExecute();
        }

        private void SortableDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataGrid = (DataGrid)sender;
            // Only when the grid itself does not hold focus and something was newly selected is
            // the first added item scrolled into view.
            if (!dataGrid.IsFocused && (e.AddedItems.Count > 0))
            {
                // Brings the grid's layout up to date before ScrollIntoView works out where the
                // item sits.
                dataGrid.UpdateLayout();
                dataGrid.ScrollIntoView(e.AddedItems[0]);
            }
        }

        /// <summary>
        /// Write-only; forwards straight to the PatientColumn element instead of storing a value.
        /// </summary>
        public Visibility PatientColumnVisibility
        {
            set { PatientColumn.Visibility = value; }
        }

        /// <summary>
        /// Plain properties on this control that raise no change notification.
        /// </summary>
        public Visibility SearchSampleCtrlVisibility { get; set; }

        public Visibility AddSampleBtnVisibility { get; set; }

        public Visibility SampleByMethodicBtnVisibility { get; set; }

        /// <summary>
        /// Called as each column filter registers; for the CreatedOn column, matched
        /// case-insensitively, it sets a date range from SamplesShowFromDate to SamplesShowToDate,
        /// at most once per control instance and only while UseSamplesFilter is true.
        /// </summary>
        private void dgSamples_FilterRegistered(ControlLibrary.DataGridExtensions.DataGridFilters.DataGridColumnFilter columnFilter)
        {
            if (UseSamplesFilter && columnFilter.FilterId.Equals("CreatedOn", StringComparison.InvariantCultureIgnoreCase) && !isFiltredValueSet)
            {
                columnFilter.Value = new ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter.DateTimeFilterValue
                {
                    MinValue = ((ViewModel.ISampleListViewModel)DataContext).SamplesShowFromDate,
                    MaxValue = ((ViewModel.ISampleListViewModel)DataContext).SamplesShowToDate,
                };
                // Later registrations of the same filter skip this block.
                isFiltredValueSet = true;
            }
        }

        /// <summary>
        /// Width derived from the colSamples column; GroupBox_LayoutUpdated keeps it at that
        /// column's actual width minus 20.
        /// </summary>
        [Description("ColumnWidth")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("ColumnWidth Category")]
        public double ColumnWidth
        {
            get { return (double)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so the default is 0.0 until the first layout update.
        /// </summary>
        public static DependencyProperty ColumnWidthProperty =
             DependencyProperty.Register("ColumnWidth", typeof(double), typeof(SampleList));


        /// <summary>
        /// Runs on every layout pass, so ColumnWidth follows colSamples; for example an ActualWidth
        /// of 320 gives a ColumnWidth of 300.
        /// </summary>
        private void GroupBox_LayoutUpdated(object sender, EventArgs e)
        {
            ColumnWidth = colSamples.ActualWidth-20;
            // Reports the change again explicitly, with 0 as the old value, on every call,
            // including when SetValue saw no change.
            OnPropertyChanged(new DependencyPropertyChangedEventArgs(ColumnWidthProperty, 0, ColumnWidth));
        }

        /// <summary>
        /// Exposes the colSamples definition to code outside the control.
        /// </summary>
        public ColumnDefinition ColumnSamples { get { return colSamples; } }

        private void dgSamples_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Cleared at the start of an edit so a date change made while editing is not committed
            // by DatePicker_SelectedDateChanged.
            isEditEnding = false;
            ((ViewModel.ISampleListViewModel)DataContext).SampleEditBegin();
        }

        private void dgSamples_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Set before forwarding, so a date picker change raised after the cell editor closes
            // still commits the row; commit and cancel both pass the edited row item to the view
            // model.
            isEditEnding = true;
            if (e.EditAction == DataGridEditAction.Commit)
                ((ViewModel.ISampleListViewModel)DataContext).SampleEditCommit(e.Row.Item);
            else if (e.EditAction == DataGridEditAction.Cancel)
                ((ViewModel.ISampleListViewModel)DataContext).SampleEditCancel(e.Row.Item);
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Commits dgSamples.SelectedItem rather than the row from the edit event, then clears
            // the flag so at most one extra commit follows each ended edit.
            if (isEditEnding)
            {
                ((ViewModel.ISampleListViewModel)DataContext).SampleEditCommit(dgSamples.SelectedItem);
                isEditEnding = false;
            }
        }

        private void AddSampleCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Adding is gated by CanDoAnything rather than by a per-action check.
            e.CanExecute = DataContext != null && ((ViewModel.ISampleListViewModel)DataContext).CanDoAnything();
        }

        private void ImportAllSamplesFromLis_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Both import handlers check DataContext again on execute, and both import commands
            // share CanImportSampleFromLis as their gate.
            if (DataContext != null)
                ((ViewModel.ISampleListViewModel)DataContext).ImportAllSamplesFromLis();
        }

        private void ImportAllSamplesFromLis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((ViewModel.ISampleListViewModel)DataContext).CanImportSampleFromLis();
        }

        private void ImportSampleFromLis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((ViewModel.ISampleListViewModel)DataContext).CanImportSampleFromLis();
        }

        private void ImportSampleFromLis_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
                ((ViewModel.ISampleListViewModel)DataContext).ImportSampleFromLis();
        }

        private void ExportSampleToFile_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // DoBeforeExportSamples runs first and the save dialog opens only if it returns true;
            // cancelling the dialog exports nothing.
            if (DataContext != null)
                if (((ViewModel.ISampleListViewModel)DataContext).DoBeforeExportSamples())
                    {
                        var dlg = new SaveFileDialog
                                   {
                                       Filter =
                                           "*csv|*csv"
                                   };
                        // ShowDialog returns a nullable bool, so Equals(true) treats both false
                        // and null as a cancel.
                        if (dlg.ShowDialog().Equals(true))
                        {
                            var filename = dlg.FileName;
                            var extension = Path.GetExtension(filename);
                            // Appends .csv only when the chosen name has no extension at all; for
                            // example report becomes report.csv, while report.txt is kept as it
                            // is.
                            if (string.IsNullOrEmpty(extension))
                                filename = string.Format("{0}.csv", filename);
                            ((ViewModel.ISampleListViewModel)DataContext).ExportSamplesToFile(filename);
                        }
                    }
        }

        private void ExportSampleToFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((ViewModel.ISampleListViewModel)DataContext).CanExportSamplesToFile();            
        }

        /// <summary>
        /// Casts the command parameter to Patient; EditPatient_CanExecute lets this run only with a
        /// non-null parameter.
        /// </summary>
        private void EditPatient_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((ViewModel.ISampleListViewModel)DataContext).EditPatient((Patient)e.Parameter);
        }

        private void EditPatient_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled by the parameter alone, without consulting DataContext.
            e.CanExecute = e.Parameter != null;
        }
    }
}
