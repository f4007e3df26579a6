/*
 * Shows a list of sample results as a report in a report viewer workspace. A set of result ids is
 * resolved through ResultList.Find into ResultList entities. Each entity becomes one row of the
 * Results table in a dsResultsList. That dataset is bound to MainContent as
 * "dsResultsList_Results", a report template path is chosen, and the viewer is refreshed. A
 * private constructor fills the same table with seven generated rows and shows the default blank
 * template in a popup dialog, so the template can be previewed without real data.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using ControlLibrary.Popups;
using DataAccess.Entities;
using DeviceHighDriverLib.CommonControls;
using Microsoft.Reporting.WinForms;
using Rotor.Reports;
using Rotor.Reports.DataSources;
using Rotor.Process.Processing.Localization;
using Rotor.Process.Processing.View;
using Rotor.Properties;
using Utilities.MVVM;

namespace Rotor.Process.Processing.ViewModel
{
    public class vmResultListReport : MultiViewWorkspace<MSReportingReportViewer>
    {
        /// <summary>
        /// Uses ResultsListReport as the template selector, so the third constructor picks the
        /// built-in results list report.
        /// </summary>
        public vmResultListReport(IEnumerable<long> results) : this(results, ReportsManager.ResultsListReport) { }
        public vmResultListReport(IEnumerable<long> results, string blank) : this(FillResultTable(results), "dsResultsList_Results", blank) { }

        /// <summary>
        /// The blank argument picks the template. If it equals ResultsListReport, the named report
        /// is used. If it is null or empty, the default blank report is used. Otherwise a rooted
        /// path is taken as is, and a relative one is joined to Settings.Default.ResultReportsPath;
        /// for example "custom.rdlc" becomes that folder plus "custom.rdlc". The data source and
        /// path are set before Refresh so that the first render uses both.
        /// </summary>
        public vmResultListReport(DataSet dt, string dtName, string blank)
        {
            MainContent.AddDataSource(dt, dtName);
            if (blank == ReportsManager.ResultsListReport)
            {
                MainContent.ReportPath = ReportsManager.GetReportPath(ReportsManager.ResultsListReport);
            }
            else if (String.IsNullOrEmpty(blank))
            {
                MainContent.ReportPath = ReportsManager.GetReportPath(ReportsManager.DefaultResultsBlankReport);
            }
            else
            {
                MainContent.ReportPath = Path.IsPathRooted(blank) ? blank : Path.Combine(Settings.Default.ResultReportsPath, blank);
            }
            MainContent.Refresh();
            CommonLib.AnalyticsMonitor.TrackFeature("ResultListReport");
        }

        public static DataSet FillResultTable(IEnumerable<long> results)
        {
            // With no ids the query is skipped and an empty typed dataset is returned, so the
            // report still renders with no rows.
            if (!results.Any())
            {
                return new dsResultsList();
            }
            // Loads every ResultList entity whose SampleResultId is in the given ids; each entity
            // becomes one table row.
            IList<ResultList> list = ResultList.Find(o => results.Contains(o.SampleResultId));
            return FillResultTable(list);
        }

        private static DataSet FillResultTable(IEnumerable<ResultList> results)
        {
            var data = new dsResultsList();
            foreach (ResultList result in results)
            {
                // Uses the patient id when it is present and positive; otherwise uses the negated
                // sample id. For example, PatientId null and SampleId 7 gives -7, which cannot
                // equal a positive patient id as long as sample ids are positive.
                var samplePartialId = result.PatientId.HasValue && result.PatientId.Value > 0 ? result.PatientId.Value : result.SampleId * -1;
                // The argument order must follow the column order of the Results table. The suffix
                // is blanked in simplified sample input mode, a missing sex becomes an empty
                // string, and a missing birthday becomes "-".
                data.Results.AddResultsRow(result.SampleId, 
					result.SamplePrefix, result.SampleNumber, App.SimplifiedSamplesInputMode ? string.Empty : result.SampleSuffix, result.SampleAdditionalInfo, 
					result.SampleSenderInfo, result.SampleSenderOrganization,
					result.SampleSamplingDate, result.SampleRegisterDate, result.BiomaterialId, result.BiomaterialName, 
                    samplePartialId, result.PatientInfo, result.PatientAdditionalInfo,
                    result.PatientExternalId, result.PatientSex.HasValue ? result.PatientSex.Value.ToString() : "",
                    result.PatientBirthday.HasValue ? result.PatientBirthday.Value.ToString() : "-",
                    result.MethodicId, result.MethodicName, result.MethodicShortName, result.MethodicDescription,
                    result.MethodicCode, result.MethodicGroupId, result.MethodicGroupName, result.MethodicCompatibilitieId,
                    result.MethodicCompatibilitieName, result.ReagentSerie, result.SampleResultId, result.SampleResultSetResultValue, 
					result.SampleResultSetResultName
                );
            }
            return data;
        }

      	private vmResultListReport()
        {
            // Generated rows, not database rows, bound under the same table name that the
            // templates expect.
            var data = FillFakeResultTable();
            MainContent.AddDataSource(data, "dsResultsList_Results");
            MainContent.ReportPath = ReportsManager.GetReportPath(ReportsManager.DefaultResultsBlankReport);
            MainContent.Refresh();
        }

        public static void ShowFakeTestResults()
        {
            var reportWorkspace = new vmResultListReport();
            PopupDialog.Show(reportWorkspace);
        }

        /// <summary>
        /// Builds seven rows over four samples and two patients. Samples 1–3 belong to patient 1
        /// and sample 4 to patient 2. Sample 2 has three tests across methodics 1 and 2, which
        /// exercises grouping in the template. Each value is random in [0, 1) and rounded to two
        /// decimals.
        /// </summary>
        public static DataSet FillFakeResultTable()
        {
            var results = new List<ResultList>();
            var rand = new Random();

            AddFakeResult(results, 1, 1, 1, 1, rand.NextDouble());
            AddFakeResult(results, 1, 1, 1, 2, rand.NextDouble());
            AddFakeResult(results, 2, 1, 1, 1, rand.NextDouble());
            AddFakeResult(results, 2, 1, 1, 2, rand.NextDouble());
            AddFakeResult(results, 2, 1, 2, 3, rand.NextDouble());
            AddFakeResult(results, 3, 2, 1, 1, rand.NextDouble());
            AddFakeResult(results, 4, 2, 3, 4, rand.NextDouble());

            return FillResultTable(results);
        }

        /// <summary>
        /// PatientId is set to a positive number, so the generated rows take the patient-id branch
        /// when the partial id is computed. SampleResultId mirrors methodicNum.
        /// </summary>
        private static void AddFakeResult(List<ResultList> results, int sampleNum, int patientNum, int methodicNum, int testNum, double val)
        {
            results.Add(new ResultList
            {
                SampleId = sampleNum,
                SamplePrefix = "001",
                SampleNumber = string.Format("00{0}", sampleNum),
                SampleSuffix = "000",
                SampleAdditionalInfo = string.Format("add info {0}", sampleNum),
                SampleSenderInfo = string.Format("sender info {0}", sampleNum),
                SampleSenderOrganization = string.Format("sender organization {0}", sampleNum),
                SampleSamplingDate = new DateTime(2010, 12, 20),
                SampleRegisterDate = new DateTime(2010, 12, 19),
                BiomaterialId = sampleNum,
                BiomaterialName = string.Format("biomaterial {0}", sampleNum),
                PatientId = patientNum,
                PatientInfo = string.Format("patient {0}", patientNum),
                PatientAdditionalInfo = string.Format("patient add info {0}", patientNum),
                PatientExternalId = string.Format("patient ext id {0}", patientNum),
                PatientSex = 0,
                PatientBirthday = new DateTime(1980, 2, 12),
                MethodicId = methodicNum,
                MethodicName = string.Format("methodic full name {0}", methodicNum),
                MethodicShortName = string.Format("methodic short name {0}", methodicNum),
                MethodicDescription = string.Format("methodic descr {0}", methodicNum),
                MethodicCode = string.Format("methodic code {0}", methodicNum),
                MethodicGroupId = methodicNum,
                MethodicGroupName = string.Format("methodic group {0}", methodicNum),
                MethodicCompatibilitieId = methodicNum,
                MethodicCompatibilitieName = string.Format("methodic cmpt group {0}", methodicNum),
                ReagentSerie = string.Format("serie {0}", methodicNum),
                SampleResultId = methodicNum,
                SampleResultSetResultValue = Math.Round(val, 2).ToString(),
                SampleResultSetResultName = string.Format("Test {0}", testNum)
            });
        }
    }
}
