using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
	/// <summary>
	/// Логика взаимодействия для viewDatabaseCleanup.xaml
	/// </summary>
	public partial class viewDatabaseCleanup : UserControl
	{
		/// <summary>
		/// Only loads the markup; the cleanup logic lives in whatever is bound as the data context.
		/// </summary>
		public viewDatabaseCleanup()
		{
			InitializeComponent();
		}
	}
}
