/*
 * Holds a date range filter's two bounds as dependency properties, each edited through a
 * DatePicker bound two-way to it. Every change of either bound, whether from a picker or from
 * Load, runs OnBoundChanged. That callback switches the filter on and replaces Value with a new
 * DateTimeFilterValue carrying both bounds, so Value matches the pair after each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter
{
    // A date range filter; picking a bound switches it on.
    public class DateTimeFilterViewModel : BasicFilterType
    {
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(DateTime?), typeof(DateTimeFilterViewModel), new PropertyMetadata(null, OnBoundChanged));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(DateTime?), typeof(DateTimeFilterViewModel), new PropertyMetadata(null, OnBoundChanged));

        public DateTimeFilterViewModel(string propertyName)
            : base(propertyName)
        {
            // Starts as a range that is open on both sides, matching the null defaults of both
            // bounds. IsEnabled stays false until a bound changes or Load runs.
            Value = new DateTimeFilterValue { PropertyName = propertyName };
        }

        public DateTime? MinValue
        {
            get { return (DateTime?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public DateTime? MaxValue
        {
            get { return (DateTime?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Builds a new value object instead of editing the old one, so the Value property gets a
        /// different reference and reports the change. Setting a bound to the value it already
        /// holds does not reach this callback.
        /// </summary>
        private static void OnBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var filter = (DateTimeFilterViewModel)d;
            filter.IsEnabled = true;
            filter.Value = new DateTimeFilterValue
            {
                PropertyName = filter.PropertyName,
                MinValue = filter.MinValue,
                MaxValue = filter.MaxValue
            };
        }

        public override void Load(BasicFilterValue value)
        {
            // A value of another type leaves the bounds unchanged but still switches the filter
            // on.
            var range = value as DateTimeFilterValue;
            if (range != null)
            {
                // Each bound that differs from the current one runs OnBoundChanged, so Value is
                // rebuilt from the loaded pair.
                MinValue = range.MinValue;
                MaxValue = range.MaxValue;
            }
            IsEnabled = true;
        }

        public override FrameworkElement CreateEditor()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = Popups.Texts.From, Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(Picker(MinValueProperty));
            panel.Children.Add(new TextBlock { Text = Popups.Texts.To, Margin = new Thickness(8, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(Picker(MaxValueProperty));
            return panel;
        }

        private DatePicker Picker(DependencyProperty property)
        {
            var picker = new DatePicker { MinWidth = 110 };
            // Binds by the registered name (MinValue or MaxValue) with this filter as explicit
            // Source, so the picker does not depend on its DataContext. Clearing a picker writes
            // null, which opens that side of the range.
            picker.SetBinding(DatePicker.SelectedDateProperty, new Binding(property.Name) { Source = this, Mode = BindingMode.TwoWay });
            return picker;
        }
    }
}
