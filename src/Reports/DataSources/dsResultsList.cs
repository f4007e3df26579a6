/*
 * Builds a data set with one table, Results, of thirty typed columns: ids as long, the two sample
 * dates as DateTime, everything else as string. AddResultsRow is the one way rows go in, and the
 * Results property hands the table back by its name. The table's name and its column order are
 * what the rest of the code depends on.
 */
using System;
using System.Data;

namespace Rotor.Reports.DataSources
{
    /// <summary>
    /// Data of the result reports (ResultsList.rdlc, DefaultResultsBlank.rdlc, the methodic print templates): one row per
    /// result, the columns of the ResultList view.
    /// </summary>
    public class dsResultsList : DataSet
    {
        public dsResultsList()
        {
            DataSetName = "dsResultsList";
            Tables.Add(new ResultsDataTable());
        }

        public ResultsDataTable Results
        {
            // The indexer finds the table by the name passed to ResultsDataTable's base
            // constructor; if the two strings differ, the cast receives null and this property
            // returns null.
            get { return (ResultsDataTable)Tables["Results"]; }
        }

        public class ResultsDataTable : DataTable
        {
            public ResultsDataTable() : base("Results")
            {
                Columns.Add("SampleId", typeof(long));
                Columns.Add("SamplePrefix", typeof(string));
                Columns.Add("SampleNumber", typeof(string));
                Columns.Add("SampleSuffix", typeof(string));
                Columns.Add("SampleAdditionalInfo", typeof(string));
                Columns.Add("SampleSenderInfo", typeof(string));
                Columns.Add("SampleSenderOrganization", typeof(string));
                // The sampling and registration dates are the only DateTime columns;
                // PatientBirthday below stays a string.
                Columns.Add("SampleSamplingDate", typeof(DateTime));
                Columns.Add("SampleRegisterDate", typeof(DateTime));
                Columns.Add("BiomaterialId", typeof(long));
                Columns.Add("BiomaterialName", typeof(string));
                Columns.Add("PatientId", typeof(long));
                Columns.Add("PatientInfo", typeof(string));
                Columns.Add("PatientAdditionalInfo", typeof(string));
                Columns.Add("PatientExternalId", typeof(string));
                Columns.Add("PatientSex", typeof(string));
                Columns.Add("PatientBirthday", typeof(string));
                Columns.Add("MethodicId", typeof(long));
                Columns.Add("MethodicName", typeof(string));
                Columns.Add("MethodicShortName", typeof(string));
                Columns.Add("MethodicDescription", typeof(string));
                Columns.Add("MethodicCode", typeof(string));
                Columns.Add("MethodicGroupId", typeof(long));
                Columns.Add("MethodicGroupName", typeof(string));
                Columns.Add("MethodicCompatibilitieId", typeof(long));
                Columns.Add("MethodicCompatibilitieName", typeof(string));
                Columns.Add("ReagentSerie", typeof(string));
                Columns.Add("SampleResultId", typeof(long));
                Columns.Add("SampleResultSetResultValue", typeof(string));
                Columns.Add("SampleResultSetResultName", typeof(string));
            }

            /// <summary>
            /// The id and date parameters are non-nullable, so those columns always get a value
            /// through this method; where a row has no patient or group, the caller still passes
            /// some number.
            /// </summary>
            public DataRow AddResultsRow(long SampleId, string SamplePrefix, string SampleNumber, string SampleSuffix,
                string SampleAdditionalInfo, string SampleSenderInfo, string SampleSenderOrganization,
                DateTime SampleSamplingDate, DateTime SampleRegisterDate, long BiomaterialId, string BiomaterialName,
                long PatientId, string PatientInfo, string PatientAdditionalInfo, string PatientExternalId,
                string PatientSex, string PatientBirthday, long MethodicId, string MethodicName, string MethodicShortName,
                string MethodicDescription, string MethodicCode, long MethodicGroupId, string MethodicGroupName,
                long MethodicCompatibilitieId, string MethodicCompatibilitieName, string ReagentSerie, long SampleResultId,
                string SampleResultSetResultValue, string SampleResultSetResultName)
            {
                // Rows.Add assigns the values by position, so this argument list has to follow the
                // order of the Columns.Add calls above: inserting a column in the middle without
                // moving its argument shifts every later value into the wrong column, and a value
                // that cannot be converted to its column's type makes Rows.Add throw.
                return Rows.Add(SampleId, SamplePrefix, SampleNumber, SampleSuffix, SampleAdditionalInfo, SampleSenderInfo,
                    SampleSenderOrganization, SampleSamplingDate, SampleRegisterDate, BiomaterialId, BiomaterialName,
                    PatientId, PatientInfo, PatientAdditionalInfo, PatientExternalId, PatientSex, PatientBirthday,
                    MethodicId, MethodicName, MethodicShortName, MethodicDescription, MethodicCode, MethodicGroupId,
                    MethodicGroupName, MethodicCompatibilitieId, MethodicCompatibilitieName, ReagentSerie, SampleResultId,
                    SampleResultSetResultValue, SampleResultSetResultName);
            }
        }
    }
}
