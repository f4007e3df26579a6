/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
    /// <summary>
    /// Логика взаимодействия для viewMethodicLanguageSelect.xaml
    /// </summary>
    public partial class viewMethodicLanguageSelect : UserControl
    {
        public viewMethodicLanguageSelect()
        {
            InitializeComponent();
        }
    }
}
