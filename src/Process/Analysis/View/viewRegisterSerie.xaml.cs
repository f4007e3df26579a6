using System.Windows;
using System.Windows.Controls;
using Rotor.Process.Analysis.ViewModel;

namespace Rotor.Process.Analysis.View
{
    /// <summary>
    /// Description for viewRegisterSerie.
    /// </summary>
    public partial class viewRegisterSerie : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="viewRegisterSerie"/> class.
        /// </summary>
        public viewRegisterSerie()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both click handlers expect DataContext to be a vmRegisterSerie; a null or other value
        /// throws on click.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((vmRegisterSerie)DataContext).EnterBarcodes();
        }

        private void ValuesButton_OnClick(object sender, RoutedEventArgs e)
        {
            ((vmRegisterSerie)DataContext).EditValues();
        }
    }
}
