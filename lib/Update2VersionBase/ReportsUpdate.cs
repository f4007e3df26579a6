using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Update2VersionBase
{
    /// <summary>
    /// Brings report definitions (.rdlc) to the data they are filled with.
    /// </summary>
    public static class ReportsUpdate
    {
        private static readonly XNamespace Rd = "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner";

        /// <summary>
        /// Adds to the report's data set every column of the table it lacks as a field. The data set
        /// is the one named after the table (or the only one); a missing file is left alone.
        /// </summary>
        public static void UpdateReport(DataTable table, string reportPath)
        {
            if (!File.Exists(reportPath))
            {
                return;
            }

            XDocument doc = XDocument.Load(reportPath);
            var dataSets = doc.Descendants().Where(e => e.Name.LocalName == "DataSet").ToList();
            XElement dataSet = dataSets.FirstOrDefault(d => IsFor(d, table.TableName))
                ?? (dataSets.Count == 1 ? dataSets[0] : null);
            if (dataSet == null)
            {
                return;
            }

            XNamespace ns = dataSet.Name.Namespace;
            XElement fields = dataSet.Element(ns + "Fields");
            if (fields == null)
            {
                fields = new XElement(ns + "Fields");
                dataSet.Add(fields);
            }

            var present = fields.Elements(ns + "Field").Select(f => (string)f.Attribute("Name")).ToList();
            bool changed = false;
            foreach (DataColumn column in table.Columns)
            {
                if (present.Contains(column.ColumnName))
                {
                    continue;
                }
                fields.Add(new XElement(ns + "Field", new XAttribute("Name", column.ColumnName),
                    new XElement(ns + "DataField", column.ColumnName),
                    new XElement(Rd + "TypeName", column.DataType.FullName)));
                changed = true;
            }

            if (changed)
            {
                doc.Save(reportPath);
            }
        }

        private static bool IsFor(XElement dataSet, string tableName)
        {
            string name = (string)dataSet.Attribute("Name") ?? string.Empty;
            return name == tableName || name.EndsWith("_" + tableName);
        }
    }
}
