/*
 * Code-behind that routes the methodic list control's WPF command handlers to the vmMethodicList
 * view model held in DataContext. File pickers for .rdlc print templates and .mca methodic files
 * run here, and a chosen path is passed on only when the dialog is confirmed. CanExecute handlers
 * report false while DataContext is null and otherwise ask the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Win32;

using DataAccess.Entities;
using Rotor.Process.Admin.ViewModel;

using Rotor.Process.Admin.Localization;

namespace Rotor.Process.Admin.View
{
	/// <summary>
	/// Логика взаимодействия для viewMethodicList.xaml
	/// </summary>
	public partial class viewMethodicList : UserControl
	{
		public viewMethodicList()
		{
			InitializeComponent();
		}

		private void ChooseBlankFileCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The filter string joins the localized label and the pattern with a pipe, because
			// OpenFileDialog expects label|pattern pairs.
			var openFileDialog1 = new OpenFileDialog { DefaultExt = "rdlc", Filter = MethodicListRes.PrintTemplateFilesFilterText + "|*.rdlc" };
			var result = openFileDialog1.ShowDialog();
			// ShowDialog returns a nullable bool, and only true means a file was picked, so
			// cancelling or closing leaves the view model untouched.
			if (result == true)
			{
				((vmMethodicList)DataContext).ChooseBlank(openFileDialog1.FileName);
			}
		}

		private void SelectedItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// This applies to commands that need a selection, and the null check keeps the handler
			// from throwing before binding has set DataContext.
			e.CanExecute = DataContext != null && ((vmMethodicList)DataContext).SelectedItem != null;
		}

		private void ImportMethodicsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			((vmMethodicList)DataContext).ImportMethodicsFromUrl();
		}

		private void ImportMethodicCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The dialog starts in the folder returned by GetLastFolder, which is read before the
			// dialog is built.
			var folder = ((vmMethodicList)DataContext).GetLastFolder();
			var openFileDialog1 = new OpenFileDialog { DefaultExt = "mca", Filter = MethodicListRes.MethodicFilesFilterText + "|*.mca" };
			openFileDialog1.InitialDirectory = folder;
			var result = openFileDialog1.ShowDialog();
			if (result == true)
			{
				((vmMethodicList)DataContext).ImportMethodicsFromFile(openFileDialog1.FileName);
			}
		}

		private void ActivateMethodic_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			((vmMethodicList)DataContext).ActivateMethodic();
		}

		private void ActivateMethodic_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The view model decides whether activate, deactivate and delete are enabled, and this
			// handler only covers the missing DataContext case.
			e.CanExecute = DataContext != null && ((vmMethodicList)DataContext).CanActivateMethodic();
		}

		private void DeactivateMethodic_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			((vmMethodicList)DataContext).DeactivateMethodic();
		}

		private void DeactivateMethodic_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = DataContext != null && ((vmMethodicList)DataContext).CanDeactivateMethodic();
		}

		private void EditPrintTemplate_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			((vmMethodicList)DataContext).EditPrintTemplate();
		}

		private void UseMethodicPrintTemplate_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			((vmMethodicList)DataContext).UseMethodicPrintTemplate();
		}

		private void UseDefaultPrintTemplate_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			((vmMethodicList)DataContext).UseDefaultPrintTemplate();
		}

		private void DeleteMethodic_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			((vmMethodicList)DataContext).DeleteMethodic();
		}

		private void DeleteMethodic_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = DataContext != null && ((vmMethodicList)DataContext).CanDeleteMethodic();
		}
	}
}
