using System.Windows;

namespace ControlLibrary.DataGridExtensions.DataGridFilters.Filters
{
    // The editing state of one column filter. Value is the condition it stands for; IsEnabled says whether it applies.
    public abstract class BasicFilterType : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(BasicFilterValue), typeof(BasicFilterType));

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(BasicFilterType), new PropertyMetadata(false));

        protected BasicFilterType(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }

        public BasicFilterValue Value
        {
            get { return (BasicFilterValue)GetValue(ValueProperty); }
            protected set { SetValue(ValueProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        // Takes over the bounds of a value (of this filter's kind) and switches the filter on.
        public abstract void Load(BasicFilterValue value);

        // The controls that edit this filter's bounds.
        public abstract FrameworkElement CreateEditor();
    }
}
