using System.IO;
using System.Data;
using System.Threading;
using System.Globalization;

using Rotor.Reports.DataSources;

using Rotor.Properties;
using Update2VersionBase;

namespace Rotor.Reports
{
    /// <summary>
    /// Менеджер отчетов
    /// </summary>
    public static class ReportsManager
    {
        /// <summary>
        /// Отчет по протоколу выполнения
        /// </summary>
        public const string ResultsListReport = "ResultsList.rdlc";
        /// <summary>
        /// Бланк отчета по результатам
        /// </summary>
        public const string DefaultResultsBlankReport = "DefaultResultsBlank.rdlc";
        /// <summary>
        /// Протокол выполнения задачи
        /// </summary>
        public const string DeviceTaskReport = "DeviceTask.rdlc";
        /// <summary>
        /// Бланк отчета по статистике
        /// </summary>
        public const string StatisticsBlankReport = "StatisticsBlank.rdlc";
        /// <summary>
        /// Матрица образцов
        /// </summary>
        public const string SamplesMatrixReport = "SamplesMatrix.rdlc";
        /// <summary>
        /// Протокол выполнения задачи с результатами
        /// </summary>
        public const string DeviceTaskResultsListReport = "DeviceTaskResultsList.rdlc";

        /// <summary>
        /// Проверяет наличие отчетов руссификаторов и при их наличии
        /// возвращает путь к ним
        /// </summary>
        /// <param name="reportName">Имя отчета</param>
        /// <returns>Путь к файлу отчета</returns>
        public static string GetReportPath(string reportName)
        {
            // Starting from the current UI culture, the walk goes toward more general cultures
            // until it reaches the invariant one. For example, "ru-RU", then "ru", then the
            // invariant culture, whose Parent is itself, which stops the loop.
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            while (ci != CultureInfo.InvariantCulture)
            {
                // Localized copies live in a subfolder named after the culture, such as
                // Reports\ru-RU\ResultsList.rdlc.
                string rPath = Path.Combine(Settings.ReportsPath, ci.Name);
                rPath = Path.Combine(rPath, reportName);

                if (File.Exists(rPath))
                    return rPath;

                // The first existing file wins, so a specific culture's copy takes priority over
                // its neutral parent.
                ci = ci.Parent;
            }

            // When no localized copy exists, the root copy is returned without checking that it
            // exists.
            return Path.Combine(Settings.ReportsPath, reportName);
        }

        /// <summary>
        /// Обновить все отчеты
        /// </summary>
        public static void UpdateAllReports()
        {
            // The statistics report is not updated here and must be updated separately through
            // UpdateStatisticsReport.
            UpdateResultsReports();
            UpdateDeviceTaskReport();
            UpdateSamplesMatrixReport();
        }

        /// <summary>
        /// Обновляет все  отчеты по результатам
        /// </summary>
        public static void UpdateResultsReports()
        {
            // The results list and the default blank share one data definition, so both are
            // refreshed against the same table.
            DataTable table = new dsResultsList().Tables[0];
            UpdateReport(table, ResultsListReport);
            UpdateReport(table, DefaultResultsBlankReport);

            //  Обновляем существующие формы отчетов
            foreach (string path in Directory.GetFiles(Settings.Default.ResultReportsPath))
            {
                // User-made result forms are updated by full path; this throws if the folder does
                // not exist.
                ReportsUpdate.UpdateReport(table, path);
            }
        }

        /// <summary>
        /// Обновляет протокол выполнения задачи
        /// </summary>
        public static void UpdateDeviceTaskReport()
        {
            UpdateReport(new dsDeviceTask().Tables[0], DeviceTaskReport);
        }

        /// <summary>
        /// Обновляет отчет по статистике
        /// </summary>
        public static void UpdateStatisticsReport()
        {
            UpdateReport(new dsStatistics().Tables[0], StatisticsBlankReport);
        }

        /// <summary>
        /// Обновляет отчет по матрице образцов
        /// </summary>
        public static void UpdateSamplesMatrixReport()
        {
            UpdateReport(new dsSamplesMatrix().Tables[0], SamplesMatrixReport);
        }

        /// <summary>
        /// Обновляет отчет до текущей версии
        /// </summary>
        /// <param name="table">Таблица с описанием</param>
        /// <param name="reportName">Имя отчета</param>
        private static void UpdateReport(DataTable table, string reportName)
        {
            // The root copy is updated first, without checking that it exists.
            ReportsUpdate.UpdateReport(table, Path.Combine(Settings.ReportsPath, reportName));

            // Only first-level subfolders are scanned, one per culture, matching the layout that
            // GetReportPath searches.
            foreach (string dirPath in Directory.GetDirectories(Settings.ReportsPath))
            {
                string reportPath = Path.Combine(dirPath, reportName);
                if (File.Exists(reportPath))
                {
                    ReportsUpdate.UpdateReport(table, reportPath);
                }
            }
        }
    }
}
