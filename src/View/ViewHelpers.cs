using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DataAccess.Entities;
using DataAccess.Enums;

namespace Rotor.View
{
    /// <summary>
    /// TableRowGroup.Rows cannot be bound: this attached property fills a row group with the rows a view model
    /// builds (TableRows.Source="{Binding ...}").
    /// </summary>
    public static class TableRows
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(IEnumerable<TableRow>), typeof(TableRows),
                new PropertyMetadata(null, OnSourceChanged));

        public static IEnumerable<TableRow> GetSource(TableRowGroup group)
        {
            return (IEnumerable<TableRow>)group.GetValue(SourceProperty);
        }

        public static void SetSource(TableRowGroup group, IEnumerable<TableRow> value)
        {
            group.SetValue(SourceProperty, value);
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var group = (TableRowGroup)d;
            group.Rows.Clear();
            var rows = e.NewValue as IEnumerable<TableRow>;
            if (rows == null)
            {
                return;
            }
            foreach (var row in rows)
            {
                group.Rows.Add(row);
            }
        }
    }

    /// <summary>
    /// ListBox.SelectedItems cannot be bound: ListSelection.Items ties it to a view model's list, which starts the
    /// selection and then follows it.
    /// </summary>
    public static class ListSelection
    {
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.RegisterAttached("Items", typeof(IList), typeof(ListSelection),
                new PropertyMetadata(null, OnItemsChanged));

        public static IList GetItems(ListBox list)
        {
            return (IList)list.GetValue(ItemsProperty);
        }

        public static void SetItems(ListBox list, IList value)
        {
            list.SetValue(ItemsProperty, value);
        }

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = (ListBox)d;
            list.SelectionChanged -= List_SelectionChanged;
            var items = e.NewValue as IList;
            if (items == null)
            {
                return;
            }
            // items already chosen are selected by equality (entities are equal by Id)
            list.SelectedItems.Clear();
            foreach (var item in list.Items.Cast<object>().Where(items.Contains).ToList())
            {
                list.SelectedItems.Add(item);
            }
            list.SelectionChanged += List_SelectionChanged;
        }

        private static void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var items = GetItems((ListBox)sender);
            foreach (var item in e.RemovedItems)
            {
                items.Remove(item);
            }
            foreach (var item in e.AddedItems)
            {
                if (!items.Contains(item))
                {
                    items.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// The methodics that may be ordered (active or blocked), for the views that choose among them.
    /// </summary>
    public static class OrderableMethodics
    {
        public static IList<Methodic> Items
        {
            get
            {
                return Methodic.Find(o => o.Status == (int)MethodicStatus.Active || o.Status == (int)MethodicStatus.Blocked).OrderBy(o => o.ShortName).ToList();
            }
        }
    }
}
