/*
 * Checks that Exports.ExportTableToCSV writes a DataTable as text. The first line holds the column
 * names, then there is one line per row, with fields joined by semicolons.
 */
using System.Data;
using System.IO;
using System.Text;
using Rotor.Helpers;
using Xunit;

namespace Rotor.Tests
{
    public class ExportsTests
    {
        [Fact]
        public void ExportTableToCSV_WritesHeaderThenRowsSemicolonSeparated()
        {
            var table = new DataTable();
            table.Columns.Add("Number");
            table.Columns.Add("Result");
            table.Rows.Add("S1", "positive");
            table.Rows.Add("S2", "negative");
            string file = Path.GetTempFileName();
            File.Delete(file);
            try
            {
                Exports.ExportTableToCSV(table, file);
                var lines = File.ReadAllLines(file, Encoding.Default);
                // The trailing empty string means ReadAllLines found an empty line after the last
                // row, so the text ends with two line breaks rather than one.
                Assert.Equal(new[] { "Number;Result", "S1;positive", "S2;negative", "" }, lines);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
