/*
 * Code-behind of the old sample results dialog, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Rotor.Process.Analysis.View
{
    public partial class viewOldSampleResultsDialog : UserControl
    {
        public viewOldSampleResultsDialog()
        {
            InitializeComponent();
        }
    }
}
