/*
 * Code-behind for the sample list. It forwards the inner grid's filter-applied notification as a
 * parameterless SamplesFilterApplied event and routes its commands to a vmSampleList data context.
 * Pressing down in the search control moves focus into the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using Rotor.Process.Registration.ViewModel;
using DeviceHighDriverLib.CommonControls;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using ControlLibrary.DataGridExtensions.DataGridFilters;

namespace Rotor.Process.Registration.View
{
    public partial class viewSampleList
    {
        public event Action SamplesFilterApplied;
        
        public viewSampleList()
        {
            InitializeComponent();
            ctrlSampleList.dgSamples.FilterApplied += dgSamples_FilterApplied;
           
        }

        /// <summary>
        /// The grid and filter values are dropped, so subscribers only learn that a filter was
        /// applied. The null check skips raising the event when nobody has subscribed.
        /// </summary>
        private void dgSamples_FilterApplied(FilteredDataGrid filteredDataGrid, System.Collections.Generic.IEnumerable<BasicFilterValue> basicFilterValues)
        {
            if(SamplesFilterApplied != null)
                SamplesFilterApplied();
        }

        private void FilterByMethodic_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmSampleList)DataContext).ToggleFilterByMethodic();
        }

        private void PrintSamples_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmSampleList)DataContext).PrintSamples();
        }

        private void PrintSamples_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((vmSampleList)DataContext).CanPrintSamples();
        }

        private void SampleSearchControl_OnDownKeyAction(object sender, EventArgs e)
        {
            ctrlSampleList.dgSamples.Focus();
        }

        private void CanAnything_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Commands using this handler stay disabled until a vmSampleList is set and its
            // CanDoAnything returns true.
            e.CanExecute = DataContext != null && ((vmSampleList)DataContext).CanDoAnything();
        }
    }
}
