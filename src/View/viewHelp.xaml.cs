/*
 * Shows the help page of a vmHelp data context in webBrowser and keeps it current: each data
 * context change sets the browser source, and a handler updates it on every later Source change.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rotor.View
{
    /// <summary>
    /// Логика взаимодействия для viewHelp.xaml
    /// </summary>
    public partial class viewHelp : UserControl
    {
        public viewHelp()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Reassigned on each data context change; handlers read this field rather than a captured
        /// copy.
        /// </summary>
        ViewModel.vmHelp vm;
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty)
            {
                // A data context of any other type leaves vm null and the browser unchanged.
                vm = e.NewValue as ViewModel.vmHelp;
                if (vm != null)
                {
                    webBrowser.Source = vm.Source;
                    vm.PropertyChanged += (sender, p) =>
                    {
                        // Because the check compares against the field, a handler added for an
                        // earlier view model ignores its changes once vm points elsewhere.
                        if (p.PropertyName == "Source" && sender == vm)
                        {
                            webBrowser.Source = vm.Source;
                        }
                    };
                }
            }
        }
    }
}
