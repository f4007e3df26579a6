/*
 * Code-behind whose public members forward unchanged to reportViewer, so the order of path, data
 * sources, parameters and refresh is whatever the viewer needs. Its two click handlers turn the
 * buttons into calls on vmStatisticsReport.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Reporting.WinForms;
using Rotor.Process.Processing.ViewModel;

namespace Rotor.Process.Processing.View
{
    // The statistics report under its date filter; the report members hand on to the embedded viewer.
    public partial class viewStatistics : UserControl
    {
        public viewStatistics()
        {
            InitializeComponent();
        }

        public string ReportPath
        {
            get { return reportViewer.ReportPath; }
            set { reportViewer.ReportPath = value; }
        }

        public void AddDataSource(DataSet data, string name)
        {
            reportViewer.AddDataSource(data, name);
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            reportViewer.SetParameters(parameters);
        }

        public void Refresh()
        {
            reportViewer.Refresh();
        }

        /// <summary>
        /// Starts parameter editing in the view model; the cast throws if DataContext is not a
        /// vmStatisticsReport.
        /// </summary>
        private void Parameters_Click(object sender, RoutedEventArgs e)
        {
            ((vmStatisticsReport)DataContext).ChangeParameters();
        }

        /// <summary>
        /// Goes through vmStatisticsReport.DoReport rather than calling this control's own Refresh.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            ((vmStatisticsReport)DataContext).DoReport();
        }
    }
}
