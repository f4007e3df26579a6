/*
 * Turns the given device tasks into a flat table for a dialog. The constructor walks every
 * analysis of every task and keeps those whose calibration points back to themselves. It makes one
 * Row per kept analysis. The header properties hand the view its localized column titles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using Rotor.Process.Admin.View;
using Utilities.MVVM;

namespace Rotor.Process.Admin.DataBaseArchiver
{
    /// <summary>
    /// Read-only list of the calibration analyses that archiving the given tasks would take away.
    /// </summary>
    public class vmCalibrationTasks : MultiViewWorkspace<viewCalibrationTasks>
    {
        public class Row
        {
            public long TaskNum { get; set; }
            public DateTime? LaunchDate { get; set; }
            public string MethodicName { get; set; }
            public string SerieName { get; set; }
            public string SerieStatus { get; set; }
        }

        public vmCalibrationTasks(List<DeviceTask> calibrationTasks)
        {
            DisplayName = DataBaseArchiverRes.CalibrationMethodicsDialogTitle;
            // An analysis is kept only when GetCalibrationTaskMethodic returns a record whose
            // IdTaskMethodic equals that analysis's own Id. An analysis that merely refers to
            // another analysis's calibration is skipped. Tasks with no matching analyses add
            // nothing, and an empty task list gives an empty Rows.
            Rows = (from task in calibrationTasks
                    from dtm in task.DeviceTaskMethodics
                    let calibration = dtm.GetCalibrationTaskMethodic()
                    where calibration != null && calibration.IdTaskMethodic == dtm.Id
                    select new Row
                    {
                        TaskNum = task.Id,
                        LaunchDate = task.LaunchDate,
                        MethodicName = dtm.Methodic.Name,
                        SerieName = dtm.Serie == null ? "" : dtm.Serie.Serie,
                        SerieStatus = dtm.Serie == null ? "" : ((DataAccess.Enums.ReagentSerieStatus)dtm.Serie.Status).ToString()
                    }).ToList();
        }

        /// <summary>
        /// Built once in the constructor; nothing here changes it later or raises a change notice.
        /// </summary>
        public IList<Row> Rows { get; private set; }

        public string TaskNumColumnHeader { get { return DataBaseArchiverRes.TaskNumColumnHeader; } }
        public string LaunchDateColumnHeader { get { return DataBaseArchiverRes.LaunchDateColumnHeader; } }
        public string MethodicNameColumnHeader { get { return DataBaseArchiverRes.MethodicNameColumnHeader; } }
        public string SerieNameColumnHeader { get { return DataBaseArchiverRes.SerieNameColumnHeader; } }
        public string SerieStatusColumnHeader { get { return DataBaseArchiverRes.SerieStatusColumnHeader; } }
    }
}
