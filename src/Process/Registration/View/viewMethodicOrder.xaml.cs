/*
 * Code-behind for a methodic selection view built around a MultiSelectionFullView. When the left
 * grid registers its CreatedOn filter, that filter is preset once with the FromDate–ToDate range
 * of the vmMethodicOrder data context. Selection changes in the right grid scroll the new row into
 * view. A binding is rebuilt from the data context on each context change, and loading moves focus
 * to the sample selector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ControlLibrary.DataGridExtensions.DataGridFilters;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using Rotor.Process.Registration.ViewModel;
using Microsoft.Windows.Controls;
using System.Windows.Threading;

namespace Rotor.Process.Registration.View
{
    public partial class viewMethodicOrder
    {
        private Microsoft.Windows.Controls.DataGrid dg;

        /// <summary>
        /// Makes the CreatedOn range preset happen only on the first registration of that filter,
        /// so later registrations keep whatever the user has set.
        /// </summary>
        private bool isFiltredValueSet = false; 
        
        public viewMethodicOrder()
        {
            InitializeComponent();

            ((ControlLibrary.SelectionControls.MultiSelectionFullView)MethodicSelector.CurrentView).LeftDataGrid.FilterRegistered += FilterRegistered;

            dg = ((ControlLibrary.SelectionControls.MultiSelectionFullView)MethodicSelector.CurrentView).RightDataGrid;
            DataContextChanged += viewMethodicOrder_DataContextChanged;

            dg.SelectionChanged += RightDataGrid_SelectionChanged;
        }

        void viewMethodicOrder_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Source is the current DataContext, so the path is resolved against the view-model
            // object; each context change replaces the previous binding.
            this.SetBinding(Selector.SelectedIndexProperty, new Binding("dg.SelectedIndex")
            {
                Source = DataContext
            });
        }

        private static void RightDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dg = (Microsoft.Windows.Controls.DataGrid)sender;
            // Scrolls only while the grid lacks focus, so selections made elsewhere are brought
            // into view; UpdateLayout runs first so the row is laid out before ScrollIntoView.
            if (!dg.IsFocused && e.AddedItems.Count > 0)
            {
                dg.UpdateLayout();
                dg.ScrollIntoView(e.AddedItems[0]);
            }
        }

        void FilterRegistered(DataGridColumnFilter columnFilter)
        {
            if (columnFilter.FilterId.Equals("CreatedOn", StringComparison.InvariantCultureIgnoreCase)
                && !isFiltredValueSet)
            {
                columnFilter.Value = new ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter.DateTimeFilterValue
                {
                    MinValue = ((vmMethodicOrder) this.DataContext).FromDate,
                    MaxValue = ((vmMethodicOrder) this.DataContext).ToDate
                };
                isFiltredValueSet = true;
            }
        }

        private void ViewMethodicOrder_OnLoaded(object sender, RoutedEventArgs e)
        {
            sampleSelector.SetFocus();
        }
    }
}
