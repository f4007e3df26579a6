/*
 * Writes a DataTable as semicolon-separated text in the system default encoding: an optional title
 * line, a header of column names, then one line per row with each value written by ToString and
 * left unquoted.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Rotor.Helpers
{
    public class Exports
    {
        /// <summary>
        /// No title line, and rows are appended to any existing file.
        /// </summary>
        public static void ExportTableToCSV(DataTable table, string filename)
        {
            ExportTableToCSV(table, filename, null, true);
        }

        public static void ExportTableToCSV(DataTable table, string filename, string tableName, bool append)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(tableName)) { sb.AppendLine(tableName); }
            //Заголовки полей
            bool first = true;
            foreach (DataColumn col in table.Columns)
            {
                if (first)
                {
                    first = false;
                    sb.Append(col.ColumnName);
                }
                else
                    sb.Append(";").Append(col.ColumnName);
            }
            // Only this write honours append; false replaces the file, and every later write
            // appends.
            if (append)
                File.AppendAllText(filename, sb.ToString(), Encoding.Default);
            else
                File.WriteAllText(filename, sb.ToString(), Encoding.Default);
            int i = 0;
            sb = new StringBuilder();
            //Данные
            foreach (DataRow row in table.Rows)
            {
                first = true;

                // Flushes before rows 0, 100, 200 and so on, so at most 100 rows sit in memory;
                // the flush at row 0 writes nothing.
                if(i++ % 100 == 0)
                {
                    File.AppendAllText(filename, sb.ToString(), Encoding.Default);
                    sb = new StringBuilder();
                }

                foreach (DataColumn col in table.Columns)
                {
                    if (first)
                    {
                        first = false;
                        // Each row begins with a line break, which also ends the header line.
                        sb.AppendLine().Append(row[col].ToString());
                    }
                    else
                    {
                        sb.Append(";").Append(row[col]);
                    }

                }

            }

            // Two breaks end the last row and leave a blank line before a table appended next.
            sb.AppendLine();
            sb.AppendLine();
            File.AppendAllText(filename, sb.ToString(), Encoding.Default);
        }
    }
}
