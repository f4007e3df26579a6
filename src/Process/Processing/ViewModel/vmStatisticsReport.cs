/*
 * Builds a usage statistics report over the StatisticsByPositions view, filtered by a shared
 * Parameter object. Setting either date property, or confirming the parameters dialog that edits
 * the same Parameter, reruns DoReport. DoReport assembles a parameterized SQL query, runs it
 * through SubSonic into StatisticRow objects, and refills the dsStatistics instance that was bound
 * to the viewer at construction. It then passes the filter dates and selected names to the report
 * as parameters and refreshes the viewer.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using ControlLibrary.Popups;
using DataAccess.Entities;
using Microsoft.Reporting.WinForms;
using Rotor.Reports;
using Rotor.Process.Processing.Localization;
using Rotor.Process.Processing.View;
using Rotor.Reports.DataSources;
using Utilities.MVVM;

namespace Rotor.Process.Processing.ViewModel
{
	public class StatisticRow
	{
		public long DeviceId { get; set; }
		public string DeviceName { get; set; }
		public long ModelId { get; set; }
		public string ModelName { get; set; }
		public long MethodicId { get; set; }
		public string MethodicName { get; set; }
		public string MethodicShortName { get; set; }
		public long SerieId { get; set; }
		public string Serie { get; set; }
		public long? ReagentId { get; set; }
		public string PointName { get; set; }
		public long PointCount { get; set; }
		public long PointRepeatCount { get; set; }
		public long SampleCount { get; set; }
		public long SampleRepeatCount { get; set; }
		public DateTime CreatedOn { get; set; }
		public string CreatedBy { get; set; }
	}

	public class vmStatisticsReport : MultiViewWorkspace<viewStatistics>
	{
		private static string BuildIn<T>(string column, System.Collections.Generic.IEnumerable<T> parameters, System.Collections.Generic.List<object> values) where T : IName
		{
			if (parameters == null || parameters.Count() == 0)
			{
				return "";
			}
			var sb = new StringBuilder();
			sb.AppendFormat(" AND {0} IN (", column);
			bool first = true;
			foreach (var item in parameters)
			{
				// Binds item.ToString(), not item.Name.
				values.Add(item.ToString());
				var name = "@" + values.Count;
				if (first)
				{
					first = false;
					sb.Append(name);
				}
				else
				{
					sb.AppendFormat(",{0}", name);
				}
			}
			sb.AppendLine(")");
			return sb.ToString();
		}
		private readonly Parameter param = new Parameter();
		public DateTime FilterFromDate
		{
			get => filterFromDate;
			set
			{
				filterFromDate = value;
				param.FilterFromDate = value;
				DoReport();
			}
		}
		private DateTime filterFromDate;
		public DateTime FilterToDate
		{
			get => filterToDate;
			set
			{ 
				filterToDate = value;
				// Stores the day after the chosen date, so "CreatedOn BETWEEN @1 AND @2" includes
				// the whole selected end day. The getter still returns the date as chosen, and
				// that date is shown as DateTo.
				param.FilterToDate = value.AddDays(1);
				DoReport();
			}
		}
		private DateTime filterToDate;
		private readonly dsStatistics data = new dsStatistics();

		public vmStatisticsReport()
		{
			DisplayName = StatisticsRes.Statistics;
			MainContent.AddDataSource(data, "Statistics_Stat");
			MainContent.ReportPath = ReportsManager.GetReportPath(ReportsManager.StatisticsBlankReport);
			// Copies the dates straight into the fields instead of using the setters, so the
			// one-day shift is not applied again and the query runs only once, at the end.
			filterFromDate = param.FilterFromDate;
			filterToDate = param.FilterToDate;
			DoReport();
		}

		/// <summary>
		/// Joins item names with ", ", for example "A, B", and returns an empty string for an empty
		/// collection.
		/// </summary>
		static string publishParameters<T>(System.Collections.Generic.ICollection<T> param2publish) where T : IName
		{
			var names = new StringBuilder();
			if (param2publish.Count > 0)
			{
				bool anyWritten = false;
				foreach (var item in param2publish)
				{
					if (!anyWritten)
					{
						anyWritten = true;
						names.Append(item.Name);
					}
					else
					{
						names.AppendFormat(", {0}", item.Name);
					}
				}
			}
			return names.ToString();
		}

		public void DoReport()
		{
			CommonLib.AnalyticsMonitor.TrackFeature("vmStatisticsReport");
			var values = new System.Collections.Generic.List<object> { param.FilterFromDate, param.FilterToDate };
			var queryString = new StringBuilder("SELECT ");
			queryString.AppendLine("DeviceId, DeviceName, ModelId, ModelName,");
			queryString.AppendLine("MethodicId, MethodicName, MethodicShortName,");
			queryString.AppendLine("SerieId, Serie,");
			queryString.AppendLine("ReagentId,");
			// Reagent positions keep their point name, and every other position is collapsed into
			// a single 'sample' bucket. The GROUP BY repeats this same expression.
			queryString.AppendLine("CASE IsReagent WHEN 1 THEN pointname ELSE 'sample' END AS PointName,");
			queryString.AppendLine("COUNT(*) AS PointCount,");
			queryString.AppendLine("CAST(SUM(IsRepeat) AS SIGNED) as PointRepeatCount,");
			// mixcount is a grouping key, so it is constant within each group. For example, 6
			// positions with mixcount 3 give a SampleCount of 2.
			queryString.AppendLine("CAST((COUNT(*) / mixcount) AS SIGNED) AS SampleCount,");
			queryString.AppendLine("CAST((SUM(IsRepeat) / mixcount) AS SIGNED) AS SampleRepeatCount,");
			queryString.AppendLine("CreatedBy");
			queryString.AppendLine("FROM");
			queryString.AppendLine("StatisticsByPositions s");
			queryString.AppendLine("WHERE ");
			queryString.AppendLine("CreatedOn BETWEEN @1 AND @2");
			queryString.AppendLine(BuildIn("ModelId", param.SelectedModels, values));
			queryString.AppendLine(BuildIn("DeviceId", param.SelectedDevices, values));

			queryString.AppendLine(BuildIn("MethodicId", param.SelectedMethodics, values));
			queryString.AppendLine(BuildIn("SerieId", param.SelectedSeries, values));
			queryString.AppendLine(BuildIn("CreatedBy", param.SelectedCreatedBy, values));
			queryString.AppendLine("GROUP BY");
			queryString.AppendLine("serieid, MethodicId, CASE IsReagent WHEN 1 THEN pointname ELSE 'sample' END, reagentid, mixcount, CreatedBy");

			queryString.AppendLine("ORDER BY");
			queryString.AppendLine("MethodicId, SerieId, reagentid, pointname");

			var db = new ROTOR_DB_dboDB();
			var query = new SubSonic.Query.CodingHorror(db.Provider, queryString.ToString(), values.ToArray());
			var res = query.ExecuteTypedList<StatisticRow>();

			FillResultTable(data, res, param);

			MainContent.SetParameters(new[] {
				new ReportParameter("DateFrom", param.FilterFromDate.ToShortDateString()),
				new ReportParameter("DateTo", FilterToDate.ToShortDateString()),
				new ReportParameter("Devices", publishParameters(param.SelectedDevices)),
				new ReportParameter("DeviceModels", publishParameters(param.SelectedModels)),
				new ReportParameter("Methodics", publishParameters(param.SelectedMethodics)),
				new ReportParameter("Series", publishParameters(param.SelectedSeries)),
				new ReportParameter("CreatedBy", publishParameters(param.SelectedCreatedBy))
			});

			MainContent.Refresh();
		}

		public static DataSet FillResultTable(dsStatistics dt, System.Collections.Generic.IEnumerable<StatisticRow> data, Parameter param)
		{
			// Clears and refills the dataset already bound to the viewer, so no new data source is
			// needed. A null ReagentId is stored as -1.
			dt.Clear();
			foreach (var el in data)
			{
				dt.Stat.AddStatRow(el.DeviceId, el.DeviceName, el.ModelId, el.ModelName, 
				                   el.MethodicId, el.MethodicName, el.MethodicShortName, el.SerieId, el.Serie,
                                   el.ReagentId ?? -1,
                                   el.PointName, el.PointCount, el.PointRepeatCount, el.SampleCount, el.SampleRepeatCount, el.CreatedBy);
			}
			return dt;
		}

		public void ChangeParameters()
		{
			// The dialog edits the same Parameter instance. Its set event reruns the query with
			// the new selections.
			var content = new vmStatisticParameters(param);
			content.OnStatisticParametersSet += content_OnStatisticParametersSet;
			PopupDialog.Show(content);
		}

		void content_OnStatisticParametersSet()
		{
			DoReport();
		}
	}
}
