using System.Windows.Controls;

namespace Rotor.Process.Admin.View
{
	/// <summary>
	/// Логика взаимодействия для viewChooseLanguage.xaml
	/// </summary>
	public partial class viewChooseLanguage : UserControl
	{
		/// <summary>
		/// All behaviour of this view comes from its XAML and bindings; the constructor only loads
		/// the markup.
		/// </summary>
		public viewChooseLanguage()
		{
			InitializeComponent();
		}
	}
}
