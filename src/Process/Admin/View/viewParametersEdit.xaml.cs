/*
 * Code-behind that only loads the XAML of the settings editor.
 */
using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
    public partial class viewParametersEdit : UserControl
    {
        public viewParametersEdit()
        {
            InitializeComponent();
        }
    }
}
