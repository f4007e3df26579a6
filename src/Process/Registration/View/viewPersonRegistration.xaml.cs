/*
 * Code-behind for person registration that ties the view to its vmPersonRegistration. When the
 * data context changes, the sample-already-exists warning subscription moves to the new view
 * model, and save and cancel commands are routed to it. When the sample list grid registers its
 * CreatedOn filter, the first filter item's Value and IsEnabled are watched, so each change
 * refreshes the samples. The info box gets focus on construction and again on load, with the caret
 * at the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using Rotor.Process.Registration.Localization;
using Rotor.Process.Registration.ViewModel;
using ControlLibrary.DataGridExtensions.DataGridFilters;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter;
using System.ComponentModel;

namespace Rotor.Process.Registration.View
{
    public partial class viewPersonRegistration
    {
        private bool isFiltredValueSet = false; 

        public viewPersonRegistration()
        {
            InitializeComponent();
            SampleList.dgSamples.FilterRegistered += dgSamples_FilterRegistered;

            DataContextChanged += viewPersonRegistration_DataContextChanged;

            tbInfo.Focus();
        }

        private void viewPersonRegistration_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the old view model stops it from raising the warning through this view
            // once it has been replaced.
            var oldViewModel = e.OldValue as vmPersonRegistration;
            if (oldViewModel != null)
                oldViewModel.SampleAlreadyExistsAction -= viewPersonRegistration_SampleAlreadyExistsAction;

            var newViewModel = e.NewValue as vmPersonRegistration;
            if (newViewModel != null)
                newViewModel.SampleAlreadyExistsAction += viewPersonRegistration_SampleAlreadyExistsAction;
        }

        private static void viewPersonRegistration_SampleAlreadyExistsAction()
        {
            MessageBox.Show(PersonRegistrationRes.SampleAlreadyExistsWarning);
        }

        void dgSamples_FilterRegistered(DataGridColumnFilter columnFilter)
        {

            if (columnFilter.FilterId.Equals("CreatedOn", StringComparison.InvariantCultureIgnoreCase)
                && !isFiltredValueSet)
            {
                // The descriptors let the view listen for changes to dependency properties that
                // raise no change event of their own.
                var dpdValue = DependencyPropertyDescriptor.FromProperty(BasicFilterType.ValueProperty, typeof(BasicFilterType));
                var dpdIsEnabled = DependencyPropertyDescriptor.FromProperty(BasicFilterType.IsEnabledProperty, typeof(BasicFilterType));

                if (dpdValue != null || dpdIsEnabled != null)
                {
                    // Because of the break, only the first drop-down item is hooked. The handler
                    // casts the sender to DateTimeFilterViewModel, so that item's data context
                    // must be one.
                    foreach (BasicFilterView view in columnFilter.DropDown.ItemsSource)
                    {
                        BasicFilterType type = (BasicFilterType)view.DataContext;

                        if (dpdValue != null)
                            dpdValue.AddValueChanged(type, OnRegistredDateFilterChanged);
                        if (dpdIsEnabled != null)
                            dpdIsEnabled.AddValueChanged(type, OnRegistredDateFilterChanged);
                        break;
                    }
                }

                // This is set even when nothing was hooked, so the CreatedOn filter is processed
                // only once.
                isFiltredValueSet = true;
            }
        }

        private void OnRegistredDateFilterChanged(object sender, EventArgs e)
        {
            ((vmPersonRegistration)DataContext).RefreshSamples((DateTimeFilterViewModel)sender);
        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmPersonRegistration)DataContext).Save();
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check lets command routing query before a view model is assigned; the
            // Executed handlers cast without it.
            e.CanExecute = DataContext != null && ((vmPersonRegistration)DataContext).CanSaveExecute();
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmPersonRegistration)DataContext).Cancel();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbInfo.SelectionStart = tbInfo.Text.Length;
            tbInfo.SelectionLength = 0;
            tbInfo.Focus();
        }
    }
}
