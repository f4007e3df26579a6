/*
 * Code-behind of the calculation parameters view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Rotor.Process.Analysis.View
{
    public partial class viewCalculationParameters : UserControl
    {
        public viewCalculationParameters()
        {
            InitializeComponent();
        }
    }
}
