using System.Windows;
using System.Windows.Controls;
using Rotor.ViewModel;

namespace Rotor.View
{
    public partial class viewLogin : UserControl
    {
        public viewLogin()
        {
            InitializeComponent();
        }

        // A PasswordBox cannot be bound: its text goes to the view model on each change.
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((vmLogin)DataContext).Password = ((PasswordBox)sender).Password;
        }
    }
}
