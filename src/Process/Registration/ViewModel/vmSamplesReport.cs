/*
 * Builds and shows a samples-matrix report for the samples selected by a caller's query. The
 * constructor reuses that query as an IN subquery over ReportBySample and copies each returned row
 * into a dsSamplesMatrix table. It then binds the table to the viewer under the dataset name the
 * report expects, loads SamplesMatrix.rdlc and refreshes the viewer.
 */
using System;
using DeviceHighDriverLib.CommonControls;
using Rotor.Reports;
using Rotor.Reports.DataSources;
using SubSonic.Query;
using Utilities.MVVM;
using CommonLib;

namespace Rotor.Process.Registration.ViewModel
{
	public class vmSamplesReport : MultiViewWorkspace<MSReportingReportViewer>
	{
		public vmSamplesReport(SqlQuery sampleQuery)
		{
			#region Данные для отчета
			// The caller's query object is borrowed, so its column list is saved here to be put
			// back once the reader is open.
			var selectColumnList = sampleQuery.SelectColumnList; // сохраняем выборку для дальнейшей передачи её в запрос данных
			
			// An IN subquery must return one column, so the selection is narrowed to the single Id
			// column of Sample_Patient, which is matched against sid.
			sampleQuery.SelectColumnList = new []{ DataAccess.Entities.Sample_PatientTable.IdColumnQualifiedName };

			var q = new Select(new DataAccess.Entities.ROTOR_DB_dboDB().DataProvider).
				From<DataAccess.Entities.ReportBySample>().
				Where(DataAccess.Entities.ReportBySamplesTable.sidColumnQualifiedName).In(sampleQuery);

			// Carries the caller's sort order over, so report rows follow the same order as the
			// list the query came from.
			q.OrderBys.AddRange(sampleQuery.OrderBys);

			var rowsReader = q.ExecuteReader();

			sampleQuery.SelectColumnList = selectColumnList; // восстанавливаем выборку

			var tblSource = new dsSamplesMatrix();
			// Disposing the reader also closes its connection.
			using (rowsReader)
			while (rowsReader.Read())
			{
				// A birthday that is not a DateTime, such as a database null, stays
				// DateTime.MinValue.
				DateTime birthday = default(DateTime);
				if (rowsReader[DataAccess.Entities.ReportBySamplesTable.PatientBirthdayColumn] is DateTime)
					birthday = (DateTime)rowsReader[DataAccess.Entities.ReportBySamplesTable.PatientBirthdayColumn];

				// Rows without a patient keep id -1 and sex 0. When a patient id is present, the
				// sex column is cast straight to int and must hold one.
				var patientId = -1;
				var sexCode = 0;
				if (rowsReader[DataAccess.Entities.ReportBySamplesTable.IdPatientAColumn] is long)
				{
					patientId = (int)(long)rowsReader[DataAccess.Entities.ReportBySamplesTable.IdPatientAColumn];
					sexCode = (int)rowsReader[DataAccess.Entities.ReportBySamplesTable.PatientSexColumn];
				}

				// Prefix, number and suffix become empty strings when null, while the other text
				// columns stay null. Sampling date, creation date, sid and biomaterial id are cast
				// directly and must be present.
				tblSource.SamplesNMethodics.AddSamplesNMethodicsRow(
						(long)rowsReader[DataAccess.Entities.ReportBySamplesTable.sidColumn],
						(rowsReader[DataAccess.Entities.ReportBySamplesTable.PrefixColumn] as string) ?? "",
						(rowsReader[DataAccess.Entities.ReportBySamplesTable.NumberColumn] as string) ?? "",
						(rowsReader[DataAccess.Entities.ReportBySamplesTable.SuffixColumn] as string) ?? "",
						rowsReader[DataAccess.Entities.ReportBySamplesTable.SenderInfoColumn] as string,
						rowsReader[DataAccess.Entities.ReportBySamplesTable.SenderOrganizationColumn] as string,
						(DateTime)rowsReader[DataAccess.Entities.ReportBySamplesTable.SamplingDateColumn],
						(DateTime)rowsReader[DataAccess.Entities.ReportBySamplesTable.CreatedOnColumn],
						(long)rowsReader[DataAccess.Entities.ReportBySamplesTable.IdBiomaterialColumn],
						rowsReader[DataAccess.Entities.ReportBySamplesTable.BiomaterialNameColumn] as string,
						patientId,
						rowsReader[DataAccess.Entities.ReportBySamplesTable.PatientInfoColumn] as string,
						rowsReader[DataAccess.Entities.ReportBySamplesTable.PatientInfoExColumn] as string,
						rowsReader[DataAccess.Entities.ReportBySamplesTable.PatientExtIdColumn] as string,
						birthday, 
						sexCode.ToString(),
						sexCode,
						rowsReader[DataAccess.Entities.ReportBySamplesTable.methodicNameColumn] as string,
						rowsReader[DataAccess.Entities.ReportBySamplesTable.ShortNameColumn] as string,
						rowsReader[DataAccess.Entities.ReportBySamplesTable.StatusColumn] as string,
						rowsReader[DataAccess.Entities.ReportBySamplesTable.CodeColumn] as string,
						true);
			}

			// The name must match the dataset name inside the report definition for the report to
			// find this table.
			MainContent.AddDataSource(tblSource, "dsSamplesMatrix_SamplesNMethodics");
			#endregion //Данные для отчета
		
			MainContent.ReportPath = ReportsManager.GetReportPath("SamplesMatrix.rdlc");
			MainContent.Refresh();

			AnalyticsMonitor.TrackFeature("SamplesMatrix");
		}
	}
}
