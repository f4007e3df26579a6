using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
	/// <summary>
	/// Логика взаимодействия для viewDeviceEdit.xaml
	/// </summary>
	public partial class viewDeviceEdit : UserControl
	{
		/// <summary>
		/// Only loads the markup; the device fields are bound from the XAML and its data context.
		/// </summary>
		public viewDeviceEdit()
		{
			InitializeComponent();
		}
	}
}
