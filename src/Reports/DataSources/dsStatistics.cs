/*
 * Builds a data set named Statistics with one table, Stat, of sixteen columns: ids and counts as
 * long, names and series as string. Rows go in through AddStatRow and come back through the Stat
 * property.
 */
using System.Data;

namespace Rotor.Reports.DataSources
{
    /// <summary>
    /// Data of the statistics report (StatisticsBlank.rdlc, data source "Statistics_Stat").
    /// </summary>
    public class dsStatistics : DataSet
    {
        public dsStatistics()
        {
            // Joined by an underscore with the table name Stat, this gives Statistics_Stat, the
            // data source name the report uses, so renaming either breaks the match.
            DataSetName = "Statistics";
            Tables.Add(new StatDataTable());
        }

        public StatDataTable Stat
        {
            get { return (StatDataTable)Tables["Stat"]; }
        }

        public class StatDataTable : DataTable
        {
            public StatDataTable() : base("Stat")
            {
                Columns.Add("DeviceId", typeof(long));
                Columns.Add("DeviceName", typeof(string));
                Columns.Add("ModelId", typeof(long));
                Columns.Add("ModelName", typeof(string));
                Columns.Add("MethodicId", typeof(long));
                Columns.Add("MethodicName", typeof(string));
                Columns.Add("MethodicShortName", typeof(string));
                Columns.Add("SerieId", typeof(long));
                Columns.Add("Serie", typeof(string));
                Columns.Add("ReagentId", typeof(long));
                Columns.Add("PointName", typeof(string));
                Columns.Add("PointCount", typeof(long));
                Columns.Add("PointRepeatCount", typeof(long));
                Columns.Add("SampleCount", typeof(long));
                Columns.Add("SampleRepeatCount", typeof(long));
                Columns.Add("CreatedBy", typeof(string));
            }

            public DataRow AddStatRow(long DeviceId, string DeviceName, long ModelId, string ModelName, long MethodicId,
                string MethodicName, string MethodicShortName, long SerieId, string Serie, long ReagentId, string PointName,
                long PointCount, long PointRepeatCount, long SampleCount, long SampleRepeatCount, string CreatedBy)
            {
                // Rows.Add fills the columns by position, so the argument order has to follow the
                // Columns.Add calls above.
                return Rows.Add(DeviceId, DeviceName, ModelId, ModelName, MethodicId, MethodicName, MethodicShortName,
                    SerieId, Serie, ReagentId, PointName, PointCount, PointRepeatCount, SampleCount, SampleRepeatCount,
                    CreatedBy);
            }
        }
    }
}
