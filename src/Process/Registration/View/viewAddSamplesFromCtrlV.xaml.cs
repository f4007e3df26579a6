/*
 * Code-behind for a WPF view that hands each routed command (paste, load from file, save, cancel)
 * to the vmAddSamplesFromCtrlV held in DataContext. It keeps no state of its own, and the
 * constructor turns off the sample filter on the embedded SamplesList.
 */
namespace Rotor.Process.Registration.View {
	/// <summary>
	/// Interaction logic for viewAddSamplesFromCtrlV.xaml
	/// </summary>
	public partial class viewAddSamplesFromCtrlV {
		public viewAddSamplesFromCtrlV() {
			this.InitializeComponent();
			this.SamplesList.UseSamplesFilter = false;
		}

		private void PasteSamples_OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			((ViewModel.vmAddSamplesFromCtrlV)DataContext).PasteNewSamplesEx();
		}

		private void SaveSamples_OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			// The null check short-circuits, so the cast is never tried while no view model is
			// attached, and Save stays disabled until one is.
			e.CanExecute = DataContext != null && ((ViewModel.vmAddSamplesFromCtrlV)DataContext).SaveSampleCanExecute();
		}

		private void SaveSamples_OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			((ViewModel.vmAddSamplesFromCtrlV)DataContext).SaveSamples();
		}

		private void Cancel_OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			((ViewModel.vmAddSamplesFromCtrlV)DataContext).CancelPaste();
		}

		private void LoadSamples_OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			var fileDialog = new Microsoft.Win32.OpenFileDialog {
				CheckFileExists = true,
				Filter = "*.txt;*csv|*.txt;*csv"
			};
			// ShowDialog returns a nullable bool, so Equals(true) treats both a closed dialog
			// (null) and Cancel (false) as no choice and loads nothing.
			if (fileDialog.ShowDialog().Equals(true)) {
				((ViewModel.vmAddSamplesFromCtrlV)DataContext).LoadNewSamplesEx(fileDialog.FileName);
			}
		}

		private void PasteSamples_OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			e.CanExecute = DataContext != null;
		}
	}
}
