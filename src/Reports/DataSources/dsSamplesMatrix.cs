/*
 * Builds a data set with one table, SamplesNMethodics, of twenty-two columns that mix long, int,
 * DateTime, bool and string; rows go in through AddSamplesNMethodicsRow and come back through the
 * SamplesNMethodics property, which finds the table by its name.
 */
using System;
using System.Data;

namespace Rotor.Reports.DataSources
{
    /// <summary>
    /// Data of the samples matrix report (SamplesMatrix.rdlc): one row per sample and ordered methodic.
    /// </summary>
    public class dsSamplesMatrix : DataSet
    {
        public dsSamplesMatrix()
        {
            DataSetName = "dsSamplesMatrix";
            Tables.Add(new SamplesNMethodicsDataTable());
        }

        public SamplesNMethodicsDataTable SamplesNMethodics
        {
            get { return (SamplesNMethodicsDataTable)Tables["SamplesNMethodics"]; }
        }

        public class SamplesNMethodicsDataTable : DataTable
        {
            public SamplesNMethodicsDataTable() : base("SamplesNMethodics")
            {
                // The sample id column is named sid, unlike the SampleId column of the results
                // data set.
                Columns.Add("sid", typeof(long));
                Columns.Add("Prefix", typeof(string));
                Columns.Add("Number", typeof(string));
                Columns.Add("Suffix", typeof(string));
                Columns.Add("SenderInfo", typeof(string));
                Columns.Add("SenderOrganization", typeof(string));
                Columns.Add("SamplingDate", typeof(DateTime));
                Columns.Add("CreatedOn", typeof(DateTime));
                Columns.Add("IdBiomaterial", typeof(long));
                Columns.Add("BiomaterialName", typeof(string));
                // IdPatient is int, not long like sid and IdBiomaterial; the parameter below is
                // int too, so a patient id is narrowed before it gets here.
                Columns.Add("IdPatient", typeof(int));
                Columns.Add("PatientInfo", typeof(string));
                Columns.Add("PatientInfoEx", typeof(string));
                Columns.Add("PatientExtId", typeof(string));
                Columns.Add("PatientBirthday", typeof(DateTime));
                // The sex is kept twice: as text in PatientSexText and as its number in
                // PatientSex.
                Columns.Add("PatientSexText", typeof(string));
                Columns.Add("PatientSex", typeof(int));
                Columns.Add("MethodicName", typeof(string));
                Columns.Add("ShortName", typeof(string));
                Columns.Add("Status", typeof(string));
                Columns.Add("Code", typeof(string));
                Columns.Add("IsOrdered", typeof(bool));
            }

            public DataRow AddSamplesNMethodicsRow(long sid, string Prefix, string Number, string Suffix, string SenderInfo,
                string SenderOrganization, DateTime SamplingDate, DateTime CreatedOn, long IdBiomaterial,
                string BiomaterialName, int IdPatient, string PatientInfo, string PatientInfoEx, string PatientExtId,
                DateTime PatientBirthday, string PatientSexText, int PatientSex, string MethodicName, string ShortName,
                string Status, string Code, bool IsOrdered)
            {
                // The values are placed by position, so their order must match the Columns.Add
                // calls above; each must also convert to its column's type, and with
                // PatientBirthday typed DateTime here, a missing birthday cannot be passed as null
                // through this method.
                return Rows.Add(sid, Prefix, Number, Suffix, SenderInfo, SenderOrganization, SamplingDate, CreatedOn,
                    IdBiomaterial, BiomaterialName, IdPatient, PatientInfo, PatientInfoEx, PatientExtId, PatientBirthday,
                    PatientSexText, PatientSex, MethodicName, ShortName, Status, Code, IsOrdered);
            }
        }
    }
}
