using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
	/// <summary>
	/// Логика взаимодействия для viewImportPasswordList.xaml
	/// </summary>
	public partial class viewImportPasswordList : UserControl
	{
		/// <summary>
		/// Only loads the markup; the import itself is driven by the bound data context.
		/// </summary>
		public viewImportPasswordList()
		{
			InitializeComponent();
		}
	}
}
