using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
	/// <summary>
	/// Логика взаимодействия для viewDeviceList.xaml
	/// </summary>
	public partial class viewDeviceList: UserControl
	{
		/// <summary>
		/// Only loads the markup; the list contents and selection come from bindings to the data
		/// context.
		/// </summary>
		public viewDeviceList()
		{
			InitializeComponent();
		}
	}
}
