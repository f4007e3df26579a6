/*
 * Data holders for one patient's results as a tree: patient, its samples, each sample's methodics,
 * and each methodic's test results, plus two enums of stored codes. The constructors create the
 * child lists and their setters are private, so the lists are never null after construction and
 * callers fill them rather than replace them.
 */
using System;
using System.Collections.Generic;

namespace Rotor.ASTM
{
    // What is sent to the LIS for one patient: its samples, their methodics and test results.
    public class PatientResultsInfo
    {
        public PatientResultsInfo()
        {
            SamplesResults = new List<SampleResultInfo>();
        }

        public List<SampleResultInfo> SamplesResults { get; private set; }
        public string PatientIdentifier { get; set; }
        public string PatientLisIdentifier { get; set; }
        public string PatientSurname { get; set; }
        public string PatientName { get; set; }
        public string PatientSecondSurname { get; set; }
        public PatientSex PatientSex { get; set; }
        public DateTime? PatientBirthdate { get; set; }
    }

    public class SampleResultInfo
    {
        public SampleResultInfo()
        {
            MethodicResults = new List<MethodicResultInfo>();
        }

        public string SampleId { get; set; }
        public DateTime? SamplingDate { get; set; }
        public string SenderInfo { get; set; }
        public string SenderOrganization { get; set; }
        public string UserField { get; set; }
        public string BiomaterialCode { get; set; }
        public List<MethodicResultInfo> MethodicResults { get; private set; }
    }

    public class MethodicResultInfo
    {
        public MethodicResultInfo()
        {
            TestResults = new List<TestResultInfo>();
        }

        public string Code { get; set; }
        public string OperatorCode { get; set; }
        /// <summary>
        /// Unlike the sampling and birth dates, this one is not nullable, so an unset value reads
        /// as DateTime.MinValue.
        /// </summary>
        public DateTime OrderedDate { get; set; }
        public MethodicResultFlags Flags { get; set; }
        public List<TestResultInfo> TestResults { get; private set; }
    }

    public class TestResultInfo
    {
        public string Code { get; set; }
        public string Result { get; set; }
        public string Unit { get; set; }
    }

    // Test.Type: the kind of value a test gives.
    public enum E_ValueType
    {
        /// <summary>
        /// The explicit numbers are the stored Test.Type codes, so renumbering them would change
        /// how saved tests are read.
        /// </summary>
        Numeric = 0,
        Binary = 1,
        Enumerable = 2
    }

    // DeviceTask.Status of a task just made (the ready list shows status 0).
    public enum E_DeviceTaskStatus
    {
        Created = 0
    }
}
