using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DeviceHighDriverLib.CommonControls
{
    // Entry of a sample id: prefix, number and suffix. The statics are the program-wide settings;
    // GlobalPrefix/GlobalSuffix are the last ones entered, with which new samples start.
    public class SampleIdControl : UserControl
    {
        public static readonly DependencyProperty PrefixProperty = DependencyProperty.Register(
            "Prefix", typeof(string), typeof(SampleIdControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty NumberProperty = DependencyProperty.Register(
            "Number", typeof(string), typeof(SampleIdControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SuffixProperty = DependencyProperty.Register(
            "Suffix", typeof(string), typeof(SampleIdControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly TextBox prefixBox = new TextBox { MinWidth = 50, Margin = new Thickness(0, 0, 4, 0) };
        private readonly TextBox numberBox = new TextBox { MinWidth = 90 };
        private readonly TextBox suffixBox = new TextBox { MinWidth = 50, Margin = new Thickness(4, 0, 0, 0) };

        static SampleIdControl()
        {
            AppendSampleIdChar = '0';
        }

        public SampleIdControl()
        {
            Bind(prefixBox, PrefixProperty);
            Bind(numberBox, NumberProperty);
            Bind(suffixBox, SuffixProperty);
            prefixBox.MaxLength = MaxPrefixLength;
            numberBox.MaxLength = MaxIdLength;
            suffixBox.MaxLength = MaxPostfixLength;
            prefixBox.Visibility = UsePrefix ? Visibility.Visible : Visibility.Collapsed;
            suffixBox.Visibility = UsePostfix ? Visibility.Visible : Visibility.Collapsed;
            prefixBox.LostFocus += (s, e) => GlobalPrefix = Prefix = Pad(Prefix, PrefixPadCount);
            numberBox.LostFocus += (s, e) => Number = Pad(Number, IdPadCount);
            suffixBox.LostFocus += (s, e) => GlobalSuffix = Suffix = Pad(Suffix, PostfixPadCount);
            Loaded += (s, e) =>
            {
                if (AutoGeneratePrefix && UsePrefix && string.IsNullOrEmpty(Prefix))
                    Prefix = GeneratePrefix();
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(prefixBox);
            panel.Children.Add(numberBox);
            panel.Children.Add(suffixBox);
            Content = panel;
        }

        public static bool AutoGeneratePrefix { get; set; }
        public static string GlobalPrefix { get; set; }
        public static string GlobalSuffix { get; set; }
        public static bool UsePrefix { get; set; }
        public static bool UsePostfix { get; set; }
        // Widths the parts are padded to on the left with AppendSampleIdChar (0: no padding).
        public static int PrefixPadCount { get; set; }
        public static int IdPadCount { get; set; }
        public static int PostfixPadCount { get; set; }
        public static int MaxIdLength { get; set; }
        public static int MaxPrefixLength { get; set; }
        public static int MaxPostfixLength { get; set; }
        public static char AppendSampleIdChar { get; set; }

        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }

        public string Number
        {
            get { return (string)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        public string Suffix
        {
            get { return (string)GetValue(SuffixProperty); }
            set { SetValue(SuffixProperty, value); }
        }

        public bool IsPrefixEnabled
        {
            get { return prefixBox.IsEnabled; }
            set { prefixBox.IsEnabled = value; }
        }

        public void SetFocusToIdField()
        {
            numberBox.Focus();
            numberBox.SelectAll();
        }

        public static string Pad(string value, int padCount)
        {
            if (string.IsNullOrEmpty(value) || padCount <= 0)
                return value;
            return value.PadLeft(padCount, AppendSampleIdChar);
        }

        // Today's date, as long as the prefix may be.
        private static string GeneratePrefix()
        {
            string prefix = DateTime.Today.ToString("yyMMdd");
            return MaxPrefixLength > 0 && prefix.Length > MaxPrefixLength ? prefix.Substring(prefix.Length - MaxPrefixLength) : prefix;
        }

        private void Bind(TextBox box, DependencyProperty property)
        {
            box.SetBinding(TextBox.TextProperty, new Binding(property.Name) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }
    }
}
