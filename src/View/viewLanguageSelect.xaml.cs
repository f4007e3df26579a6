using System.Windows;
using System.Windows.Controls;

namespace Rotor.View
{
    /// <summary>
    /// Логика взаимодействия для viewLanguageSelect.xaml
    /// </summary>
    public partial class viewLanguageSelect : UserControl
    {
        public viewLanguageSelect()
        {
            // Only loads the markup; the list and the Apply button are bound to vmLanguageSelect.
            InitializeComponent();
        }
    }
}
