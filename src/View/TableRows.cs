using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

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
}
