/*
 * Builds the printed report for one device task. The constructor adds one data-source row per
 * methodic position, so a task whose methodics have no positions gives an empty report. It then
 * binds the rows under the report's data-set name, loads the device task report definition and
 * refreshes the viewer.
 */
using Rotor.Reports;
using Rotor.Reports.DataSources;
using DataAccess.Entities;

namespace Rotor.Process.Analysis.ViewModel
{
    public class vmDeviceTaskReport : Utilities.MVVM.MultiViewWorkspace<DeviceHighDriverLib.CommonControls.MSReportingReportViewer>
    {
        public vmDeviceTaskReport(DeviceTask task){
            dsDeviceTask dataSource = new dsDeviceTask();

            foreach (DeviceTaskMethodic tm in task.DeviceTaskMethodics)
                foreach (DeviceTaskMethodicPosition po in tm.DeviceTaskMethodicPositions)
                    dataSource.DeviceTask.AddDeviceTaskRow(task.Id.ToString(), task.Device.Name, task.Comment, tm.Id.ToString(),
                        tm.Methodic.Name, tm.Serie == null ? "-" : tm.Serie.Serie, po.PositionNum.ToString(), 
                        po.Sample == null ? (po.ReagentRepeat == null ? "-" : po.ReagentRepeat.Reagent.Name)  : po.Sample.Number, task.CreatedOn.ToShortDateString(), task.ModifiedOn.ToShortDateString());

            MainContent.AddDataSource(dataSource, "dsDeviceTask_DeviceTask");
            MainContent.ReportPath = ReportsManager.GetReportPath(ReportsManager.DeviceTaskReport);
            MainContent.Refresh();
            CommonLib.AnalyticsMonitor.TrackFeature("DeviceTaskReport");
        }
    }
}
