using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter;
using global::Utilities.DataVirtualization;

namespace ControlLibrary.DataGridExtensions.DataGridFilters
{
    // A grid with a filter in the header of each date column. The filtering is done by the data source: the
    // grid hands the filter values to the items provider of its VirtualizingCollection (FilterData) and refreshes it.
    public class FilteredDataGrid : ExtendedDataGrid
    {
        private readonly Dictionary<DataGridColumn, DataGridColumnFilter> filters = new Dictionary<DataGridColumn, DataGridColumnFilter>();

        public FilteredDataGrid()
        {
            Loaded += (s, e) => RegisterFilters();
            Columns.CollectionChanged += (s, e) => RegisterFilters();
        }

        // Raised once for each column filter when it is made, so the host can set its starting Value.
        public event Action<DataGridColumnFilter> FilterRegistered;

        // Raised when filters are applied, with the values of all filters that are on.
        public event Action<FilteredDataGrid, IEnumerable<BasicFilterValue>> FilterApplied;

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            RegisterFilters();
        }

        private void RegisterFilters()
        {
            var itemType = ItemType(ItemsSource);
            if (!IsLoaded || itemType == null)
            {
                return;
            }
            bool seeded = false;
            foreach (var column in Columns.ToList())
            {
                var path = PropertyPath(column);
                if (path == null || filters.ContainsKey(column))
                {
                    continue;
                }
                var property = itemType.GetProperty(path);
                if (property == null || (Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType) != typeof(DateTime))
                {
                    continue;
                }
                var filter = new DataGridColumnFilter(this, new DateTimeFilterViewModel(path));
                filters.Add(column, filter);
                // The old header leaves its header cell before it goes into the new one.
                var caption = column.Header;
                column.Header = null;
                var header = new DockPanel();
                DockPanel.SetDock(filter, Dock.Right);
                header.Children.Add(filter);
                header.Children.Add(new ContentControl { Content = caption });
                column.Header = header;
                var handler = FilterRegistered;
                if (handler != null)
                {
                    handler(filter);
                }
                seeded |= filter.Value != null;
            }
            if (seeded)
            {
                ApplyFilters();
            }
        }

        private static string PropertyPath(DataGridColumn column)
        {
            var bound = column as DataGridBoundColumn;
            var binding = bound != null ? bound.Binding as Binding : null;
            var path = binding != null && binding.Path != null ? binding.Path.Path : column.SortMemberPath;
            return string.IsNullOrEmpty(path) ? null : path;
        }

        internal void ApplyFilters()
        {
            var values = filters.Values.Select(f => f.Value).Where(v => v != null).ToList();
            var source = ItemsSource;
            // VirtualizingCollection<T>.ItemsProvider and the data layer's ItemsProvider<T>.FilterData are typed
            // by T, so they are looked up by name.
            var providerProperty = source != null ? source.GetType().GetProperty("ItemsProvider") : null;
            var provider = providerProperty != null ? providerProperty.GetValue(source, null) : null;
            var filterData = provider != null ? provider.GetType().GetProperty("FilterData", typeof(List<BasicFilterValue>)) : null;
            if (filterData != null)
            {
                filterData.SetValue(provider, values, null);
            }
            var handler = FilterApplied;
            if (handler != null)
            {
                handler(this, values);
            }
            var collection = source as IRefreshableVirtualizingCollection;
            if (collection != null)
            {
                collection.Refresh();
            }
        }
    }
}
