using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAccess.Entities;

namespace DeviceHighDriverLib.CommonControls
{
    // Finds a sample by the id typed in and hands it to the DataContext's FindedSample, else makes it its SelectedSample. The
    // DataContext's SampleSearchExpression (Func<Sample, bool>), when present, limits the search;
    // a sample that is not found is given as a new, unsaved one. A DataContext that lists its
    // samples (Samples) gets the listed item of that sample.
    public class SampleSearchControl : UserControl
    {
        private readonly SampleIdControl idControl = new SampleIdControl();

        public SampleSearchControl()
        {
            var find = new Button { Content = "Найти", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(8, 0, 8, 0) };
            find.Click += (s, e) => Search();
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            panel.Children.Add(new TextBlock { Text = "Образец:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            panel.Children.Add(idControl);
            panel.Children.Add(find);
            Content = panel;
            PreviewKeyDown += OnPreviewKeyDown;
        }

        // Down was pressed in the search box.
        public event EventHandler DownKeyAction;

        public void SetFocus()
        {
            idControl.SetFocusToIdField();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Search();
                e.Handled = true;
            }
            else if (e.Key == Key.Down && DownKeyAction != null)
            {
                DownKeyAction(this, EventArgs.Empty);
                e.Handled = true;
            }
        }

        private void Search()
        {
            string number = idControl.Number;
            if (string.IsNullOrEmpty(number) || DataContext == null)
                return;
            string prefix = idControl.Prefix ?? string.Empty;
            string suffix = idControl.Suffix ?? string.Empty;
            Type type = DataContext.GetType();
            var filter = GetValue(type, "SampleSearchExpression") as Func<Sample, bool>;
            Sample found = Sample.Find(o => o.Number == number)
                .Where(o => (o.Prefix ?? string.Empty) == prefix && (o.Suffix ?? string.Empty) == suffix)
                .Where(o => filter == null || filter(o))
                .OrderByDescending(o => o.CreatedOn)
                .FirstOrDefault() ?? new Sample { Prefix = idControl.Prefix, Number = number, Suffix = idControl.Suffix };

            PropertyInfo selected = type.GetProperty("FindedSample") ?? type.GetProperty("SelectedSample");
            if (selected == null || !selected.CanWrite)
                return;
            object value = found;
            var listed = GetValue(type, "Samples") as IEnumerable;
            if (listed != null && !selected.PropertyType.IsInstanceOfType(found))
                value = listed.OfType<Sample>().FirstOrDefault(o => !found.IsNew() && o.Id == found.Id);
            if (value == null || selected.PropertyType.IsInstanceOfType(value))
                selected.SetValue(DataContext, value, null);
        }

        private object GetValue(Type type, string name)
        {
            PropertyInfo property = type.GetProperty(name);
            return property == null || !property.CanRead ? null : property.GetValue(DataContext, null);
        }
    }
}
