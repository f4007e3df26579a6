using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ControlLibrary.DataGridExtensions
{
    // A grid whose multi-selection can be bound: BindableSelectedItems follows the selected rows.
    public class ExtendedDataGrid : Microsoft.Windows.Controls.DataGrid
    {
        public static readonly DependencyProperty BindableSelectedItemsProperty =
            DependencyProperty.Register("BindableSelectedItems", typeof(IList), typeof(ExtendedDataGrid));

        // The list the selected rows are copied into; unbound, the grid keeps a list of its item type itself.
        public IList BindableSelectedItems
        {
            get { return (IList)GetValue(BindableSelectedItemsProperty); }
            set { SetValue(BindableSelectedItemsProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var list = BindableSelectedItems;
            if (list == null)
            {
                var itemType = ItemType(ItemsSource) ?? typeof(object);
                list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                SetCurrentValue(BindableSelectedItemsProperty, list);
            }
            foreach (var item in e.RemovedItems)
            {
                list.Remove(item);
            }
            foreach (var item in e.AddedItems)
            {
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
        }

        // T of a source that is an IEnumerable<T>.
        internal static Type ItemType(IEnumerable source)
        {
            if (source == null)
            {
                return null;
            }
            var enumerable = source.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable != null ? enumerable.GetGenericArguments()[0] : null;
        }
    }
}
