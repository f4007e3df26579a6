// Stand-in for the Microsoft ReportViewer (WinForms, local mode): it renders no report layout, it shows the report's parameters and the rows of its data sources as plain tables.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values = new List<string> { value };
        }

        public string Name { get; private set; }
        public List<string> Values { get; private set; }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            // The name is dropped in this stub, unlike ReportViewer's ReportDataSource, which
            // keeps it in its Name property.
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class LocalReport
    {
        private readonly Dictionary<string, ReportParameter> parameters = new Dictionary<string, ReportParameter>();

        public LocalReport()
        {
            DataSources = new List<ReportDataSource>();
        }

        public string ReportPath { get; set; }
        public IList<ReportDataSource> DataSources { get; private set; }

        public IEnumerable<ReportParameter> Parameters
        {
            get { return parameters.Values; }
        }

        // A parameter set again replaces the former value.
        public void SetParameters(IEnumerable<ReportParameter> values)
        {
            foreach (var parameter in values)
            {
                parameters[parameter.Name] = parameter;
            }
        }
    }

    public class ReportViewer : UserControl
    {
        public ReportViewer()
        {
            LocalReport = new LocalReport();
            AutoScroll = true;
        }

        public LocalReport LocalReport { get; private set; }

        public void RefreshReport()
        {
            SuspendLayout();
            Controls.Clear();
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            string title = Path.GetFileNameWithoutExtension(LocalReport.ReportPath ?? string.Empty);
            string parameters = string.Join("\n", LocalReport.Parameters.Select(o => o.Name + ": " + string.Join(", ", o.Values)));
            panel.Controls.Add(new Label { Text = (title + "\n" + parameters).Trim(), AutoSize = true });
            foreach (var source in LocalReport.DataSources)
            {
                panel.Controls.Add(new DataGridView
                {
                    DataSource = source.Value,
                    ReadOnly = true,
                    Width = 1000,
                    Height = 400,
                    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
                });
            }
            Controls.Add(panel);
            ResumeLayout();
        }
    }
}
