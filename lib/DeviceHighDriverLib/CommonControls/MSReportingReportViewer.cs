using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.Reporting.WinForms;

namespace DeviceHighDriverLib.CommonControls
{
    // Shows an RDLC report in the report viewer.
    public class MSReportingReportViewer : UserControl
    {
        private readonly ReportViewer viewer = new ReportViewer();

        public MSReportingReportViewer()
        {
            Content = new WindowsFormsHost { Child = viewer };
        }

        public string ReportPath
        {
            get { return viewer.LocalReport.ReportPath; }
            set { viewer.LocalReport.ReportPath = value; }
        }

        // The name is "<DataSet name>_<table name>": the source is that table of the set.
        public void AddDataSource(DataSet dataSet, string name)
        {
            string table = name.Substring(name.IndexOf('_') + 1);
            viewer.LocalReport.DataSources.Add(new ReportDataSource(name, dataSet.Tables[table]));
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            viewer.LocalReport.SetParameters(parameters);
        }

        public void Refresh()
        {
            viewer.RefreshReport();
        }
    }
}
