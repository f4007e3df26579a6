/*
 * Code-behind that only loads the XAML of the calibration analyses table.
 */
using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
    public partial class viewCalibrationTasks : UserControl
    {
        public viewCalibrationTasks()
        {
            InitializeComponent();
        }
    }
}
