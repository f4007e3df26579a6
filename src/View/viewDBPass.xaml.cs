using System.Windows;
using System.Windows.Controls;
using Rotor.ViewModel;

namespace Rotor.View
{
    public partial class viewDBPass : UserControl
    {
        public viewDBPass()
        {
            InitializeComponent();
        }

        // A PasswordBox cannot be bound: its text goes to the view model on each change.
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((vmDBPass)DataContext).Password = ((PasswordBox)sender).Password;
        }
    }
}
