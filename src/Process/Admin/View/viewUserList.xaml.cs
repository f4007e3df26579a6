/*
 * Code-behind that only loads the XAML of the user list.
 */
using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
    public partial class viewUserList : UserControl
    {
        public viewUserList()
        {
            InitializeComponent();
        }
    }
}
