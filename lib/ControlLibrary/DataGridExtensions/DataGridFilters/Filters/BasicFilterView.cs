/*
 * Builds the editor for one column filter. It is a single row with a check box bound two-way to
 * the filter's IsEnabled, followed by the controls that the filter's own CreateEditor returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ControlLibrary.DataGridExtensions.DataGridFilters.Filters
{
    // Edits one filter (its DataContext): a switch and the filter's own bound editors.
    public class BasicFilterView : UserControl
    {
        public BasicFilterView(BasicFilterType filter)
        {
            // The check box binding below has no Source, so it resolves "IsEnabled" through this
            // DataContext.
            DataContext = filter;
            var enabled = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) };
            enabled.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsEnabled") { Mode = BindingMode.TwoWay });
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            panel.Children.Add(enabled);
            panel.Children.Add(filter.CreateEditor());
            Content = panel;
        }
    }
}
